/*
 * Wraps a native USB fingerprint module reached through FPutils. SetUpColetaDigital opens the
 * device once, installs the message callback, and sets the timeout and the number of passes.
 * ColetarDigital then runs an enrollment and returns the template as Base64. While the module
 * works, the callback reports prompts, pass numbers and captured images through the same fields
 * ColetarDigital uses: pass counter, last message and image buffers. Screen messages go to the
 * main window, and images and quality go to the optional delegates given to the constructor.
 * Results are also kept so the getters can hand out copies.
 */
using Integrador.Utility;
using System;
using MiveMex;
using MiveMex.Support;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;

namespace Integrador.Controller.Hikvision
{
    using Enumeration = MiveMex.Enumeration;
    public class FingerPrintUsbController : IDisposable
    {
        /// <summary>
        /// Last pass number read from an enroll-time message; it is copied into _num_passagem.
        /// </summary>
        private int index;
        /// <summary>
        /// Status of the most recent native call, overwritten by every method and compared against
        /// FPutils.FP_SUCCESS.
        /// </summary>
        private int iRet = FPutils.FP_SUCCESS;
        /// <summary>
        /// Raw pixel buffer of width times height bytes, reused by CapturarImagem and by the image
        /// callback.
        /// </summary>
        private byte[] image = new byte[FPutils.FP_IMAGE_WIDTH * FPutils.FP_IMAGE_HEIGHT];
        /// <summary>
        /// Same pixel area plus FP_BMP_HEADER bytes; it is the destination of
        /// FPutils.ImgBufferToBmpBuffer.
        /// </summary>
        private byte[] bmp = new byte[FPutils.FP_IMAGE_WIDTH * FPutils.FP_IMAGE_HEIGHT + FPutils.FP_BMP_HEADER];
        /// <summary>
        /// Room for 1000 templates of FP_FTP_MAX bytes each, filled in order by ColetarDigital;
        /// nTemp counts the slots used.
        /// </summary>
        private byte[] tempArray = new byte[FPutils.FP_FTP_MAX * 1000];
        private int nTemp = 0;
        public delegate void rtnMsg(string msg);

        /// <summary>
        /// Quality of the last successful template; it stays 0 until an enrollment succeeds.
        /// </summary>
        private int _ultimaQualidade = 0;
        private byte[] _ultimaImagemBmp = null;
        /// <summary>
        /// Set only by SetUpColetaDigital, so a repeated setup skips opening the device again.
        /// </summary>
        private bool _deviceOpened = false;
        /// <summary>
        /// Cleared at the start of each ColetarDigital, so a failed attempt leaves it null rather
        /// than holding an older template.
        /// </summary>
        private byte[] _ultimoTemplateColetado = null;
        private string _ultimaMensagemColeta = null;
        /// <summary>
        /// Total passes and current pass, used to build the "n de m" prompt; the current pass is
        /// reset to 1 around each enrollment and updated by enroll-time messages.
        /// </summary>
        private int _qtd_passagem = 0;
        private int _num_passagem = 1;

        /// <summary>
        /// Static so the delegate handed to native code stays reachable after setup returns; every
        /// setup replaces it, so only the latest instance's callback is referenced here.
        /// </summary>
        private static FPMsg.FpMessageHandler FpMessageHandler;

        private readonly Action<System.Windows.Media.Imaging.BitmapImage, int> _onImagemCapturada;
        private readonly Action<int> _onQualidade;

        public FingerPrintUsbController(Action<System.Windows.Media.Imaging.BitmapImage, int> onImagemCapturada = null, Action<int> onQualidade = null)
        {
            _onImagemCapturada = onImagemCapturada;
            _onQualidade = onQualidade;
        }

        public string GetDeviceName()
        {
            try
            {
                iRet = FPutils.FPModule_OpenDevice();
                if (iRet == FPutils.FP_SUCCESS)
                {
                    byte[] devInfo = new byte[64];
                    iRet = FPutils.FPModule_GetDeviceInfo(devInfo);
                    if (iRet == FPutils.FP_SUCCESS)
                    {
                        // The 64 info bytes are decoded with the system default code page. If the
                        // text has a dash, the upper-cased second dash-separated part is returned,
                        // e.g. "ab-cd-ef" gives "CD". Unused bytes decode as NUL characters and
                        // stay in the result.
                        string str = System.Text.Encoding.Default.GetString(devInfo);
                        if (str.Split('-').Count() > 1)
                        {
                            return str.Split('-')[1].ToUpper();
                        }
                        return str;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    LogManager.Add(Enumeration.ModuloTipo.ColetorBiometria, Utility.Util.GetIPMachine(), Enumeration.LogTipo.Erro, string.Format("Erro ao obter nome do leitor USB: {0}", iRet));
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Writes the base directory, whether the native SDK library exists there, and the
                // process bitness to the console, which helps tell a missing or mismatched native
                // library apart from other failures.
                string path = AppDomain.CurrentDomain.BaseDirectory;
                string dllPath = Path.Combine(path, "FPModule_SDK.dll");

                Console.WriteLine(path);
                Console.WriteLine(dllPath);
                Console.WriteLine(File.Exists(dllPath));
                Console.WriteLine(Environment.Is64BitProcess ? "64 bits" : "32 bits");
                LogManager.Add(Enumeration.ModuloTipo.ColetorBiometria, Utility.Util.GetIPMachine(), Enumeration.LogTipo.Erro, "Erro ao obter nome do leitor USB: " + ex.Message + "----" + ex.StackTrace);
                return null;
            }
        }

        public int GetUltimaQualidade()
        {
            return _ultimaQualidade;
        }

        public byte[] GetUltimaImagemBmp()
        {
            // Returns a copy, so callers cannot change the stored bytes; null when nothing is
            // stored.
            if (_ultimaImagemBmp == null)
                return null;
            byte[] copia = new byte[_ultimaImagemBmp.Length];
            Buffer.BlockCopy(_ultimaImagemBmp, 0, copia, 0, copia.Length);
            return copia;
        }

        /// <summary>
        /// Steps run in a fixed order: open, install callback, timeout, pass count. The first
        /// failing step logs its status and returns false, and earlier steps stay in effect.
        /// Defaults are 15 and 3 passes.
        /// </summary>
        public bool SetUpColetaDigital(int timeoutSegundos = 15, int vezesColeta = 3)
        {
            try
            {
                if (!_deviceOpened)
                {
                    iRet = FPutils.FPModule_OpenDevice();
                    if (iRet != FPutils.FP_SUCCESS)
                    {
                        LogManager.Add(Enumeration.ModuloTipo.ColetorBiometria, Utility.Util.GetIPMachine(), Enumeration.LogTipo.Erro, string.Format("Erro ao abrir leitor USB: {0}", iRet));
                        return false;
                    }
                    _deviceOpened = true;
                }

                FpMessageHandler = new FPMsg.FpMessageHandler(FpMessageCallback);
                iRet = FPutils.FPModule_InstallMessageHandler(FpMessageHandler);
                if (iRet != FPutils.FP_SUCCESS)
                {
                    LogManager.Add(Enumeration.ModuloTipo.ColetorBiometria, Utility.Util.GetIPMachine(), Enumeration.LogTipo.Erro, string.Format("Erro ao instalar callback do leitor USB: {0}", iRet));
                    return false;
                }

                iRet = FPutils.FPModule_SetTimeout(timeoutSegundos);
                if (iRet != FPutils.FP_SUCCESS)
                {
                    LogManager.Add(Enumeration.ModuloTipo.ColetorBiometria, Utility.Util.GetIPMachine(), Enumeration.LogTipo.Erro, string.Format("Erro ao configurar timeout do leitor USB: {0}", iRet));
                    return false;
                }

                iRet = FPutils.FPModule_SetCollectTimes(vezesColeta);
                // The counters are set before the status check, so the prompt total follows
                // vezesColeta even when the call fails.
                _qtd_passagem = vezesColeta;
                _num_passagem = 1;
                if (iRet != FPutils.FP_SUCCESS)
                {
                    LogManager.Add(Enumeration.ModuloTipo.ColetorBiometria, Utility.Util.GetIPMachine(), Enumeration.LogTipo.Erro, string.Format("Erro ao configurar quantidade de coletas do leitor USB: {0}", iRet));
                    return false;
                }
                // Keeps the delegate reachable at least until this point of the method; between
                // calls, the static field holds it.
                GC.KeepAlive(FpMessageHandler);
                return true;
            }
            catch (Exception ex)
            {
                LogManager.Add(Enumeration.ModuloTipo.ColetorBiometria, Utility.Util.GetIPMachine(), Enumeration.LogTipo.Erro, "Erro ao preparar coleta digital: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Runs one enrollment over the configured passes. On success it returns the Base64 of all
        /// FP_FTP_MAX template bytes. On failure or exception it returns null and resets the pass
        /// counter.
        /// </summary>
        public string ColetarDigital()
        {
            try
            {
                byte[] fpTemplate = new byte[FPutils.FP_FTP_MAX];
                _ultimoTemplateColetado = null;
                _num_passagem = 1;

                iRet = FPutils.FPModule_FpEnroll(fpTemplate);
                
                if (iRet == FPutils.FP_SUCCESS)
                {
                    _ultimoTemplateColetado = new byte[FPutils.FP_FTP_MAX];
                    Buffer.BlockCopy(fpTemplate, 0, _ultimoTemplateColetado, 0, FPutils.FP_FTP_MAX);
                    
                    // Quality is read from the template just enrolled and is then passed to
                    // _onQualidade and shown on screen.
                    _ultimaQualidade = FPutils.FPModule_GetQuality(fpTemplate);
                    _onQualidade?.Invoke(_ultimaQualidade);
                    _ultimaMensagemColeta = $"Sucesso\u00A0ao\u00A0coletar\u00A0digital!\u00A0Qualidade\u00A0biométrica: {_ultimaQualidade}";
                    GlobalVariables.MainWindow?.novoDispositivo?.CarregarMsgTela(false, _ultimaMensagemColeta, false, true);
                    
                    // The template is kept in tempArray only while it has room; the result is
                    // returned either way.
                    if ((nTemp + 1) * FPutils.FP_FTP_MAX <= tempArray.Length)
                    {
                        Buffer.BlockCopy(fpTemplate, 0, tempArray, nTemp * FPutils.FP_FTP_MAX, FPutils.FP_FTP_MAX);
                        nTemp++;
                    }
                    return Convert.ToBase64String(fpTemplate);
                }
                else
                {
                    // Casting to FPutilsStatus prints the enum member name for a known code and
                    // the plain number otherwise.
                    _ultimaMensagemColeta = $"Erro ao coletar digital: {(FPutilsStatus)iRet}";
                    GlobalVariables.MainWindow?.novoDispositivo?.CarregarMsgTela(true, _ultimaMensagemColeta, false, true);
                    LogManager.Add(Enumeration.ModuloTipo.ColetorBiometria, Utility.Util.GetIPMachine(), Enumeration.LogTipo.Erro, string.Format("Erro ao coletar digital: {0}", iRet));
                    _num_passagem = 1;
                    return null;
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(Enumeration.ModuloTipo.ColetorBiometria, Utility.Util.GetIPMachine(), Enumeration.LogTipo.Error, "Erro ao coletar digital: " + ex.Message + " --- " + ex.StackTrace);
                _num_passagem = 1;
                return null;
            }
        }

        /// <summary>
        /// Builds a frozen BitmapImage from complete BMP file bytes.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapImage BmpBytesToBitmapImage(byte[] bmpBytes)
        {
            using (var ms = new MemoryStream(bmpBytes))
            {
                var bmpImage = new System.Windows.Media.Imaging.BitmapImage();
                bmpImage.BeginInit();
                // OnLoad reads the whole stream during EndInit, so the image stays valid after the
                // using block disposes the MemoryStream.
                bmpImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bmpImage.StreamSource = ms;
                bmpImage.EndInit();
                bmpImage.Freeze(); // para uso cross-thread
                return bmpImage;
            }
        }

        public byte[] GetUltimaDigitalColetada()
        {
            // Same copy-on-read rule as GetUltimaImagemBmp.
            if (_ultimoTemplateColetado == null)
                return null;
            byte[] copia = new byte[_ultimoTemplateColetado.Length];
            Buffer.BlockCopy(_ultimoTemplateColetado, 0, copia, 0, copia.Length);
            return copia;
        }

        /// <summary>
        /// Captures one image into the shared buffer and returns the whole buffer as Base64,
        /// whatever width and height the module reports; returns null on failure.
        /// </summary>
        public string CapturarImagem()
        {
            int width = 0, height = 0;
            iRet = FPutils.FPModule_CaptureImage(image, ref width, ref height);
            if (iRet == FPutils.FP_SUCCESS)
            {
                return Convert.ToBase64String(image);
            }
            return null;
        }

        /// <summary>
        /// Closes the device and logs either success or the status code.
        /// </summary>
        public void Dispose()
        {
            iRet = FPutils.FPModule_CloseDevice();
            if (iRet == FPutils.FP_SUCCESS)
                LogManager.Add(Enumeration.ModuloTipo.ColetorBiometria, Utility.Util.GetIPMachine(), Enumeration.LogTipo.Info, "Sucesso ao desconectar de leitor USB");
            else
                LogManager.Add(Enumeration.ModuloTipo.ColetorBiometria, Utility.Util.GetIPMachine(), Enumeration.LogTipo.Error, "Erro ao desconectar de leitor USB: " + iRet.ToString());
        }

        /// <summary>
        /// Handles messages from native code. Any exception is caught and logged, so none leaves
        /// the callback.
        /// </summary>
        private void FpMessageCallback(FPMsg.FP_MSG_TYPE_T enMsgType, IntPtr pMsgData)
        {
            try
            {
                switch (enMsgType)
                {
                    case FPMsg.FP_MSG_TYPE_T.FP_MSG_RISE_FINGER:
                        _ultimaMensagemColeta = "Retire o dedo do leitor";
                        GlobalVariables.MainWindow?.novoDispositivo?.CarregarMsgTela(false, _ultimaMensagemColeta, false, true);
                        break;
                    case FPMsg.FP_MSG_TYPE_T.FP_MSG_PRESS_FINGER:
                        // Shows the pass number last stored by an enroll-time message or by the
                        // reset in ColetarDigital.
                        _ultimaMensagemColeta = $"Posicione o dedo no leitor ({_num_passagem} de {_qtd_passagem})";
                        GlobalVariables.MainWindow?.novoDispositivo?.CarregarMsgTela(false, _ultimaMensagemColeta, false, true);
                        break;
                    case FPMsg.FP_MSG_TYPE_T.FP_MSG_ENROLL_TIME:
                        // Reads a single int from the message data as the current pass number.
                        int[] runtime = new int[1];
                        Marshal.Copy(pMsgData, runtime, 0, 1);
                        index = runtime[0];
                        _num_passagem = index;
                        break;
                    case FPMsg.FP_MSG_TYPE_T.FP_MSG_CAPTURED_IMAGE:
                        // Copies width times height pixels into the shared buffer and wraps them
                        // as BMP. Then exactly header plus pixel bytes are copied out, e.g.
                        // 256x360 gives 92160 plus FP_BMP_HEADER. The bitmap therefore no longer
                        // depends on the reused buffers.
                        FPutils.FP_IMAGE_DATA ImageData = (FPutils.FP_IMAGE_DATA)Marshal.PtrToStructure(pMsgData, typeof(FPutils.FP_IMAGE_DATA));
                        int len = ImageData.dwWidth * ImageData.dwHeight;
                        Marshal.Copy(ImageData.pbyImage, image, 0, len);
                        FPutils.ImgBufferToBmpBuffer(image, ImageData.dwWidth, ImageData.dwHeight, bmp);
                        int bmpLength = FPutils.FP_BMP_HEADER + len;
                        byte[] bmpClone = new byte[bmpLength];
                        Buffer.BlockCopy(bmp, 0, bmpClone, 0, bmpLength);
                        // Converter para BitmapImage no callback
                        var bitmapImage = BmpBytesToBitmapImage(bmpClone);
                        // Chamar o delegate, se existir
                        _ultimaMensagemColeta = $"Imagem capturada ({ImageData.dwWidth}x{ImageData.dwHeight})";
                        // Sends the pass number along so the receiver can tell which pass the
                        // image belongs to.
                        _onImagemCapturada?.Invoke(bitmapImage, _num_passagem);
                        break;
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(Enumeration.ModuloTipo.ColetorBiometria, Utility.Util.GetIPMachine(), Enumeration.LogTipo.Erro, "Erro no callback da coleta digital: " + ex.Message);
            }
        }

        /// <summary>
        /// These overrides only call the object versions, so equality stays reference equality.
        /// </summary>
        public override string ToString()
        {
            return base.ToString();
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

    }
}
