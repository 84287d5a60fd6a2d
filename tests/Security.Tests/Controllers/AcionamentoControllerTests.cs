/*
 * Checks that triggering an output of a Sonoff module reaches the device over HTTP as a switch-on
 * followed by a switch-off. The test seeds the shared test database with a module, a receiver and
 * an output. It points the global Sonoff controller list at a local StandInHttp server that
 * records each request path and body, calls AcionarSaida, and waits until exactly two requests
 * have been recorded. The global list is cleared and the server disposed in finally, because other
 * tests in the "Banco de dados" collection share that state.
 */
using Integrador.Controller;
using Integrador.Controller.Sonoff;
using MiveMex.DB;
using MiveMex.DB.Model;
using Security.Tests.Devices;
using System;
using System.Collections.Generic;
using Xunit;

namespace Security.Tests.Controllers
{
    [Collection("Banco de dados")]
    public class AcionamentoControllerTests : IClassFixture<Security.Tests.DB.BancoVazio>
    {
        // A remote open of an output on a Sonoff module switches the relay on and, after the trigger
        // time, off again, through the module's running controller.
        [Fact]
        public void SaidaDoSonoffLigaEDesliga()
        {
            // Requests arrive on the HTTP server's threads while the test thread reads the list,
            // so every access takes the list's lock.
            var recebidos = new List<string>();
            var sonoff = new StandInHttp((contexto, corpo) =>
            {
                lock (recebidos) recebidos.Add(contexto.Request.Url.AbsolutePath + " " + corpo);
                // Every request is answered with error 0.
                return "{\"seq\":1,\"error\":0}";
            });
            int porta = sonoff.Port;

            // Seeds the test condominium with module type 190, the type the Modulo row below uses.
            Security.Tests.DB.CondominioDeTeste.Semear(new int[0], 190);
            using (var db = new IntegradorDbContext())
            {
                // Module 7 points at the local HTTP server's port; receiver 1 hangs on it, and
                // output 1 with relay 1 hangs on that receiver.
                db.Modulo.Add(new Modulo { modulo = 7, condominio_id = 1, ip = "127.0.0.1", porta = porta, modulo_tipo_id = 190, ativo = true, dt_insert = DateTime.Now });
                db.Receptor.Add(new Receptor { receptor = 1, modulo_id = 7, receptor_numero = 1, receptor_tipo = "STR", ativo = true });
                db.ReceptorSaida.Add(new ReceptorSaida { receptor_saida = 1, receptor_id = 1, numero = 1, rele = 1, nome = "Lâmpada", aciona_rele = true, ativo = true });
                db.SaveChanges();
            }
            // AcionarSaida reaches the device through the running controller in this global list,
            // built here for module 7 at the same address and port.
            Integrador.GlobalVariables.listsonoffController = new List<SonoffController>
            {
                new SonoffController(new Integrador.Model.Sonoff { Ip = "127.0.0.1", Porta = porta.ToString(), ModuloId = 7, deviceid = "100000abcd" })
            };

            try
            {
                // With tempo_acionamento 1 the output is switched on and then off after the
                // trigger time, which gives the two requests awaited below.
                AcionamentoController.AcionarSaida(1, envia_comando_dispositivo: false, tempo_acionamento: 1);

                // WaitFor polls until exactly two requests have arrived; if it gives up, the
                // message lists what did arrive.
                Assert.True(StandInTcpDevice.WaitFor(() => { lock (recebidos) return recebidos.Count == 2; }), string.Join("\n", recebidos));
                Assert.Matches("^/zeroconf/switch .*\"switch\":\"on\"", recebidos[0]);
                Assert.Matches("^/zeroconf/switch .*\"switch\":\"off\"", recebidos[1]);
            }
            finally
            {
                // The controller list is global, so it is cleared before other tests in the
                // collection run.
                Integrador.GlobalVariables.listsonoffController = null;
                sonoff.Dispose();
            }
        }
    }
}
