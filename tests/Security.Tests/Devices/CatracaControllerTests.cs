using Integrador.Controller;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Model.Modulo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xunit;

namespace Security.Tests.Devices
{
    // Runs on an empty database of its own (the DB part's BancoVazio), one class of the collection at a time.
    [Collection("Banco de dados")]
    public class CatracaControllerTests : IClassFixture<Security.Tests.DB.BancoVazio>
    {
        /// <summary>
        /// Joins every log description into one text; the waits below pass it as their failure
        /// message, so a timeout shows what the program logged.
        /// </summary>
        internal static string Logs()
        {
            using (var db = new IntegradorDbContext()) return string.Join("\n", db.Log.Select(x => x.descricao).ToList());
        }

        // A turnstile in online validation reports a card read on its own: the card's group may pass the
        // entry output, so the access decision releases it (ACIONAR_ID on the output's relay) and the
        // passage is stored as event 1; an unknown card is stored as 30 and offered for registration.
        [Fact]
        public void LeituraDaCatracaViraDecisaoEEvento()
        {
            var enviados = new StringBuilder();
            // Called with each chunk the controller sends, apart from the test thread, hence the
            // lock on enviados; a chunk of two lines gets two OK replies.
            using (var turnstile = new StandInTcpDevice(bytes =>
            {
                var linhas = Encoding.ASCII.GetString(bytes);
                lock (enviados) enviados.Append(linhas);
                return Encoding.ASCII.GetBytes(string.Concat(linhas.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => "OK\n")));
            }))
            {
                List<ReceptorSaida> saidas;
                // Seeds credential type 3 and module type 20, which the Dispositivo and Modulo
                // rows below reference.
                Security.Tests.DB.CondominioDeTeste.Semear(new[] { 3 }, 20);
                using (var db = new IntegradorDbContext())
                {
                    db.Modulo.Add(new Modulo { modulo = 5, condominio_id = 1, ip = "127.0.0.1", porta = turnstile.Port, modulo_tipo_id = 20, validacao_online = true, indice = 1, modo_catraca = "c", ativo = true, dt_insert = DateTime.Now });
                    db.Receptor.Add(new Receptor { receptor = 1, modulo_id = 5, receptor_numero = 1, receptor_tipo = "STR", ativo = true });
                    db.ReceptorSaida.Add(new ReceptorSaida { receptor_saida = 1, receptor_id = 1, numero = 1, rele = 2, direcao = "E", nome = "Entrada", aciona_rele = true, ativo = true });
                    db.Grupo.Add(new Grupo { grupo = 1, condominio_id = 1, nome = "Moradores", ativo = true });
                    db.ReceptorSaidaGrupo.Add(new ReceptorSaidaGrupo { receptor_saida_grupo = 1, receptor_saida_id = 1, grupo_id = 1 });
                    db.Dispositivo.Add(new Dispositivo { condominio_id = 1, tipo_id = 3, serial = "00A1B2C3", grupo_id = 1, ativo = true, dt_insert = DateTime.Now });
                    db.SaveChanges();
                    // The active outputs of module 5 are read while the context is still open and
                    // then handed to ControladoraCatraca.
                    saidas = db.ReceptorSaida.Where(x => x.receptor.modulo_id == 5 && x.ativo && x.receptor.ativo).ToList();
                }
                // Makes the seeded condominium 1 visible to the program.
                MiveMex.GlobalVariables.LISTA_CONDOMINIOS_VISIVEIS = new List<int> { 1 };

                var controller = new CatracaController(new ControladoraCatraca("127.0.0.1", turnstile.Port.ToString(), true, 5, 1, false, null, "c", saidas), null);
                var naoCadastrados = new List<string>();
                controller.EventoDispositivoNaoCadastrado += e => { lock (naoCadastrados) naoCadastrados.Add(e.Serial); };
                controller.Conectar();
                // Waits for the connection before sending, so the reads reach a controller that is
                // already connected.
                Assert.True(StandInTcpDevice.WaitFor(() => turnstile.Connections == 1));

                // One line carries the seeded card, the other a serial with no credential.
                turnstile.Enviar(Encoding.ASCII.GetBytes("EVT;3;00A1B2C3;1\nEVT;3;FFFF0000;2\n"));

                Assert.True(StandInTcpDevice.WaitFor(() => { lock (enviados) return enviados.ToString().Contains("ACIONAR_ID;1;2;00A1B2C3"); }, 60000), Logs());
                Assert.True(StandInTcpDevice.WaitFor(() => { using (var db = new IntegradorDbContext()) return db.Evento.Count() == 2; }, 60000), Logs());
                using (var db = new IntegradorDbContext())
                {
                    Assert.Equal(1, db.Evento.Single(x => x.serial == "00A1B2C3").tipo);
                    Assert.Equal(30, db.Evento.Single(x => x.serial == "FFFF0000").tipo);
                    Assert.All(db.Evento.ToList(), x => Assert.Equal(5, x.modulo));
                }
                // Only the serial with no credential raised EventoDispositivoNaoCadastrado.
                Assert.Equal(new[] { "FFFF0000" }, naoCadastrados);
                controller.Dispose();
            }
        }
    }
}
