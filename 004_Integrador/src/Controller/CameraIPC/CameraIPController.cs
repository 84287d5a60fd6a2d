using Integrador.Model.Modulo.CameraIP;
using MiveMex.Enumeration;
using MiveMex.Support;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Integrador.Controller.CameraIPC
{
    using ModuloStatus = MiveMex.Enumeration.ModuloStatus;

    /// <summary>
    /// IP camera (module type 170) whose stream is read by an ffmpeg process: KeepAlive keeps
    /// the camera's status, IniciarGravacao records the stream into a file under the given folder
    /// (CameraIP.ProcessRerordPath) until StopGravacao, or until the end time when one is given.
    /// </summary>
    public class CameraIPController : IDisposable
    {
        private readonly CameraIP cameraIP;
        private string urlOrigem;
        private CancellationTokenSource tokenSource;

        public CameraIPController(CameraIP cameraIP)
        {
            this.cameraIP = cameraIP;
        }

        public CameraIP getCameraIP()
        {
            return cameraIP;
        }

        public void SetImagemOriger(string url)
        {
            urlOrigem = url;
        }

        public void AtualizarFps(int fps)
        {
            cameraIP.Fps = fps;
        }

        /// <summary>Checks every 30 seconds that the camera's port answers and logs the status.</summary>
        public void KeepAlive()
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
                        using (var client = new System.Net.Sockets.TcpClient())
                        {
                            client.Connect(cameraIP.Ip, int.Parse(cameraIP.Porta));
                        }
                        LogManager.AddLogModuloStatus(cameraIP, ModuloStatus.CONECTADO, null);
                    }
                    catch (Exception ex)
                    {
                        LogManager.AddLogModuloStatus(cameraIP, ModuloStatus.DESCONECTADO, ex);
                    }
                    await Task.Delay(30000, token).ContinueWith(t => { });
                }
            });
        }

        public Task<bool> IniciarGravacao(string pasta, string nome)
        {
            return IniciarGravacao(pasta, nome, null, null);
        }

        /// <summary>
        /// Starts recording the stream to pasta/nome.mp4; with an end time, the recording stops by
        /// itself then. Returns false when ffmpeg can't be started.
        /// </summary>
        public Task<bool> IniciarGravacao(string pasta, string nome, DateTime? inicio, DateTime? fim)
        {
            return Task.Run(async () =>
            {
                try
                {
                    if (cameraIP.Process != null && !cameraIP.Process.HasExited) await StopGravacao(true);
                    Directory.CreateDirectory(pasta);
                    cameraIP.ProcessRerordPath = Path.Combine(pasta, nome + ".mp4");
                    var origem = urlOrigem ?? ("rtsp://" + cameraIP.Ip + ":" + cameraIP.Porta);
                    var duracao = fim.HasValue ? " -t " + (int)Math.Max(1, (fim.Value - DateTime.Now).TotalSeconds) : "";
                    cameraIP.Process = Process.Start(new ProcessStartInfo("ffmpeg",
                        $"-y -i \"{origem}\" -r {Math.Max(1, cameraIP.Fps)}{duracao} \"{cameraIP.ProcessRerordPath}\"")
                    {
                        UseShellExecute = false,
                        RedirectStandardInput = true,
                        CreateNoWindow = true
                    });
                    LogManager.Add(cameraIP, LogTipo.INFO, "Gravação iniciada: " + cameraIP.ProcessRerordPath);
                    return true;
                }
                catch (Exception ex)
                {
                    LogManager.Add(cameraIP, LogTipo.EXCECAO, "Erro ao iniciar gravação: " + ex.Message);
                    return false;
                }
            });
        }

        /// <summary>Stops the recording; aguardar waits until the file is closed.</summary>
        public Task StopGravacao(bool aguardar)
        {
            return Task.Run(() =>
            {
                var processo = cameraIP.Process;
                if (processo == null) return;
                try
                {
                    if (!processo.HasExited)
                    {
                        // ffmpeg ends and closes the file on "q"
                        processo.StandardInput.Write("q");
                        processo.StandardInput.Flush();
                        if (aguardar && !processo.WaitForExit(10000)) processo.Kill();
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Add(cameraIP, LogTipo.EXCECAO, "Erro ao parar gravação: " + ex.Message);
                }
                finally
                {
                    cameraIP.Process = null;
                }
            });
        }

        public void Dispose()
        {
            tokenSource?.Cancel();
            StopGravacao(false);
        }
    }
}
