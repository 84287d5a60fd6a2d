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
    /// <summary>
    /// IP camera (module type 170) whose stream (SetImagemOriger, the module's url_rtsp) is read by an
    /// ffmpeg process: KeepAlive keeps the camera's status from whether the stream's host answers,
    /// IniciarGravacao records the stream into a file under the given folder (CameraIP.ProcessRerordPath)
    /// until StopGravacao, or until the end time when one is given; a past interval is read from the
    /// camera's recordings (starttime/endtime of the stream) and the file is ready when the task ends.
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

        /// <summary>Checks every 30 seconds that the stream's host and port (the camera's without a stream url) answer and logs the status.</summary>
        public void KeepAlive()
        {
            tokenSource = ModuloConexao.Monitorar(tokenSource, cameraIP, 30000, () =>
            {
                using (var client = new System.Net.Sockets.TcpClient())
                {
                    if (Uri.TryCreate(urlOrigem, UriKind.Absolute, out Uri stream))
                        client.Connect(stream.Host, stream.IsDefaultPort || stream.Port < 0 ? 554 : stream.Port);
                    else
                        client.Connect(cameraIP.Ip, int.Parse(cameraIP.Porta));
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
                    // Intervalo já passado: lido das gravações da câmera, do início ao fim
                    bool gravado = inicio.HasValue && fim.HasValue && inicio < DateTime.Now;
                    if (gravado)
                        origem += (origem.Contains("?") ? "&" : "?") + "starttime=" + inicio.Value.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'") + "&endtime=" + fim.Value.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'");
                    var duracao = fim.HasValue ? " -t " + (int)Math.Max(1, (fim.Value - (gravado ? inicio.Value : DateTime.Now)).TotalSeconds) : "";
                    var processo = Process.Start(new ProcessStartInfo("ffmpeg",
                        $"-y -i \"{origem}\" -r {Math.Max(1, cameraIP.Fps)}{duracao} \"{cameraIP.ProcessRerordPath}\"")
                    {
                        UseShellExecute = false,
                        RedirectStandardInput = true,
                        CreateNoWindow = true
                    });
                    cameraIP.Process = processo;
                    LogManager.Add(cameraIP, LogTipo.INFO, "Gravação iniciada: " + cameraIP.ProcessRerordPath);
                    if (!gravado) return true;
                    // quem pede um intervalo passado envia o arquivo em seguida
                    await Task.Run(() => processo.WaitForExit());
                    cameraIP.Process = null;
                    return processo.ExitCode == 0 && File.Exists(cameraIP.ProcessRerordPath);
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
