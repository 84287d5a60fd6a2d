/*
 * Sends the latest GPS reading to the web service, at most once per second. Callers fill the four
 * public string fields, then call EnviarGPS. It sends only when enough time has passed and all
 * four fields are set. The values are then cleared, so each reading is sent once. The request runs
 * on a background task, and any error is only logged.
 */
using MiveMex.Support.Config;
using System;
using System.Threading.Tasks;
using MiveMex.Support;
using Integrador.Utility.Extension;
using MiveMex.Enumeration;
using MiveMex.WSAcesso;

namespace Integrador.Controller.COMControllers
{
    public class GPSController
    {

        private COMDevice gps;
        /// <summary>
        /// Minimum interval between sends, in milliseconds.
        /// </summary>
        private int TEMPO_ENVIO_GPS = 1000;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first call with complete data always passes the time
        /// check.
        /// </summary>
        private DateTime ultimoEnvioGPS;

        public string latitude;
        public string longitude;
        public string altitude;
        public string velocidade;

        public GPSController(COMDevice gps)
        {
            this.gps = gps;
        }

        public void EnviarGPS() 
        {
            // Both conditions must hold. Example: if the last send was at 10:00:00.000, a call at
            // 10:00:00.900 is skipped even with full data.
            if (DateTime.Now > ultimoEnvioGPS.AddMilliseconds(TEMPO_ENVIO_GPS) && (!string.IsNullOrEmpty(latitude) && !string.IsNullOrEmpty(longitude) && !string.IsNullOrEmpty(altitude) && !string.IsNullOrEmpty(velocidade)))
            {
                Requisicao req = new Requisicao();
                req.token = GlobalVariables.Token;
                req.data = DateTime.Now.ToString("s");
                Localizacao loc = new MiveMex.WSAcesso.Localizacao();
                loc.latitude = latitude.Clone().ToString();
                loc.longitude = longitude.Clone().ToString();
                loc.altitude = altitude.Clone().ToString();
                loc.velocidade = velocidade.Clone().ToString();

                // Cleared so a later call cannot send the same reading again until all four fields
                // are set anew.
                latitude = "";
                longitude = "";
                altitude = "";
                velocidade = "";

                // Set before the request finishes, so a failed send still blocks another attempt
                // for the next second.
                ultimoEnvioGPS = DateTime.Now;

                // Fire-and-forget: EnviarGPS returns at once and does not learn whether the
                // service call succeeded.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        new WSAcessoV3().salvaLocalizacao(req, loc);
                    }
                    catch (Exception e)
                    {
                        LogManager.Add(null, LogTipo.Erro, "GPS - Erro ao enviar dados pra WS: " + e.Message);
                    }
                }).DoNotAwait();
            }
        }
    }
}
