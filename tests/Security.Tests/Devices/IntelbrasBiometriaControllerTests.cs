using Integrador.Controller.Intelbras;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo.Intelbras;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xunit;

namespace Security.Tests.Devices
{
    // Runs on an empty database of its own (the DB part's BancoVazio), one class of the collection at a time.
    [Collection("Banco de dados")]
    public class IntelbrasBiometriaControllerTests : IClassFixture<Security.Tests.DB.BancoVazio>
    {
        // The reader, which decides by itself, reports what it read: a card and a fingerprint of its user 12 are
        // stored as passages (1) for the resident's card and fingerprint, an unknown card as 30; a read that comes
        // between the lines of the USUARIOS answer is handled apart and the answer keeps its two users.
        [Fact]
        public void LeiturasDaBiometriaViramEventosDoMorador()
        {
            using (var leitora = new StandInTcpDevice(bytes => Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(bytes).StartsWith("USUARIOS")
                ? "OK;2\n12;Ana;1234567;1;3;\nEVT;12;3;1234567\n12;Ana;;1;5;AAAA\n" : "OK\n")))
            {
                int morador, cartao, digital;
                Security.Tests.DB.CondominioDeTeste.Semear(new[] { 3, 5, 6 }, 90);
                using (var db = new IntegradorDbContext())
                {
                    db.Modulo.Add(new Modulo { modulo = 9, condominio_id = 1, ip = "127.0.0.1", porta = leitora.Port, modulo_tipo_id = 90, modelo = 1, ativo = true, dt_insert = DateTime.Now });
                    db.Receptor.Add(new Receptor { receptor = 1, modulo_id = 9, receptor_numero = 1, receptor_tipo = "BIO", ativo = true });
                    db.ReceptorSaida.Add(new ReceptorSaida { receptor_saida = 1, receptor_id = 1, numero = 1, nome = "Portaria", ativo = true });
                    var ana = new Morador { morador = 40, condominio_id = 1, unidade_id = 101, morador_tipo_id = 1, ativo = true, dt_insert = DateTime.Now };
                    db.Morador.Add(ana);
                    db.SaveChanges();
                    morador = ana.id_local;
                    db.MoradorModulo.Add(new MoradorModulo { condominio_id = 1, morador_id_local = morador, modulo_id = 9, userid = "12", dt_insert = DateTime.Now });
                    var card = new Dispositivo { condominio_id = 1, tipo_id = 6, serial = "1234567", morador_id_local = morador, ativo = true, dt_insert = DateTime.Now };
                    var finger = new Dispositivo { condominio_id = 1, tipo_id = 5, serial = "D-40", morador_id_local = morador, ativo = true, dt_insert = DateTime.Now };
                    db.Dispositivo.Add(card);
                    db.Dispositivo.Add(finger);
                    db.SaveChanges();
                    cartao = card.id_local;
                    digital = finger.id_local;
                }

                // Como o ModuloController cria o módulo do tipo 90
                var controller = new IntelbrasBiometriaController(new IntelbrasBiometria("127.0.0.1", leitora.Port.ToString(), 9, IntelbrasBiometriaModelo.SS311));
                Assert.True(controller.Conectar());
                Assert.Equal(new[] { "1234567|3", "AAAA|5" }, controller.GetAllUsers().Select(u => (u.tipoDispositivo == 3 ? u.sCardNumber : u.template) + "|" + u.tipoDispositivo));

                leitora.Enviar(Encoding.UTF8.GetBytes("EVT;12;5;\nEVT;0;3;999\n"));

                Assert.True(StandInTcpDevice.WaitFor(() => { using (var db = new IntegradorDbContext()) return db.Evento.Count() == 3; }, 60000), CatracaControllerTests.Logs());
                using (var db = new IntegradorDbContext())
                {
                    var porSerial = db.Evento.ToList().ToDictionary(x => x.serial, x => new object[] { x.tipo, x.dispositivo_id_local, x.morador_id_local, x.modulo });
                    Assert.Equal(new object[] { 1, cartao, morador, 9 }, porSerial["1234567"]);
                    Assert.Equal(new object[] { 1, digital, morador, 9 }, porSerial["12"]);
                    Assert.Equal(new object[] { 30, null, null, 9 }, porSerial["999"]);
                }
                Assert.Contains("Dispositivo não cadastrado: 999", CatracaControllerTests.Logs());
                controller.Dispose();
            }
        }
    }
}
