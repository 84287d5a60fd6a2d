/*
 * Checks and drives a board over HTTP at the address held in the Model.Arduino instance.
 * ArduinoInfo sends a blocking GET to the connect URL and records the result in the log and the
 * module status. KeepAlive repeats that probe in the background, and ArduinoAcionar sends one GET
 * on a pool thread. The conectado flag is shared by the probe and the loop.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;

using Integrador.Model;
using MiveMex.Enumeration;
using MiveMex.Support;

namespace Integrador.Controller.Arduino
{
    using ModuloStatus = MiveMex.Enumeration.ModuloStatus;
    public class ArduinoController
    {

        public bool OnConnect()
        {
            return ArduinoInfo();
        }

        /// <summary>
        /// The only constructor replaces this initial instance with its argument, whose Ip builds
        /// every request URL.
        /// </summary>
        public Model.Arduino arduino = new Model.Arduino();

        private bool conectado = false;
        private bool reconectando = false;

        public ArduinoController(Model.Arduino arduino)
        {
            this.arduino = arduino;
        }

        public void ConectarArduino()
        {
            KeepAlive();
        }

        private Task taskKeepAlive;

        /// <summary>
        /// Blocks on .Result until the response arrives, so the caller waits for the whole request.
        /// Any exception, including a non-success status raised by EnsureSuccessStatusCode, is
        /// logged as a warning, sets Desconectado and returns false.
        /// </summary>
        public bool ArduinoInfo()
        {

            using (HttpClient client = new HttpClient())
            {

                String url = "http://" + arduino.Ip + "/?conectar";

                try
                {
                    HttpResponseMessage response = client.SendAsync(new HttpRequestMessage(HttpMethod.Get, url)).Result;
                    response.EnsureSuccessStatusCode(); // Lança uma exceção se o código de resposta não for um código de sucesso.

                    // The flag limits the connect log and the Operando status to a change from
                    // disconnected to connected. The failure path writes its log and status on
                    // every failed call.
                    if (!conectado)
                    {
                        LogManager.Add(arduino, LogTipo.Info, "Conectado ao módulo arduino", DateTime.Now);
                        ModuloController.AddLogModuloStatus(arduino, ModuloStatus.Operando);
                        conectado = true;
                    }

                    return true;

                }
                catch (Exception ex)
                {
                    LogManager.Add(arduino, LogTipo.Warning, "Erro durante a solicitação HTTP: " + ex.Message, DateTime.Now);
                    ModuloController.AddLogModuloStatus(arduino, ModuloStatus.Desconectado);
                    conectado = false;

                    return false;
                }
            }
        }

        public void KeepAlive()
        {
            // The loop has no exit condition: it probes once, then waits 30000 ms (30 s) before
            // the next probe. Each call to KeepAlive starts another such loop.
            taskKeepAlive = Task.Factory.StartNew(async () =>
            {
                while(true)
                {
                    ArduinoInfo();

                    await Task.Delay(30000);
                }
            });
        }

        public void ArduinoAcionar(int saidaNumero, bool desligar = false)
        {

            // Returns at once and gives the caller no result. Failures show only as an error log
            // entry that includes the stack trace.
            Task.Factory.StartNew(() => {
                using (HttpClient client = new HttpClient())
                {

                    try
                    {
                        String url = "http://" + arduino.Ip + "/Lampada_Ligar_Encomenda";

                        LogManager.Add(this.arduino, LogTipo.Info, "Acionando saída  " + saidaNumero.ToString() + " com ulr: " + url);

                        HttpResponseMessage response = client.SendAsync(new HttpRequestMessage(HttpMethod.Get, url)).Result;
                        response.EnsureSuccessStatusCode(); // Lança uma exceção se o código de resposta não for um código de sucesso.

                    }
                    catch (Exception ex)
                    {
                        LogManager.Add(this.arduino, LogTipo.Error, "Erro durante a solicitação HTTP: " + ex.Message + " ----- " + ex.StackTrace);

                    }
                }
            });
        }
    }
}
