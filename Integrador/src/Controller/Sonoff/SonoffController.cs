/*
 * Talks to a Sonoff relay through its local HTTP zeroconf endpoints: SonoffInfo posts to
 * /zeroconf/info to check that the device answers and to store its device id, and SonoffAcionar
 * posts an on or off value to /zeroconf/switch. ConectarSonoff starts KeepAlive, which calls
 * SonoffInfo every 30 seconds on a background task. A failed check marks the module Offline,
 * clears conectado and starts Reconectar in the background, which retries every 20 seconds until a
 * check succeeds. The conectado and reconectando flags are shared by these loops and decide when
 * the "Conectado" line is logged and when retrying stops.
 */
using Integrador.Model;
using MiveMex.Enumeration;
using MiveMex.Support;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;


namespace Integrador.Controller.Sonoff
{
    using ModuloStatus = MiveMex.Enumeration.ModuloStatus;
    public class SonoffController
    {
        /// <summary>
        /// Set true by each successful info check and false by each failure; it ends the Reconectar
        /// loop and limits the connection log to the change from disconnected to connected.
        /// </summary>
        private bool conectado = false;
        /// <summary>
        /// True while a Reconectar loop runs, so further Reconectar calls return at once instead of
        /// starting another loop.
        /// </summary>
        private bool reconectando = false;
        public Integrador.Model.Sonoff sonoff = new Integrador.Model.Sonoff();
        private Task taskKeepAlive;

        public SonoffController(Integrador.Model.Sonoff sonoff)
        {
            this.sonoff = sonoff;
        }

        public bool OnConnect()
        {
            return SonoffInfo();
        }

        /// <summary>
        /// Returns true only after a response is read and parsed. Any exception is handled alike: a
        /// connection error, a WebException from an error status, or a response with no data
        /// object.
        /// </summary>
        public bool SonoffInfo()
        {
            try
            {
                SonoffRequest sonoffRequest = new SonoffRequest()
                {
                    deviceid = sonoff.deviceid,
                    data = new SonoffData()
                    {
                        @switch = ""
                    }
                };

                WebRequest httpWebRequest = WebRequest.Create("http://" + sonoff.Ip + ":" + sonoff.Porta + "/zeroconf/info");
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Method = "Post";

                // JavaScriptSerializer ignores Newtonsoft's JsonProperty attributes and uses the
                // property names as written, which here match.
                var js = new JavaScriptSerializer();
                var json = js.Serialize(sonoffRequest);
                Byte[] byteData = System.Text.Encoding.UTF8.GetBytes(json);

                // ContentLength is the UTF-8 byte count, not the string length, because non-ASCII
                // characters take more than one byte.
                httpWebRequest.ContentLength = byteData.Length;
                httpWebRequest.Proxy = null;

                Stream requestStream = httpWebRequest.GetRequestStream();
                requestStream.Write(byteData, 0, byteData.Length);
                requestStream.Close();

                using (StreamReader streamReader = new StreamReader(httpWebRequest.GetResponse().GetResponseStream()))
                {
                    var result = streamReader.ReadToEnd();
                    var retorno = js.Deserialize<SonoffResponse>(result);
                    // The id from the response replaces the configured one, so later switch
                    // requests carry the id the device reports.
                    sonoff.deviceid = retorno.data.deviceid;

                    ModuloController.AddLogModuloStatus(sonoff, ModuloStatus.Online);
                    if (!conectado)
                    {
                        LogManager.Add(sonoff, LogTipo.Informacao, "Conectado ao Sonoff", DateTime.Now);
                    }

                    conectado = true;

                    return true;
                }
            }
            catch (Exception ex)
            {

                // Logged on every failure, so while Reconectar retries, one error line appears
                // about every 20 seconds.
                LogManager.Add(sonoff, LogTipo.Erro, "Equipamento não acessivel na rede" + ex.Message + "------" + ex.StackTrace, DateTime.Now);
                ModuloController.AddLogModuloStatus(sonoff, ModuloStatus.Offline);
                conectado = false;
                // Reconectar calls SonoffInfo again, so this is recursion guarded by the
                // reconectando flag; it runs in the background so the caller is not blocked.
                Task.Run(() => Reconectar());

                return false;
            }
        }

        /// <summary>
        /// Sends "on" when acionar is true and "off" otherwise. A failure is only logged: it does
        /// not change the module status, clear conectado or start Reconectar.
        /// </summary>
        public void SonoffAcionar(bool acionar)
        {
            try
            {
                LogManager.Add(sonoff, LogTipo.Info, "Começando tentativa de acionar sonoff", DateTime.Now);

                string estadoAcionador = SonoffAcionamento.OFF;

                if (acionar)
                {
                    estadoAcionador = SonoffAcionamento.ON;
                }

                SonoffRequest sonoffRequest = new SonoffRequest()
                {
                    deviceid = sonoff.deviceid,
                    data = new SonoffData()
                    {
                        @switch = estadoAcionador
                    }
                };

                WebRequest httpWebRequest = WebRequest.Create("http://" + sonoff.Ip + ":" + sonoff.Porta + "/zeroconf/switch");
                httpWebRequest.Headers.Add("Authorization: Bearer ");
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Method = "Post";

                var js = new JavaScriptSerializer();
                var json = js.Serialize(sonoffRequest);
                Byte[] byteData = System.Text.Encoding.UTF8.GetBytes(json);

                httpWebRequest.ContentLength = byteData.Length;
                httpWebRequest.Proxy = null;

                Stream requestStream = httpWebRequest.GetRequestStream();
                requestStream.Write(byteData, 0, byteData.Length);
                requestStream.Close();

                using (StreamReader streamReader = new StreamReader(httpWebRequest.GetResponse().GetResponseStream()))
                {
                    var result = streamReader.ReadToEnd();
                    var retorno = js.Deserialize<Integrador.Model.Sonoff>(result);
                    LogManager.Add(sonoff, LogTipo.Info, "Sonoff acionado(" + estadoAcionador + ") com sucesso", DateTime.Now);
                }

            }
            catch (Exception ex)
            {
                LogManager.Add(sonoff, LogTipo.Erro, "Não foi possivel acionar o Sonoff -- " + ex.Message + "-----" + ex.StackTrace, DateTime.Now);
            }
        }

        /// <summary>
        /// Polls every 30 seconds. Once a check fails, Reconectar retries every 20 seconds in
        /// the background while polling continues.
        /// </summary>
        public void KeepAlive()
        {
            // The loop has no exit, and each KeepAlive call starts another polling loop.
            taskKeepAlive = Task.Factory.StartNew(async () => {
                

                do
                {
                    SonoffInfo();

                    await Task.Delay(30000);
                } while (true);
            });
        }

        /// <summary>
        /// Runs on a thread-pool thread and blocks it with Thread.Sleep between attempts. The loop
        /// can also end because a KeepAlive poll succeeds and sets conectado, not only because its
        /// own call does.
        /// </summary>
        private void Reconectar()
        {
            if (reconectando)
            {
                return;
            }

            reconectando = true;

            while (!conectado)
            {
                SonoffInfo();
                Thread.Sleep(20000);
            }

            reconectando = false;
        }

        /// <summary>
        /// Shared shape of the data object in requests and info responses; the code here only
        /// writes switch and only reads deviceid.
        /// </summary>
        public class SonoffData
        {
            public string @switch { get; set; }
            public string startup { get; set; }
            public string pulse { get; set; }
            public int pulseWidth { get; set; }
            public string ssid { get; set; }
            public bool otaUnlock { get; set; }
            public string fwVersion { get; set; }
            public string deviceid { get; set; }
            public string bssid { get; set; }
            public int signalStrength { get; set; }
        }

        /// <summary>
        /// seq and error are filled by deserialization but not checked here; success depends only
        /// on no exception being thrown.
        /// </summary>
        public class SonoffResponse
        {
            public int seq { get; set; }
            public int error { get; set; }
            public SonoffData data { get; set; }
        }

        public class SonoffRequest
        {
            [JsonProperty("deviceid")]
            public string deviceid { get; set; }
            [JsonProperty("data")]
            public SonoffData data { get; set; }
        }

        /// <summary>
        /// Values placed in the switch field of a switch request.
        /// </summary>
        public class SonoffAcionamento
        {
            public const string ON = "on";
            public const string OFF = "off";
        }


        /// <summary>
        /// Returns at once; the first connection check runs on the background polling task.
        /// </summary>
        public void ConectarSonoff()
        {
            KeepAlive();
        }
    }
}
