/*
 * Drives a fingerprint reader through the zkfp library. Conecta opens the first device and sizes
 * the image buffer, DoCapture polls the device on a worker thread, and Desconecta closes it in the
 * background. After InicializaCaptura, accepted presses fill RegTmps and appear in two picture
 * boxes. They are then merged into one template, which is stored in the reader's memory and
 * exposed as Base64 in fingerBase64.
 */
using MiveMex.Support;
using libzkfpcsharp;
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace MiveMex.Controller.Intelbras
{
    public class IntelbrasCM351Controller
    {
        #region Variaveis
        #region Genericos

        IntPtr FormHandle = IntPtr.Zero;
        #endregion

        #region Comunes

        zkfp fpInstance = new zkfp();
        /// <summary>
        /// Stop flag read by the DoCapture loop; the disconnect task sets it and Conecta clears it.
        /// </summary>
        private bool bIsTimeToDie = false;
        /// <summary>
        /// Pending close from Desconecta; Conecta waits on it so a new open cannot overlap a close
        /// still in progress.
        /// </summary>
        private Task disconnectTask;

        #region identificar digital
        bool bIdentify = true;
        #endregion

        #region Registro de digital
        private const int REGISTER_FINGER_COUNT = 3;
        private bool IsRegister = false;
        /// <summary>
        /// Per-press templates fed to GenerateRegTemplate; Conecta allocates each slot at 2048
        /// bytes, so they are null until a device first opens.
        /// </summary>
        private byte[][] RegTmps = new byte[REGISTER_FINGER_COUNT][];
        private byte[] RegTmp = new byte[2048];
        private byte[] CapTmp = new byte[2048];
        /// <summary>
        /// In/out length for AcquireFingerprint: it is reset to the buffer size before each call
        /// and then holds the captured template's length, which is the byte count copied into
        /// RegTmps.
        /// </summary>
        private int cbCapTmp = 2048;
        private int iFid = 1;
        /// <summary>
        /// Raw image of the last capture, width times height bytes as read in Conecta; for example,
        /// 300 by 400 gives 120000 bytes.
        /// </summary>
        private byte[] FPBuffer;
        private int RegisterCount = 0;
        /// <summary>
        /// Length of the merged template in RegTmp; while it is zero, captures outside registration
        /// return early.
        /// </summary>
        private int regTempLen = 0;
        #endregion

        #endregion

        #endregion

        const int MESSAGE_CAPTURED_OK = 0x0406;

        int mfpWidth = 0;
        int mfpHeight = 0;

        public string fingerBase64 { get; set; }

        private PictureBox _picture;
        private PictureBox _picture2;

        /// <summary>
        /// Returns false if initialisation fails (already initialised counts as success), no reader
        /// is found, or device 0 will not open; the library is finalised in the last two cases.
        /// </summary>
        public bool Conecta(PictureBox picture, PictureBox picture2)
        {
            this._picture = picture;
            this._picture2 = picture2;
            disconnectTask?.Wait();
            int ret = zkfp.ZKFP_ERR_OK;


            if ((ret = fpInstance.Initialize()) != zkfp.ZKFP_ERR_OK && ret != zkfp.ZKFP_ERR_ALREADY_INIT)
            {
                MessageBox.Show("Unable to initailize the device. " + ret.ToString() + " !! ");
                return false;
            }

            if (fpInstance.GetDeviceCount() == 0)
            {
                fpInstance.Finalize();

                return false;
            }

            ret = fpInstance.OpenDevice(0);

            if (ret != zkfp.ZKFP_ERR_OK)
            {
                MessageBox.Show(string.Format("Uable to connect with the device! (Return Code: {0} )", ret));
                fpInstance.Finalize();

                return false;
            }
            else
            {
                RegisterCount = 0;
                regTempLen = 0;
                iFid = 1;

                for (int i = 0; i < REGISTER_FINGER_COUNT; i++)
                {
                    RegTmps[i] = new byte[2048];
                }

                byte[] paramValue = new byte[4];

                int size = 4;

                // Parameters 1 and 2 are read as the image width and height; size is set back to 4
                // before each call because the call takes it by reference.
                fpInstance.GetParameters(1, paramValue, ref size);

                zkfp2.ByteArray2Int(paramValue, ref mfpWidth);

                size = 4;

                fpInstance.GetParameters(2, paramValue, ref size);

                zkfp2.ByteArray2Int(paramValue, ref mfpHeight);

                FPBuffer = new byte[mfpWidth * mfpHeight];

                bIsTimeToDie = false;

                return true;
            }
        }


        /// <summary>
        /// Returns at once; the pool task raises the stop flag, then waits a second so the 100 ms
        /// polling loop can leave before the device closes. Finalize runs only if CloseDevice
        /// succeeds.
        /// </summary>
        public void Desconecta()
            {
                disconnectTask = Task.Factory.StartNew(() =>
            {
                bIsTimeToDie = true;

                RegisterCount = 0;

                Thread.Sleep(1000);

                int ret = fpInstance.CloseDevice();

                if (ret == zkfp.ZKFP_ERR_OK)
                {
                    Thread.Sleep(1000);

                    ret = fpInstance.Finalize();

                    LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Leitor desconectado");
                }
                else
                {
                    LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Falha ao desconectar leitor: " + ret.ToString());
                }
            });
            

        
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
        /// Blocking loop meant for a worker thread that polls about every 100 ms until the stop
        /// flag is set; any exception is logged and ends the loop.
        /// </summary>
        public void DoCapture()
        {
            try
            {
                while (!bIsTimeToDie)
                {
                    cbCapTmp = 2048;

                    if (fpInstance.AcquireFingerprint(FPBuffer, CapTmp, ref cbCapTmp) == zkfp.ZKFP_ERR_OK)
                    {
                        Captura();
                    }

                    Thread.Sleep(100);
                }
            }
            catch (Exception exc)
            {
                LogManager.Add(null, Enumeration.LogTipo.EXCECAO, "Erro ao capturar digitais: " + exc.Message + "------" + exc.StackTrace);
            }
        }

        private void Captura()
        {
            if (IsRegister)
            {
                int ret = zkfp.ZKFP_ERR_OK;
                int fid = 0, score = 0;

                ret = fpInstance.Identify(CapTmp, ref fid, ref score);

                // If the finger is already in the reader's memory, its old template is deleted
                // first; if that delete fails, the capture is dropped.
                if (zkfp.ZKFP_ERR_OK == ret && (fpInstance.DelRegTemplate(fid) != zkfp.ZKFP_ERR_OK))
                {
                    return;
                }

                // A later press must match the previous one with a score above zero; otherwise it
                // is ignored and the user presses again.
                if (RegisterCount > 0 && fpInstance.Match(CapTmp, RegTmps[RegisterCount - 1]) <= 0)
                {
                    return;
                }
                Array.Copy(CapTmp, RegTmps[RegisterCount], cbCapTmp);

                RegisterCount++;

                DisplayFingerPrintImage(RegisterCount);

                // Once two presses are accepted, the second template is copied into slot 2 too, so
                // two presses fill all three slots: the count goes 1, 2, then jumps to 3.
                if (RegisterCount == 2)
                {

                    Array.Copy(CapTmp, RegTmps[2], cbCapTmp);

                    RegisterCount++;
                }

                // Registration ends here whether or not merging and storing succeed; fingerBase64
                // is replaced only on success, so a failure keeps any earlier value.
                if (RegisterCount >= REGISTER_FINGER_COUNT)
                {
                    RegisterCount = 0;

                    if (zkfp.ZKFP_ERR_OK == (ret = GenerateRegisteredFingerPrint()))
                    {
                        if (zkfp.ZKFP_ERR_OK == (ret = AddTemplateToMemory()))
                        {
                            string base64 = string.Empty;
                            zkfp.Blob2Base64String(RegTmp, regTempLen, ref base64);
                            fingerBase64 = base64;
                        }
                    }

                    IsRegister = false;
                }
            }
            else
            {
                if (regTempLen <= 0)
                {
                    return;
                }
                int ret = zkfp.ZKFP_ERR_OK;
                if (bIdentify)
                {
                    int fid = 0, score = 0;
                    ret = fpInstance.Identify(CapTmp, ref fid, ref score);
                    return;
                }

                fpInstance.Match(CapTmp, RegTmp);
                return;
            }
        }



        /// <summary>
        /// The first accepted press goes to _picture and every later one to _picture2.
        /// </summary>
        private void DisplayFingerPrintImage(int nImage)
        {
            MemoryStream stream = new MemoryStream();

            BitmapFormat.GetBitmap(FPBuffer, mfpWidth, mfpHeight, ref stream);

            Bitmap bmp = new Bitmap(stream);

            if (nImage == 1)
            {
                SetImage(_picture, bmp);
            }
            else
            {
                SetImage(_picture2, bmp);
            }
        }

        /// <summary>
        /// DoCapture runs off the UI thread, so the box is set through its own thread; the image it
        /// replaces is disposed.
        /// </summary>
        private static void SetImage(PictureBox box, Image img)
        {
            if (box.InvokeRequired)
            {
                box.BeginInvoke((Action)(() => SetImage(box, img)));
                return;
            }

            Image old = box.Image;
            box.Image = img;
            if (old != null)
            {
                old.Dispose();
            }
        }

        private int GenerateRegisteredFingerPrint()
        {
            return fpInstance.GenerateRegTemplate(RegTmps[0], RegTmps[1], RegTmps[2], RegTmp, ref regTempLen);
        }


        /// <summary>
        /// Stores the merged template in the reader's memory under iFid, which Conecta sets to 1,
        /// so Identify calls in Captura can find it later.
        /// </summary>
        private int AddTemplateToMemory()
        {
            return fpInstance.AddRegTemplate(iFid, RegTmp);
        }
    }
}
