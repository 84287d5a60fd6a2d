using Integrador.Controller.Motorola;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Model.Modulo.Motorola;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Security.Tests.Devices
{
    // Runs on an empty database of its own (the DB part's BancoVazio), one class of the collection at a time.
    [Collection("Banco de dados")]
    public class MotorolaCameraControllerTests : IClassFixture<Security.Tests.DB.BancoVazio>
    {
        // The camera's recent reads (its plate list XML, polled at /api/events) reach the access decision:
        // a registered vehicle whose group may pass output 1 is stored as a released passage (1), an
        // unknown plate as 30, and a read the camera repeats is handled once.
        [Fact]
        public void PlacasLidasViramDecisaoEEvento()
        {
            var leituras = "<config version=\"1.0\" xmlns=\"http://www.ipc.com/ver10\"><vehiclePlates type=\"list\" count=\"2\">"
                + "<item><keyId>1</keyId><carPlateNumber>ABC-1D23</carPlateNumber></item><item><keyId>2</keyId><carPlateNumber>XYZ9999</carPlateNumber></item></vehiclePlates></config>";
            using (var camera = new StandInHttp((ctx, corpo) => leituras))
            {
                var porta = camera.Port;
                Security.Tests.DB.CondominioDeTeste.Semear(new[] { 9 }, 150);
                using (var db = new IntegradorDbContext())
                {
                    db.Modulo.Add(new Modulo { modulo = 7, condominio_id = 1, ip = "127.0.0.1", porta = porta, modulo_tipo_id = 150, ativo = true, dt_insert = DateTime.Now });
                    db.Receptor.Add(new Receptor { receptor = 1, modulo_id = 7, receptor_numero = 1, receptor_tipo = "CAM", ativo = true });
                    db.ReceptorSaida.Add(new ReceptorSaida { receptor_saida = 1, receptor_id = 1, numero = 1, direcao = "E", nome = "Portão", ativo = true });
                    db.Grupo.Add(new Grupo { grupo = 1, condominio_id = 1, nome = "Veículos", ativo = true });
                    db.ReceptorSaidaGrupo.Add(new ReceptorSaidaGrupo { receptor_saida_grupo = 1, receptor_saida_id = 1, grupo_id = 1 });
                    db.Dispositivo.Add(new Dispositivo { condominio_id = 1, tipo_id = 9, serial = "ABC1D23", grupo_id = 1, ativo = true, dt_insert = DateTime.Now });
                    db.SaveChanges();
                }
                MiveMex.GlobalVariables.LISTA_CONDOMINIOS_VISIVEIS = new List<int> { 1 };

                using (var controller = new MotorolaCameraController(new MotorolaCamera("127.0.0.1", porta.ToString(), 7, "admin", "senha")))
                {
                    controller.Events();
                    Assert.True(StandInTcpDevice.WaitFor(() => { using (var db = new IntegradorDbContext()) return db.Evento.Count() >= 2; }, 30000));
                    System.Threading.Thread.Sleep(6000);
                }
                using (var db = new IntegradorDbContext())
                {
                    Assert.Equal(2, db.Evento.Count());
                    Assert.Equal(1, db.Evento.Single(x => x.serial == "ABC1D23").tipo);
                    Assert.Equal(30, db.Evento.Single(x => x.serial == "XYZ9999").tipo);
                }
            }
        }
    }
}
