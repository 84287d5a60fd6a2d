/*
 * Feeds position data from an NMEA parser into a shared GPS controller, and runs a background loop
 * for data sync and equipment work. Each RMC, GGA or GLL sentence overwrites the controller's
 * latitude and longitude text. Speed comes only from RMC and altitude only from GGA, while GSV,
 * GSA and any other sentence change nothing. After every message, whatever its type, the
 * controller's EnviarGPS is called, so it may send values set by an earlier sentence. The worker
 * loop repeats until cancelled, reads global flags on each pass and pauses a configured number of
 * minutes between passes.
 */
using Fenlaza.Sdk.Commons;
using System;
using System.ComponentModel;
using System.ServiceModel;
using System.Windows.Forms;
using MiveMex.Support;
using NmeaParser.Nmea;
using System.Security.Cryptography;

namespace MiveMex
{
    public partial class FormHome : Form
    {
        /// <summary>
        /// Values are stored as their ToString text, not as numbers. A field is skipped when that
        /// text is blank or reads "NaN", so the controller keeps the last value that passed both
        /// checks.
        /// </summary>
        private void device_NmeaMessageReceived(object sender, NmeaParser.NmeaMessageReceivedEventArgs args)
        {
            if (args.Message is Gsv)
            {
            }
            else if (args.Message is Rmc)
            {
                var result = args.Message as Rmc;

                if (!string.IsNullOrWhiteSpace(result.Latitude.ToString()))
                {
                    if (result.Latitude.ToString().Trim() != "NaN")
                    {
                        GlobalVariables.GpsController.latitude = result.Latitude.ToString();
                    }
                }

                if (!string.IsNullOrWhiteSpace(result.Longitude.ToString()))
                {
                    if (result.Longitude.ToString().Trim() != "NaN")
                    {
                        GlobalVariables.GpsController.longitude = result.Longitude.ToString();
                    }
                }

                if (!string.IsNullOrWhiteSpace(result.Speed.ToString()))
                {
                    if (result.Speed.ToString().Trim() != "NaN")
                    {
                        GlobalVariables.GpsController.velocidade = result.Speed.ToString();
                    }

                }
            }
            else if (args.Message is Gga)
            {
                var result = args.Message as Gga;

                if (!string.IsNullOrWhiteSpace(result.Latitude.ToString()))
                {
                    if (result.Latitude.ToString().Trim() != "NaN")
                    {
                        GlobalVariables.GpsController.latitude = result.Latitude.ToString();
                    }

                }
                if (!string.IsNullOrWhiteSpace(result.Longitude.ToString()))
                {
                    if (result.Longitude.ToString().Trim() != "NaN")
                    {
                        GlobalVariables.GpsController.longitude = result.Longitude.ToString();
                    }
                }
                if (!string.IsNullOrWhiteSpace(result.Altitude.ToString()))
                {
                    if (result.Altitude.ToString().Trim() != "NaN")
                    {
                        GlobalVariables.GpsController.altitude = result.Altitude.ToString();
                    }

                }
            }
            else if (args.Message is Gsa)
            {
            }
            else if (args.Message is Gll)
            {
                var result = args.Message as Gll;
                if (!string.IsNullOrWhiteSpace(result.Latitude.ToString()))
                {
                    if (result.Latitude.ToString().Trim() != "NaN")
                    {
                        GlobalVariables.GpsController.latitude = result.Latitude.ToString();
                    }

                }
                if (!string.IsNullOrWhiteSpace(result.Longitude.ToString()))
                {
                    if (result.Longitude.ToString().Trim() != "NaN")
                    {
                        GlobalVariables.GpsController.longitude = result.Longitude.ToString();
                    }

                }
            }

            // This runs even for GSV, GSA and unrecognized messages that updated no field.
            GlobalVariables.GpsController.EnviarGPS();
        }

        /// <summary>
        /// Runs on the BackgroundWorker thread. An exception in one pass is logged and the loop
        /// goes on to the next pass, so only cancellation ends it.
        /// </summary>
        private void bgwIntegracao_DoWork(object sender, DoWorkEventArgs e)
        {
            WSAcesso.WSAcessoV3 _wsApi = new WSAcesso.WSAcessoV3();

            while (true)
            {
                try
                {
                    // Cancellation is checked only here, at the start of a pass. A stop request
                    // made during the pause in the finally block therefore waits until that pause
                    // ends.
                    if (bgwIntegracao.CancellationPending)
                    {
                        e.Cancel = true;
                        break;
                    }

                    if (GlobalVariables.Sincronizar_dados)
                    {
                        SincronizarDados();
                    }

                    if (GlobalVariables.Conectar_equipamentos)
                    {
                        // The fixed 7000 ms wait sits between module configuration and command
                        // execution. All four steps run in this order on every pass while the flag
                        // is set.
                        ConfigurarModulos();
                        System.Threading.Thread.Sleep(7000);
                        ExecutarComandos();
                        Integrador.Controller.DispositivoController.EscreverDispositivos();
                    }


                }
                catch (Exception ex)
                {
                    LogManager.Add(null, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                }
                finally
                {
                    try
                    {
                        // The pause is skipped after cancelling, because finally also runs when
                        // the loop breaks. Intervalo_execucao is in minutes: a value of 2 gives 2
                        // * 1000 * 60 = 120000 ms.
                        if (!e.Cancel)
                            System.Threading.Thread.Sleep((int)(GlobalVariables.Intervalo_execucao * 1000 * 60));
                    }
                    catch (Exception ex)
                    {
                        LogManager.Add(null, Enumeration.LogTipo.EXCECAO, "Erro ao esperar processo: " + ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                    }
                }
            }
        }
    }
}
