/*
 * Drives a networked I/O module through plain HTTP GET requests to its IP: reading its clock as a
 * liveness probe, setting its clock to local time, reading output states and switching outputs.
 * KeepAlive starts a background loop that sets the clock and probes every 30 seconds. The probe
 * result is kept in the shared `conectado` flag, which drives status logging and whether the main
 * window's button panel is shown. Each request builds its own HttpClient and blocks on `.Result`.
 * Failures are caught and logged, then turned into false or a silent return, never rethrown.
 */
using Integrador.Model;
using MiveMex.Enumeration;
using MiveMex.Support;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Integrador.Controller.Commbox
{
    using ModuloStatus = MiveMex.Enumeration.ModuloStatus;
    public class Mio400Controller
    {
        /// <summary>
        /// The constructor replaces this default instance; its Ip is the host of every request
        /// below.
        /// </summary>
        public Model.Mio400 mio400 = new Model.Mio400();
        /// <summary>
        /// Set to true only by a successful MioInfo probe and to false by a failed one;
        /// ConectarMio400 reads it to decide whether to show the button panel.
        /// </summary>
        public bool conectado = false;
        private bool reconectando;
        /// <summary>
        /// StartNew with an async lambda returns the outer task, which completes when the lambda
        /// reaches its first await, not when the endless loop ends.
        /// </summary>
        private Task taskKeepAlive;

        public Mio400Controller(Model.Mio400 mio400)
        {
            this.mio400 = mio400;
        }

        #region Comands mio400 "https://www.commbox.com.br/product/mio400/"

        /// <summary>
        /// Uses GET /get_rtc as a liveness check: any non-success status or network error falls
        /// into the catch. The "connected" log and status are written only on a change from
        /// disconnected, so repeated good probes log once, while each failed probe logs an error
        /// and sets Reconectando again.
        /// </summary>
        public bool MioInfo()
        {
            using (HttpClient httpClient = new HttpClient())
            {
                try
                {
                    string url = "http://" + mio400.Ip + "/get_rtc";

                    // Blocking on Result wraps failures in AggregateException, which the general
                    // catch still handles.
                    HttpResponseMessage response = httpClient.SendAsync(new HttpRequestMessage(HttpMethod.Get, url)).Result;
                    response.EnsureSuccessStatusCode();

                    // Atualize o status da conexão
                    if (!conectado)
                    {
                        LogManager.Add(mio400, LogTipo.KeepAlive, $"Conectado ao módulo Mio400", DateTime.Now);
                        ModuloController.AddLogModuloStatus(mio400, ModuloStatus.Conectado);
                        conectado = true;
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    // Atualize o status da conexão
                    LogManager.Add(mio400, LogTipo.Error, $"Erro durante a solicitação HTTP: {ex.Message}", DateTime.Now);
                    ModuloController.AddLogModuloStatus(mio400, ModuloStatus.Reconectando);
                    conectado = false;
                    return false;
                }
            }
        }

        public void KeepAlive()
        {
            taskKeepAlive = Task.Factory.StartNew(async () =>
            {
                // A failed clock set is retried once right away; the retry's result is not
                // checked.
                bool automatico = DefinirDataMio400();

                if (!automatico)
                {
                    DefinirDataMio400();
                }

                // The panel is changed through the Dispatcher because this code runs on a pool
                // thread, not the UI thread; it happens only if the first probe succeeds.
                if (MioInfo())
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        GlobalVariables.MainWindow.GerenciarVisibilidadeBotoeira(true, false);
                    }));

                // Runs until the process ends: every 30 seconds it sets the clock again, then
                // probes, which keeps `conectado` and the status log current.
                while (true)
                {
                    await Task.Delay(30000);
                    DefinirDataMio400();
                    MioInfo();
                }
            });
        }

        public void ConectarMio400()
        {
            // KeepAlive only schedules the work and returns, so the check below sees `conectado`
            // as left by probes that already finished; the background loop shows the panel itself
            // after its first good probe.
            KeepAlive();   
            if (conectado)
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    GlobalVariables.MainWindow.GerenciarVisibilidadeBotoeira(true, false);      
                }));
        }

        public bool DefinirDataMio400()
        {
            using (HttpClient httpClient = new HttpClient())
            {
                try
                {
                    DateTime agora = DateTime.Now;
                    // Local time is sent as yy-MM-dd and HH:mm:ss, so a time of 14:05:09 becomes
                    // time=14:05:09 and the year keeps only two digits.
                    string url = $"http://{mio400.Ip}/set_rtc?date={agora.ToString("yy-MM-dd")}&time={agora.ToString("HH:mm:ss")}";
                    
                    HttpResponseMessage response = httpClient.SendAsync(new HttpRequestMessage(HttpMethod.Get, url)).Result;
                    response.EnsureSuccessStatusCode();

                    LogManager.Add(mio400, LogTipo.KeepAlive, $"Data e hora definida com sucesso no Mio400{DateTime.Now.ToString()}");

                    return true;
                }
                catch (Exception ex)
                {
                    LogManager.Add(mio400, LogTipo.Error, $"Erro ao definir data e hora no Mio400: {ex.Message}", DateTime.Now);
                    return false;
                }
            }
        }

        public class Data
        {
            public Outputs outputs { get; set; }            
        }

        public class Outputs
        {
            public List<int> state { get; set; }
            public List<int> transition { get; set; }
        }

        /// <summary>
        /// Shape of the /get_output_status JSON: a result string and data.outputs with int lists
        /// `state` and `transition`; only `state` is read.
        /// </summary>
        public class StatusSaida
        {
            public string result { get; set; }
            public Data data { get; set; }
        }

        /// <summary>
        /// Returns true only when the chosen output's state is 1. An error, a missing field (null
        /// data or outputs throws and is caught), a null body or any other value gives false.
        /// </summary>
        public bool PegarStatusSaidas(int saida)
        {
            using (HttpClient httpClient = new HttpClient())
            {
                try
                {
                    string url = $"http://{mio400.Ip}/get_output_status";

                    HttpResponseMessage response = httpClient.SendAsync(new HttpRequestMessage(HttpMethod.Get, url)).Result;
                    response.EnsureSuccessStatusCode();

                    // Ler o conteúdo da resposta como string JSON
                    string jsonResponse = response.Content.ReadAsStringAsync().Result;

                    // Converter a resposta JSON para um objeto C#
                    StatusSaida statusSaida = JsonConvert.DeserializeObject<StatusSaida>(jsonResponse);

                    if (statusSaida != null)
                    {
                        var state = statusSaida.data.outputs.state;
                        // Verificar se a lista contém elementos suficientes
                        List<int> ultimosQuatro = state.Count >= 4 ? state.Skip(state.Count - 4).Take(4).ToList() : state;

                        // The index counts back from the end: with the last four entries s4..s7,
                        // saida 4 gives index 0 (s4) and saida 1 gives index 3 (s7). An address
                        // whose index falls outside the list, such as saida 0 giving index 4,
                        // throws and is caught, so the result is false.
                        if (ultimosQuatro[Math.Abs(saida - 4)] == 1)
                        {
                            return true;
                        }

                        else
                        {
                            return false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Add(mio400, LogTipo.Error, $"Erro ao pegar status das saidas do Mio400: {ex.Message}", DateTime.Now);
                }
                return false;

            }
        }

        /// <summary>
        /// With tempoSeg 0 it toggles the output: it reads the state, then sends the opposite. With
        /// any other value it switches the output on for that many seconds. Errors are logged only,
        /// so the caller gets no result.
        /// </summary>
        public void Mio400Acionar(int tempoSeg, int saida)
        {
            LogManager.Add(mio400, LogTipo.KeepAlive, "Começando tentativa de acionar Mio400", DateTime.Now);

            using (HttpClient httpClient = new HttpClient())
            {
                try
                {
                    // Caso seja 0, o usuario escolheu acionar por tempo indeterminado, com isso quando chamar a função novamente, vai desligar a botoeira
                    if (tempoSeg == 0)
                    {
                        string urlAcionarMio400 = "";

                        // Reading and switching are two separate requests; the state read here
                        // decides whether to send 0 or 1.
                        if (PegarStatusSaidas(saida))
                        {
                            urlAcionarMio400 = $"http://{mio400.Ip}/set_output?address={saida}&state=0";
                        }
                        else
                        {
                            urlAcionarMio400 = $"http://{mio400.Ip}/set_output?address={saida}&state=1";
                        }

                        HttpResponseMessage response = httpClient.SendAsync(new HttpRequestMessage(HttpMethod.Get, urlAcionarMio400)).Result;
                        response.EnsureSuccessStatusCode();

                        // Only toggle mode refreshes the button panel.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            GlobalVariables.MainWindow.GerenciarVisibilidadeBotoeira(true, false);
                        }));

                        LogManager.Add(mio400, LogTipo.KeepAlive, $"Acionamento do Mio400 retornou com sucesso", DateTime.Now);
                    }

                    else
                    {
                        // The device takes the on-time in milliseconds, so tempoSeg 5 gives
                        // time_1=5000.
                        string urlAcionarMio400 = $"http://{mio400.Ip}/set_output?address={saida}&state=1&time_1={tempoSeg * 1000}";

                        HttpResponseMessage response = httpClient.SendAsync(new HttpRequestMessage(HttpMethod.Get, urlAcionarMio400)).Result;
                        response.EnsureSuccessStatusCode();

                        LogManager.Add(mio400, LogTipo.KeepAlive, $"Acionamento do Mio400 retornou com sucesso", DateTime.Now);
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Add(mio400, LogTipo.Error, $"Erro ao acionar o Mio400: {ex.Message}", DateTime.Now);
                }
            }
        }


        #endregion


    }
}
