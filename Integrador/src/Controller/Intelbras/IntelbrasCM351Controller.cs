/*
 * Drives a fingerprint reader through the zkfp wrapper. Conecta initializes the library, opens the
 * first device and sizes the image buffer from the reported dimensions. DoCapture then polls the
 * device until a stop flag is set, and once InicializaCaptura arms enrollment, Captura collects
 * matching samples, raises BiometriaCapturada with a bitmap of each, and merges them into one
 * template exposed as Base64 in fingerBase64. Desconecta starts a background task that sets the
 * flag and closes the device, and the next Conecta waits for that task first.
 */
using MiveMex.Support;
using libzkfpcsharp;
using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Integrador.Controller.Intelbras
{
    public class IntelbrasCM351Controller
    {
        zkfp fpInstance = new zkfp();
        IntPtr FormHandle = IntPtr.Zero;
        /// <summary>
        /// bIsTimeToDie ends the DoCapture loop, IsRegister selects the enrollment branch in
        /// Captura, and bIdentify picks Identify over Match outside enrollment.
        /// </summary>
        bool bIsTimeToDie = false, IsRegister = false, bIdentify = true;
        byte[] FPBuffer;
        const int REGISTER_FINGER_COUNT = 3;
        /// <summary>
        /// One template per enrollment sample; the inner arrays are only allocated in Conecta, so
        /// Captura needs a successful Conecta first.
        /// </summary>
        byte[][] RegTmps = new byte[REGISTER_FINGER_COUNT][];
        byte[] RegTmp = new byte[2048]; byte[] CapTmp = new byte[2048];
        /// <summary>
        /// In-out length for AcquireFingerprint, reset to 2048 before each call because the call
        /// overwrites it with the real template size, which Captura uses as its copy length.
        /// </summary>
        int cbCapTmp = 2048;
        int iFid = 1, RegisterCount = 0, regTempLen = 0;
        const int MESSAGE_CAPTURED_OK = 1030;
        int mfpWidth = 0;
        int mfpHeight = 0;
        /// <summary>
        /// Set by Desconecta and awaited by Conecta so a reconnect cannot overlap the close and
        /// finalize sequence.
        /// </summary>
        Task disconnectTask;

        Image _picture;
        Image _picture2;

        public event BiometriaCapturada BiometriaCapturada;
        public string fingerBase64 { get; set; }
        public bool Conecta()
        {
            if (disconnectTask != null)
                disconnectTask.Wait();
            int ret = zkfp.ZKFP_ERR_OK;
            // An already-initialized library counts as success, so a second Conecta still
            // proceeds.
            if ((ret = fpInstance.Initialize()) == zkfp.ZKFP_ERR_OK || ret == zkfp.ZKFP_ERR_ALREADY_INIT)
            {
                if (fpInstance.GetDeviceCount() == 0)
                {
                    // Each failure after Initialize calls Finalize before returning false.
                    fpInstance.Finalize();
                    return false;
                }

                int opened = fpInstance.OpenDevice(0);
                if (zkfp.ZKFP_ERR_OK != opened)
                {
                    LogManager.Add(null, MiveMex.Enumeration.LogTipo.Erro, string.Format("Uable to connect with the device! (Return Code: {0}", opened));
                    fpInstance.Finalize();
                    return false;
                }

                // A new connection starts with empty samples and the template id back at 1.
                RegisterCount = 0;
                regTempLen = 0;
                iFid = 1;
                for (int i = 0; i < REGISTER_FINGER_COUNT; i++)
                {
                    RegTmps[i] = new byte[2048];
                }

                byte[] paramValue = new byte[4];
                int size = 4;
                fpInstance.GetParameters(1, paramValue, ref size);
                zkfp2.ByteArray2Int(paramValue, ref mfpWidth);

                size = 4;
                fpInstance.GetParameters(2, paramValue, ref size);
                zkfp2.ByteArray2Int(paramValue, ref mfpHeight);

                // One byte per pixel, e.g. a 300x400 sensor gives a 120000-byte buffer.
                FPBuffer = new byte[mfpWidth * mfpHeight];
                // Clears the stop flag left by a previous disconnect so DoCapture can loop again.
                bIsTimeToDie = false;
                string devSn = fpInstance.devSn;
                return true;
            }
            else
            {
                LogManager.Add(null, MiveMex.Enumeration.LogTipo.Erro, "Unable to initailize the device. " + ret.ToString() + " !! ");
                return false;
            }
        }
        [HandleProcessCorruptedStateExceptions]
        public void Desconecta()
        {
            try
            {
                // Returns at once; the catch only sees errors from starting the task, not from can
                // itself.
                disconnectTask = Task.Factory.StartNew(can);
            }
            catch (Exception ex)
            {
                LogManager.Add(null, MiveMex.Enumeration.LogTipo.Erro, "Erro ao desconectar leitor: " + ex.Message + "------" + ex.StackTrace);
            }
        }
        public int GetDevices()
        {
            return fpInstance.GetDeviceCount();
        }

        public void InicializaCaptura()
        {
            IsRegister = true;
            RegisterCount = 0;
            regTempLen = 0;
        }
        /// <summary>
        /// Blocks the calling thread until can sets bIsTimeToDie; each pass sleeps 100 ms whether
        /// or not a finger was read.
        /// </summary>
        public void DoCapture()
        {
            try
            {
                while (!bIsTimeToDie)
                {
                    cbCapTmp = 2048;
                    int ret = fpInstance.AcquireFingerprint(FPBuffer, CapTmp, ref cbCapTmp);
                    if (ret == zkfp.ZKFP_ERR_OK)
                    {
                        Captura();
                    }
                    Thread.Sleep(100);
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(null, MiveMex.Enumeration.LogTipo.Erro, "Erro ao capturar digitais: " + ex.Message + "------" + ex.StackTrace);
            }
        }

        private void Captura()
        {
            if (IsRegister)
            {
                #region Registrando
                int ret = zkfp.ZKFP_ERR_OK;
                //verificar se a digital ja nao esta no sensor
                int fid = 0, score = 0;
                // A sample that identifies as a template already in device memory causes that
                // template to be deleted; if deletion fails the sample is dropped.
                ret = fpInstance.Identify(CapTmp, ref fid, ref score);
                if (zkfp.ZKFP_ERR_OK == ret)
                {
                    if (fpInstance.DelRegTemplate(fid) != zkfp.ZKFP_ERR_OK)
                    {
                        return;
                    }
                }

                // Every sample after the first must score above zero against the previous one,
                // otherwise it is ignored and the finger must be presented again.
                if ((RegisterCount > 0) && (fpInstance.Match(CapTmp, RegTmps[RegisterCount - 1]) <= 0))
                {
                    return;
                }
                System.Array.Copy(CapTmp, RegTmps[RegisterCount], cbCapTmp);
                RegisterCount++;
                DisplayFingerPrintImage(RegisterCount);
                // The second accepted capture is also copied into the third slot, so the count
                // goes 1, 2, then 3 and enrollment finishes after two captures.
                if (RegisterCount == 2)
                {
                    /*cm351**/
                    System.Array.Copy(CapTmp, RegTmps[2], cbCapTmp);
                    RegisterCount = RegisterCount + 1;
                }

                // The counter resets and enrollment ends whatever the outcome; fingerBase64
                // changes only when both generating and storing the template succeed.
                if (RegisterCount >= REGISTER_FINGER_COUNT)
                {
                    RegisterCount = 0;
                    ret = GenerateRegisteredFingerPrint();
                    if (zkfp.ZKFP_ERR_OK == ret)
                    {
                        ret = AddTemplateToMemory();
                        if (zkfp.ZKFP_ERR_OK == ret)
                        {
                            string pbBuffer = string.Empty;
                            zkfp.Blob2Base64String(RegTmp, regTempLen, ref pbBuffer);
                            fingerBase64 = pbBuffer;
                        }
                    }
                    IsRegister = false;
                    return;
                }//registering

                #endregion
            }
            else
            {
                //VERIFY OR IDENTIFY
                if (regTempLen <= 0)
                {
                    return;
                }
                // regTempLen stays 0 until a template is generated, so these calls only run after
                // an enrollment in this connection.
                if (bIdentify)
                {
                    int ret1 = zkfp.ZKFP_ERR_OK;
                    int fid = 0, score = 0;
                    ret1 = fpInstance.Identify(CapTmp, ref fid, ref score);
                    return;
                }
                int ret2 = fpInstance.Match(CapTmp, RegTmp);
                return;
            }
        }
        private void DisplayFingerPrintImage(int nImage)
        {
            MemoryStream ms = new MemoryStream();
            // Builds a bitmap from the raw pixels of the last capture; handlers receive it with
            // sample number 1 or 2.
            BitmapFormat.GetBitmap(FPBuffer, mfpWidth, mfpHeight, ref ms);
            System.Drawing.Bitmap BMP = new System.Drawing.Bitmap(ms);
            BiometriaCapturada?.Invoke(BMP, nImage);
        }

        int GenerateRegisteredFingerPrint()
        {
            // Merges the three samples into RegTmp and writes its length to regTempLen, which
            // Blob2Base64String then uses.
            return fpInstance.GenerateRegTemplate(RegTmps[0], RegTmps[1], RegTmps[2], RegTmp, ref regTempLen);
        }

        int AddTemplateToMemory()
        {
            // Stores the merged template under iFid, which is set to 1 by Conecta and changed
            // nowhere else here.
            return fpInstance.AddRegTemplate(iFid, RegTmp);
        }

        /// <summary>
        /// Sets the stop flag, then waits one second so DoCapture can leave its loop before the
        /// device closes; Finalize runs only if closing succeeded, otherwise the return code is
        /// logged.
        /// </summary>
        void can()
        {
            bIsTimeToDie = true;
            RegisterCount = 0;
            Thread.Sleep(1000);
            var ret = fpInstance.CloseDevice();
            if (ret == zkfp.ZKFP_ERR_OK)
            {
                Thread.Sleep(1000);
                ret = fpInstance.Finalize();
                LogManager.Add(null, MiveMex.Enumeration.LogTipo.Info, "Leitor desconectado");
                return;
            }
            LogManager.Add(null, MiveMex.Enumeration.LogTipo.Info, "Falha ao desconectar leitor: " + ret.ToString());

        }
    }
}
