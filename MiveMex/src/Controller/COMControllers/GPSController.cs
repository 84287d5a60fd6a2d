/*
 * Sends the latest GPS reading to a web service at a limited rate. A caller fills the four public
 * string fields and then calls EnviarGPS. EnviarGPS sends only when all four fields are non-empty
 * and more than TEMPO_ENVIO_GPS milliseconds have passed since the last send.
 */
using MiveMex.Support;
using MiveMex.Support.Config;
using Integrador.Utility.Extension;
using System;
using System.Threading.Tasks;

namespace MiveMex.Controller.COMControllers
{
    public class GPSController
    {
        private int TEMPO_ENVIO_GPS = 1000;
        private COMDevice gps;
        public string latitude;
        public string longitude;
        public string altitude;
        public string velocidade;
        private DateTime ultimoEnvioGPS;

        public GPSController(COMDevice gps)
        {
            this.gps = gps;
        }

        public void EnviarGPS()
        {
            // ultimoEnvioGPS starts at DateTime.MinValue, so the first complete reading is sent at
            // once. A reading that arrives within 1000 ms of a send waits for a later call.
            if (DateTime.Now > (ultimoEnvioGPS.AddMilliseconds(TEMPO_ENVIO_GPS))
                && !String.IsNullOrEmpty(latitude) && !String.IsNullOrEmpty(longitude)
                && !String.IsNullOrEmpty(altitude) && !String.IsNullOrEmpty(velocidade))
            {
                var req = new WSAcesso.Requisicao();
                req.token = GlobalVariables.Token;
                req.data = DateTime.Now.ToString("s");

                var loc = new WSAcesso.Localizacao();
                loc.latitude = latitude.Clone().ToString();
                loc.longitude = longitude.Clone().ToString();
                loc.altitude = altitude.Clone().ToString();
                loc.velocidade = velocidade.Clone().ToString();

                // The fields are cleared after their values are copied into loc. Each reading is
                // therefore sent only once, and the next send needs all four fields filled again.
                latitude = longitude = altitude = velocidade = "";

                ultimoEnvioGPS = DateTime.Now;

                // The request runs on a task that is not awaited, so a failure is only logged.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        WSAcesso.WSAcessoV3 ws = new WSAcesso.WSAcessoV3();
                        ws.salvaLocalizacao(req, loc);
                    }
                    catch (Exception ex)
                    {
                        LogManager.Add(null, Enumeration.LogTipo.ERRO, "GPS - Erro ao enviar dados pra WS: " + ex.Message);
                    }
                }).DoNotAwait();
            }
        }
    }
}
