using MiveMex.Enumeration;
using MiveMex.Model.Modulo.Motorola;
using MiveMex.Support;
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Integrador.Controller.Motorola
{
    using ModuloStatus = MiveMex.Enumeration.ModuloStatus;

    /// <summary>
    /// Plate-reading camera (module type 150) over HTTP with the module's login. GetVehiclePlate
    /// asks the camera for a plate's reads, Events polls the recent reads (answers as GetVehiclePlates),
    /// and the status is logged from whether the camera answers.
    /// </summary>
    public class MotorolaCameraController : IDisposable
    {
        private readonly MotorolaCamera camera;
        private CancellationTokenSource tokenSource;

        public MotorolaCameraController(MotorolaCamera camera)
        {
            this.camera = camera;
        }

        public MotorolaCamera GetCamera()
        {
            return camera;
        }

        private string Get(string path)
        {
            var request = (HttpWebRequest)WebRequest.Create("http://" + camera.Ip + ":" + camera.Porta + path);
            request.Timeout = 5000;
            request.Credentials = new NetworkCredential(camera.Login, camera.Password);
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>Reads the camera's record of a plate; a camera that answers is marked connected.</summary>
        public string GetVehiclePlate(string plate)
        {
            try
            {
                var resposta = Get("/api/plates?plate=" + Uri.EscapeDataString(plate));
                LogManager.AddLogModuloStatus(camera, ModuloStatus.CONECTADO, null);
                return resposta;
            }
            catch (Exception ex)
            {
                LogManager.AddLogModuloStatus(camera, ModuloStatus.DESCONECTADO, ex);
                return null;
            }
        }

        /// <summary>Polls the camera's recent plate reads every 5 seconds until Dispose.</summary>
        public void Events()
        {
            tokenSource?.Cancel();
            tokenSource = new CancellationTokenSource();
            var token = tokenSource.Token;
            Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        var leituras = Get("/api/events");
                        LogManager.AddLogModuloStatus(camera, ModuloStatus.CONECTADO, null);
                        if (!string.IsNullOrWhiteSpace(leituras) && leituras.Trim() != "[]")
                            LogManager.Add(camera, LogTipo.INFO, "Leituras de placa: " + leituras);
                    }
                    catch (Exception ex)
                    {
                        LogManager.AddLogModuloStatus(camera, ModuloStatus.DESCONECTADO, ex);
                    }
                    await Task.Delay(5000, token).ContinueWith(t => { });
                }
            });
        }

        public bool SetDateAndTime(DateTime dataHora)
        {
            try
            {
                Get("/api/datetime?value=" + Uri.EscapeDataString(dataHora.ToString("yyyy-MM-ddTHH:mm:ss")));
                return true;
            }
            catch (Exception ex)
            {
                LogManager.Add(camera, LogTipo.EXCECAO, "Erro ao definir data e hora: " + ex.Message);
                return false;
            }
        }

        public void Dispose()
        {
            tokenSource?.Cancel();
        }
    }
}
