/*
 * Runs a fingerprint enrollment on the CM3410 reader through Cm3410Util. The steps are: connect
 * with retries, poll until a finger gives an image, and generate characteristics into buffers 1 to
 * 3, with a finger lift between captures. It then merges them and reads back an 810-byte template.
 * One SemaphoreSlim lets only one public operation use the reader at a time; the private polling
 * helpers run inside it and never take it. TestarConexao, ConfigLeitorAsync, FecharAsync and
 * Dispose set the shared conectado flag, and both capture methods refuse to run while it is false.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using MiveMex;
using MiveMex.Enumeration;
using MiveMex.Support;

namespace Integrador.Controller.Intelbras
{
    /// <summary>
    /// Interface de alto nível para captura de impressões digitais com o leitor Intelbras CM3410.
    /// </summary>
    public sealed class IntelbrasCM3410Controller : IDisposable
    {
        /// <summary>
        /// Sets the loop length, the buffer numbers passed to GenChar, and TotalCapturas in every
        /// progress event.
        /// </summary>
        private const int QuantidadeCapturas = 3;
        /// <summary>
        /// Length of the buffer for the template read from buffer 1. 810 bytes encode to a
        /// 1080-character Base64 string.
        /// </summary>
        private const int TamanhoTemplateXAlg = 810;

        private readonly Cm3410Util cm3410Util;
        /// <summary>
        /// With an initial and maximum count of 1, it acts as a mutex that works with await.
        /// SemaphoreSlim is not reentrant, so a locked method calling another locked method would
        /// wait forever. For that reason the helpers called under the lock never acquire it.
        /// </summary>
        private readonly SemaphoreSlim operationLock = new SemaphoreSlim(1, 1);
        private bool disposed;

        public event BiometriaCapturada BiometriaCapturada;

        /// <summary>
        /// True only after a successful Open, and false again after FecharAsync or Dispose.
        /// </summary>
        public bool conectado { get; private set; }

        /// <summary>
        /// Ocorre durante as etapas de captura e conversão da biometria.
        /// </summary>
        public event EventHandler<IntelbrasCM3410ProgressoEventArgs> ProgressoCaptura;

        public IntelbrasCM3410Controller()
        {
            cm3410Util = new Cm3410Util();
        }

        /// <summary>
        /// Opens the reader once, without the lock or retries, and stores the outcome in conectado.
        /// A success here makes ConfigLeitorAsync return true at once. The specific catches
        /// separate a missing native library, a 32/64-bit mismatch and a missing export from other
        /// errors; all four are logged at Info level.
        /// </summary>
        public bool TestarConexao()
        {
            try
            {
                var _conectado = cm3410Util.Open();
                conectado = _conectado;
                return _conectado;
            }
            catch (DllNotFoundException ex)
            {
                LogManager.Add(ModuloTipo.None, Util.GetIPMachine(), LogTipo.Info, "DLL não encontrada: " + ex.Message);
                conectado = false;
                return false;
            }
            catch (BadImageFormatException ex)
            {
                LogManager.Add(ModuloTipo.None, Util.GetIPMachine(), LogTipo.Info, "Arquitetura incompatível entre aplicação e DLL: " + ex.Message);
                conectado = false;
                return false;
            }
            catch (EntryPointNotFoundException ex)
            {
                LogManager.Add(ModuloTipo.None, Util.GetIPMachine(), LogTipo.Info, "Função não encontrada na DLL: " + ex.Message);
                conectado = false;

                return false;
            }
            catch (Exception ex)
            {
                LogManager.Add(ModuloTipo.None, Util.GetIPMachine(), LogTipo.Info, "Erro ao testar conexão: " + ex.Message);
                conectado = false;
                return false;
            }
        }


        /// <summary>
        /// Connects or throws, then captures, and always closes and disposes, whether the capture
        /// succeeded or threw. Afterwards the instance is single-use: ConfigLeitorAsync and both
        /// capture methods throw ObjectDisposedException.
        /// </summary>
        public async Task<IntelbrasCM3410Resultado> CapturarBiometriaAsync()
        {
            try
            {
                await ConfigLeitorOuFalharAsync();
                var resultado = await CapturarDigitalAsync();

                return resultado;
            }
            finally
            {
                await FecharAsync();
                Dispose();
            }
        }

        /// <summary>
        /// Conecta o leitor e realiza a inicialização do dispositivo.
        /// </summary>
        public async Task<bool> ConfigLeitorAsync(int quantidadeTentativas = 10, int intervaloTentativasMs = 100, CancellationToken cancellationToken = default)
        {
            VerificarDisposed();

            // Checked once without the lock as a fast path, and again after acquiring the lock,
            // because another caller may have connected while this one waited.
            if (conectado)
                return true;

            // Validated only after the fast path, so an already connected reader returns true even
            // for a count of zero.
            if (quantidadeTentativas <= 0)
                throw new ArgumentOutOfRangeException(nameof(quantidadeTentativas));

            await operationLock.WaitAsync(cancellationToken);
            try
            {
                if (conectado)
                    return true;

                // With the defaults there are up to 10 opens and 9 pauses of 100 ms, about 900 ms
                // of waiting plus call time, before giving up. No pause follows the last try.
                for (int tentativa = 1; tentativa <= quantidadeTentativas; tentativa++)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    var resultado = cm3410Util.Open();

                    LogManager.Add(
                        ModuloTipo.None,
                        Util.GetIPMachine(),
                        LogTipo.Info,
                        $"Tentativa de conexão com CM3410 {tentativa}/{quantidadeTentativas}: " +
                        (resultado ? "sucesso" : "falha"));

                    if (resultado)
                    {
                        conectado = true;
                        return true;
                    }

                    if (tentativa < quantidadeTentativas)
                    {
                        await Task.Delay(intervaloTentativasMs, cancellationToken);
                    }
                }

                conectado = false;
                return false;
            }
            finally
            {
                operationLock.Release();
            }
        }

        /// <summary>
        /// Conecta o leitor e falha imediatamente caso a inicialização não seja bem-sucedida.
        /// </summary>
        public async Task ConfigLeitorOuFalharAsync(int quantidadeTentativas = 10, int intervaloTentativasMs = 100, CancellationToken cancellationToken = default)
        {
            if (!await ConfigLeitorAsync(quantidadeTentativas, intervaloTentativasMs, cancellationToken))
            {
                throw new IntelbrasCM3410Exception("Não foi possível conectar ao leitor Intelbras CM3410.");
            }
        }

        /// <summary>
        /// Captura três imagens, converte-as em características biométricas,
        /// unifica os templates e retorna o template serializado.
        /// </summary>
        public async Task<IntelbrasCM3410Resultado> CapturarDigitalAsync(
            int timeoutCapturaMs = 15000,
            int intervaloLeituraMs = 150,
            CancellationToken cancellationToken = default)
        {
            VerificarDisposed();

            if (!conectado)
                throw new InvalidOperationException("O leitor não está conectado. Execute ConfigLeitorAsync primeiro.");

            // Acquired before the try, so the finally releases only a lock that was actually
            // taken. A cancellation while waiting skips both the Falha event and the release.
            await operationLock.WaitAsync(cancellationToken);
            try
            {
                DispararProgresso(
                    IntelbrasCM3410Etapa.Iniciando,
                    0,
                    "Iniciando a captura da biometria.");

                for (int numeroCaptura = 1; numeroCaptura <= QuantidadeCapturas; numeroCaptura++)
                {
                    DispararProgresso(
                        IntelbrasCM3410Etapa.AguardandoDedo,
                        numeroCaptura,
                        $"Posicione o dedo para a captura " +
                        $"{numeroCaptura} de {QuantidadeCapturas}.");

                    await AguardarCapturaAsync(
                        timeoutCapturaMs,
                        intervaloLeituraMs,
                        cancellationToken);

                    DispararProgresso(
                        IntelbrasCM3410Etapa.ImagemCapturada,
                        numeroCaptura,
                        $"Captura {numeroCaptura} realizada.");

                    ushort erroGenChar;

                    // Each capture writes to the buffer numbered after it, so the three captures
                    // land in buffers 1, 2 and 3 before MergeChar is called.
                    if (!cm3410Util.GenChar(
                        (uint)numeroCaptura,
                        out erroGenChar))
                    {
                        throw CriarExcecao(
                            $"Não foi possível gerar as características da captura " +
                            $"{numeroCaptura}.",
                            erroGenChar);
                    }

                    DispararProgresso(
                        IntelbrasCM3410Etapa.CaracteristicasGeradas,
                        numeroCaptura,
                        $"Características da captura " +
                        $"{numeroCaptura} geradas.");

                    // No removal wait follows the third capture because no further image is taken.
                    // With three captures, the wait therefore runs twice.
                    if (numeroCaptura < QuantidadeCapturas)
                    {
                        DispararProgresso(
                            IntelbrasCM3410Etapa.AguardandoRetiradaDedo,
                            numeroCaptura,
                            "Retire o dedo do leitor.");

                        await AguardarRetiradaDedoAsync(
                            timeoutCapturaMs,
                            intervaloLeituraMs,
                            cancellationToken);
                    }
                }

                DispararProgresso(
                    IntelbrasCM3410Etapa.RealizandoMerge,
                    QuantidadeCapturas,
                    "Validando as três capturas.");

                ushort score;
                ushort erroMerge;

                // The score is read even when the merge fails, so the message can show it, for
                // example "Score: 95." for a merge that fell short of 100.
                if (!cm3410Util.MergeChar(out score, out erroMerge))
                {
                    throw CriarExcecao(
                        $"As três capturas não puderam ser unificadas. " +
                        $"Score: {score}.",
                        erroMerge);
                }

                byte[] templateBytes = new byte[TamanhoTemplateXAlg];
                ushort erroTemplate;

                if (!cm3410Util.GetTemplate(
                    1,
                    templateBytes,
                    out erroTemplate))
                {
                    throw CriarExcecao(
                        "Não foi possível obter o template biométrico.",
                        erroTemplate);
                }

                // The template is stored both raw and Base64-encoded. Score here is always 100,
                // because MergeChar accepts no other value.
                var resultado = new IntelbrasCM3410Resultado
                {
                    TemplateBytes = templateBytes,
                    TemplateBase64 = Convert.ToBase64String(templateBytes),
                    Score = score
                };

                DispararProgresso(
                    IntelbrasCM3410Etapa.Concluido,
                    QuantidadeCapturas,
                    "Biometria capturada com sucesso.");

                return resultado;
            }
            catch
            {
                // Any failure, including a timeout, a cancellation or a device error, raises Falha
                // with capture number 0. The original exception is then rethrown unchanged.
                DispararProgresso(
                    IntelbrasCM3410Etapa.Falha,
                    0,
                    "Falha ao capturar a biometria.");

                throw;
            }
            finally
            {
                operationLock.Release();
            }
        }

        /// <summary>
        /// Realiza apenas a captura da imagem da digital em escala de cinza.
        /// O buffer retornado possui 256 x 360 pixels, totalizando 92.160 bytes.
        /// </summary>
        public async Task<byte[]> CapturarImagemDigitalAsync(
            int timeoutCapturaMs = 15000,
            int intervaloLeituraMs = 150,
            CancellationToken cancellationToken = default)
        {
            VerificarDisposed();

            if (!conectado)
                throw new InvalidOperationException("O leitor não está conectado.");

            await operationLock.WaitAsync(cancellationToken);
            try
            {
                // Unlike CapturarDigitalAsync, this takes a single image, generates no
                // characteristics and raises no progress events.
                await AguardarCapturaAsync(
                    timeoutCapturaMs,
                    intervaloLeituraMs,
                    cancellationToken);

                // 256 * 360 = 92,160 bytes, one grayscale byte per pixel. This is the layout
                // ConverterParaBitmap expects with its default size.
                byte[] imagem = new byte[256 * 360];

                if (!cm3410Util.UploadImage(imagem))
                {
                    throw new IntelbrasCM3410Exception(
                        "Não foi possível transferir a imagem da digital.");
                }

                return imagem;
            }
            finally
            {
                operationLock.Release();
            }
        }

        /// <summary>
        /// Aguarda o posicionamento do dedo no leitor e confirma se a
        /// captura biométrica foi concluída com sucesso.
        /// </summary>
        private async Task AguardarCapturaAsync(
            int timeoutMs,
            int intervaloLeituraMs,
            CancellationToken cancellationToken)
        {
            // With the defaults, a 15000 ms limit and 150 ms pauses allow at most about 100 polls,
            // and fewer because each call also takes time. A timeout of zero or less skips the
            // loop and throws TimeoutException at once.
            DateTime limite = DateTime.UtcNow.AddMilliseconds(timeoutMs);

            while (DateTime.UtcNow < limite)
            {
                cancellationToken.ThrowIfCancellationRequested();

                ushort erro;

                if (cm3410Util.GetRedressImage(out erro))
                    return;

                // Waiting codes keep the loop polling. Any other code ends the capture with an
                // exception that carries that code.
                if (!Cm3410Util.ErroIndicaEsperaPeloDedo(erro))
                {
                    throw CriarExcecao(
                        "Erro ao capturar a imagem da impressão digital.",
                        erro);
                }

                await Task.Delay(
                    intervaloLeituraMs,
                    cancellationToken);
            }

            throw new TimeoutException(
                "O tempo limite para posicionar o dedo no leitor foi excedido.");
        }

        /// <summary>
        /// Aguarda a retirada do dedo do leitor antes de iniciar uma nova captura.
        /// </summary>
        private async Task AguardarRetiradaDedoAsync(
            int timeoutMs,
            int intervaloLeituraMs,
            CancellationToken cancellationToken)
        {
            DateTime limite = DateTime.UtcNow.AddMilliseconds(timeoutMs);

            while (DateTime.UtcNow < limite)
            {
                cancellationToken.ThrowIfCancellationRequested();

                ushort erro;
                // Here a successful image means the finger is still on the reader, so the loop
                // goes on. Only a failed read with a no-finger or no-image code counts as removal.
                // CMD_RT_FINGER_NOT_MOVE and every other code just keep polling until the
                // deadline.
                bool capturouImagem = cm3410Util.GetRedressImage(out erro);

                if (!capturouImagem && Cm3410Util.ErroIndicaAusenciaDoDedo(erro))
                    return;

                await Task.Delay(
                    intervaloLeituraMs,
                    cancellationToken);
            }

            throw new TimeoutException(
                "O tempo limite para retirar o dedo do leitor foi excedido.");
        }

        /// <summary>
        /// Returns quietly after Dispose instead of throwing, so CapturarBiometriaAsync can call it
        /// before Dispose in its finally. conectado is cleared even when Close reports failure,
        /// because that result is ignored.
        /// </summary>
        public async Task FecharAsync(CancellationToken cancellationToken = default)
        {
            if (disposed)
                return;

            await operationLock.WaitAsync(cancellationToken);
            try
            {
                if (conectado)
                    cm3410Util.Close();

                conectado = false;
            }
            finally
            {
                operationLock.Release();
            }
        }

        public async Task<bool> ReconectarAsync(
            int quantidadeTentativas = 10,
            int intervaloTentativasMs = 100,
            CancellationToken cancellationToken = default)
        {
            // Closing first clears conectado. ConfigLeitorAsync then cannot take its fast path and
            // actually reopens the reader.
            await FecharAsync(cancellationToken);
            return await ConfigLeitorAsync(
                quantidadeTentativas,
                intervaloTentativasMs,
                cancellationToken);
        }

        private void DispararProgresso(
            IntelbrasCM3410Etapa etapa,
            int numeroCaptura,
            string mensagem)
        {
            // Handlers run synchronously on the capturing thread while the lock is held, so a slow
            // handler delays the next reader poll.
            ProgressoCaptura?.Invoke(
                this,
                new IntelbrasCM3410ProgressoEventArgs
                {
                    Etapa = etapa,
                    NumeroCaptura = numeroCaptura,
                    TotalCapturas = QuantidadeCapturas,
                    Mensagem = mensagem
                });
        }

        private static IntelbrasCM3410Exception CriarExcecao(
            string mensagem,
            ushort codigoErro)
        {
            // Example: code 6 gives "... Código CM3410: 0x06 - Falha ao gerar as
            // características.". X2 pads to at least two hex digits, so the unwritten value 0xFFFF
            // prints as FFFF.
            return new IntelbrasCM3410Exception(
                $"{mensagem} Código CM3410: 0x{codigoErro:X2} - " +
                $"{Cm3410Util.ObterDescricaoErro(codigoErro)}.",
                codigoErro);
        }

        private void VerificarDisposed()
        {
            if (disposed)
                throw new ObjectDisposedException(nameof(IntelbrasCM3410Controller));
        }
        // Largura: 256 pixels
        // Altura: 360 pixels
        // Tamanho esperado no buffer: 92.160 bytes (256 x 360)
        // Cada posição do array representa um pixel.
        // O primeiro pixel (primeira linha) fica no início do array.
        // As próximas linhas ficam sequencialmente logo após ele.
        // Os tons de cinza variam de 0 (preto) até 255 (branco).
        public Bitmap ConverterParaBitmap(byte[] pixels, int largura = 256, int altura = 360)
        {
            if (pixels == null)
                throw new ArgumentNullException(nameof(pixels));

            // A longer buffer is accepted, but only the first largura * altura bytes are read,
            // which is 92,160 with the defaults.
            int quantidadeEsperada = largura * altura;

            if (pixels.Length < quantidadeEsperada)
            {
                throw new ArgumentException(
                    $"O buffer deve possuir pelo menos {quantidadeEsperada} bytes. " +
                    $"Recebido: {pixels.Length}.",
                    nameof(pixels));
            }

            var bitmap = new Bitmap(
                largura,
                altura,
                PixelFormat.Format8bppIndexed);

            // Palette returns a copy, so the entries are edited on that copy and then assigned
            // back. Mapping index i to gray (i, i, i) makes each byte display as its own gray
            // level, from 0 black to 255 white.
            var paleta = bitmap.Palette;

            for (int i = 0; i < 256; i++)
            {
                paleta.Entries[i] = Color.FromArgb(i, i, i);
            }

            bitmap.Palette = paleta;

            var bounds = new Rectangle(0, 0, largura, altura);

            var bitmapData = bitmap.LockBits(
                bounds,
                ImageLockMode.WriteOnly,
                PixelFormat.Format8bppIndexed);

            try
            {
                // In the locked memory, rows start every Stride bytes, which can exceed largura
                // because GDI+ pads each row to a multiple of four bytes. Each row is therefore
                // copied on its own, from offset y * largura in the source to y * stride in the
                // bitmap. With a width of 256, the stride is also 256.
                int stride = bitmapData.Stride;

                for (int y = 0; y < altura; y++)
                {
                    IntPtr destino = IntPtr.Add(bitmapData.Scan0, y * stride);

                    Marshal.Copy(
                        pixels,
                        y * largura,
                        destino,
                        largura);
                }
            }
            finally
            {
                // Unlocked in the finally, so the bitmap stays usable even if a copy throws. The
                // returned Bitmap is IDisposable and belongs to the caller.
                bitmap.UnlockBits(bitmapData);
            }

            return bitmap;
        }
        /// <summary>
        /// disposed is set and the semaphore disposed even if Close throws. Dispose takes no lock,
        /// so it does not wait for an operation in progress.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
                return;

            try
            {
                if (conectado)
                    cm3410Util.Close();
            }
            finally
            {
                conectado = false;
                disposed = true;
                operationLock.Dispose();
            }

            GC.SuppressFinalize(this);
        }
    }
}
