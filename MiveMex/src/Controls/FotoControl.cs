/*
 * A WinForms user control that lets the user pick a camera, show its live picture and save one
 * frame as a JPEG photo. Cameras come from three sources, listed after a placeholder entry: local
 * DirectShow video inputs found through AForge, active IP cameras from the database, and active
 * Hikvision facial modules from the database. btCapturaFoto is a two-step toggle: the first click
 * starts the selected stream, the next saves a frame under GlobalVariables.FOTO_PATH, and
 * salvarImagem records which step comes next. USB frames arrive through AForge's NewFrame event
 * and are drawn into pbFoto, IP and module streams play in spcFoto, and module photos are
 * requested from the matching facial terminal controller on a worker task. Each successful capture
 * sets CaminhoNovaFoto, raises FotoCapturada and sets NovaFoto, and CancelarFotoAsync then stops
 * the stream without discarding the new photo.
 */
using AForge.Video;
using AForge.Video.DirectShow;
using MiveMex.Controller.Hikvision;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Model.Modulo;
using MiveMex.Support;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using MiveMex.Enumeration;
using HikvisionFacialController = Integrador.Controller.Hikvision.HikvisionFacialController;

namespace MiveMex.Controls
{
    /// <summary>
    /// Receives the full path of the JPEG file that was just written.
    /// </summary>
    public delegate void FotoCapturada(string caminhoFoto);

    public class FotoControl : UserControl
    {

        private Form _owner;
        /// <summary>
        /// Image location that pbFoto shows whenever there is no current photo, both from the
        /// CaminhoFotoAtual setter and after a discard in CancelarFotoAsync.
        /// </summary>
        public string CAMINHO_FOTO_PADRAO { get; set; } = "https://app.example/app/images/icone/153/cinza/MORADOR.png";

        /// <summary>
        /// True while a stream is running and the next click on btCapturaFoto saves a frame. False
        /// when the next click starts the camera. Only atualizarBotaoCaptura changes it, and
        /// cbCameras_SelectedIndexChanged polls it to know when a stop has completed.
        /// </summary>
        private bool salvarImagem = false;

        /// <summary>
        /// Last USB frame put into pbFoto by FinalFrame_NewFrame. It is disposed when the next
        /// frame replaces it.
        /// </summary>
        private Bitmap image;
        private Thread camera;
        private int cameraId;
        private List<CameraItem> listaCameras;
        /// <summary>
        /// Camera whose stream was last started. IniciarCamera sets it from the combo box, and
        /// CapturarImagem and CancelarFotoAsync branch on its tipo. It stays null until the first
        /// start, and CancelarFotoAsync then skips stopping.
        /// </summary>
        private CameraItem cameraSelecionada;
        /// <summary>
        /// AForge device for the current USB camera. CarregarCamerasUsb sets a device with no
        /// source, and each USB start in IniciarCamera replaces it with one bound to the chosen
        /// moniker.
        /// </summary>
        private VideoCaptureDevice videoCaptureDevice;
        public string caminhoFotoAtual;

        private System.ComponentModel.IContainer components = null;
        private Button btCancelarFoto;
        private ComboBox cbCameras;
        private PictureBox pbFoto;
        private Button btCapturaFoto;
        private WebEye.Controls.WinForms.StreamPlayerControl.StreamPlayerControl spcFoto;
        private PictureBox pbAguarde;

        public FotoControl()
        {
            InitializeComponent();
        }

        public string CaminhoFotoAtual
        {
            get
            {
                return caminhoFotoAtual;
            }
            // Every "p-" in the stored path is replaced by "g-" for display only; for example
            // ".../p-12.jpeg" loads ".../g-12.jpeg". CancelarFotoAsync later loads the stored
            // value unchanged.
            set
            {
                caminhoFotoAtual = value;
                if(CaminhoFotoAtual != null)
                {
                    pbFoto.ImageLocation = CaminhoFotoAtual.Replace("p-", "g-");
                }else
                {
                    pbFoto.ImageLocation = CAMINHO_FOTO_PADRAO;
                }
            }
        }
        /// <summary>
        /// Path of the last captured JPEG. A discard in CancelarFotoAsync sets it back to null.
        /// </summary>
        public string CaminhoNovaFoto { get; set; }
        /// <summary>
        /// Set to true after each capture. Nothing in this control sets it back to false.
        /// </summary>
        public bool NovaFoto { get; set; }

        private void FotoControl_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// True until the first non-placeholder selection in cbCameras_SelectedIndexChanged.
        /// </summary>
        private bool inicializacao = true;

        /// <summary>
        /// Has to be called by the host to fill the combo box. Index 0 is an empty CameraItem
        /// placeholder, so combo indices and listaCameras indices match, and IniciarCamera relies
        /// on that through ElementAt.
        /// </summary>
        public void CarregarCameras()
        {
            if (!this.DesignMode)//Permiter o carregamento do formulário no designer do C#, mas ocultar a câmera
            {
                cbCameras.Items.Clear();

                listaCameras = new List<CameraItem>();
                listaCameras.Add(new CameraItem());
                listaCameras.AddRange(CarregarCamerasUsb());
                listaCameras.AddRange(CarregarCamerasIp());
                listaCameras.AddRange(CarregarCamerasModulo());

                cbCameras.DisplayMember = nameof(CameraItem.nome);
                // The handler ignores index 0, so binding the list and landing on the placeholder
                // starts nothing.
                cbCameras.DataSource = listaCameras;


                // Two items means the placeholder plus exactly one real camera, which is then
                // selected automatically. The selection handler sees this as its first real
                // selection, so it only clears inicializacao.
                if (cbCameras.Items.Count == 2)
                {
                    cbCameras.SelectedIndex = 1;
                    cameraId = cbCameras.SelectedIndex;
                }
            }
        }

        /// <summary>
        /// One entry in the camera list. Only the member matching tipo is filled: MonikerString for
        /// USB, cameraIp for IP and modulo for MODULO. All of them are null in the placeholder.
        /// </summary>
        private class CameraItem
        {
            public string nome { get; set; }
            public CameraTipo tipo { get; set; }
            public string MonikerString { get; set; }
            public Camera cameraIp { get; set; }
            public Modulo modulo { get; set; }

            public enum CameraTipo
            {
                USB,
                IP,
                MODULO
            }
        }

        /// <summary>
        /// Enumerates the DirectShow video input devices in the order the system reports them, and
        /// keeps the moniker string that is later used to open each one.
        /// </summary>
        private List<CameraItem> CarregarCamerasUsb()
        {
            List<CameraItem> lista = new List<CameraItem>();
            videoCaptureDevice = new VideoCaptureDevice();
            int i = 0;
            foreach (FilterInfo item in new FilterInfoCollection(FilterCategory.VideoInputDevice))
            {
                lista.Add(new CameraItem()
                {
                    nome = item.Name,
                    tipo = CameraItem.CameraTipo.USB,
                    MonikerString = item.MonikerString
                });
                i++;
            };
            return lista;
        }

        /// <summary>
        /// Each loader opens its own short-lived context and lists active rows sorted by name.
        /// </summary>
        private List<CameraItem> CarregarCamerasIp()
        {
            using (IntegradorDbContext db = new IntegradorDbContext())
            {
                return db.Camera.Where(x => x.ativo).Select(x => new CameraItem() { nome = x.nome, tipo = CameraItem.CameraTipo.IP, cameraIp = x }).OrderBy(x => x.nome).ToList();
            }
        }
        private List<CameraItem> CarregarCamerasModulo()
        {
            using (IntegradorDbContext db = new IntegradorDbContext())
            {
                // Only active modules whose type is HIKVISION_FACIAL are offered as cameras.
                return db.Modulo.Where(x => x.ativo && x.modulo_tipo_id == (int)Enumeration.ModuloTipo.HIKVISION_FACIAL).Select(x => new CameraItem() { nome = x.nome, tipo = CameraItem.CameraTipo.MODULO, modulo = x }).OrderBy(x => x.nome).ToList();
            }
        }

        /// <summary>
        /// Runs on AForge's capture thread. The frame is cloned because it belongs to the video
        /// source once the handler returns, then the clone is handed to pbFoto on the UI thread.
        /// Errors are logged so they do not propagate into the capture loop.
        /// </summary>
        private void FinalFrame_NewFrame(object sender, NewFrameEventArgs eventArgs)
        {
            try
            {
                ///A imagem é exibida na PictureBox através do evento NewFrame que faz a transferência rapida..
                Bitmap quadro = (Bitmap)eventArgs.Frame.Clone();
                Util.InvokeIfRequired(pbFoto, () =>
                {
                    // Only the previous frame is released: pbFoto may also hold a loaded photo or
                    // its shared loading and error images.
                    Bitmap anterior = image;
                    pbFoto.Image = image = quadro;
                    anterior?.Dispose();
                    AjustarImagem();
                });
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.EXCECAO, "Erro ao exibir imagem: " + ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Records the new photo path and loads that file into pbFoto from any thread.
        /// </summary>
        public void setFoto(string caminhoFoto)
        {
            CaminhoNovaFoto = caminhoFoto;
            Util.InvokeIfRequired(pbFoto, () => pbFoto.ImageLocation = caminhoFoto);
        }

        /// <summary>
        /// Acts only while spcFoto is shown instead of pbFoto. It keeps spcFoto's width and sets
        /// its height to the frame's aspect ratio. Example: a width of 250 and a 1280x720 frame
        /// give 250 * 720 / 1280 = 140.625, truncated to 140. The decimal cast keeps 720/1280 from
        /// becoming integer 0.
        /// </summary>
        public void AjustarImagem()
        {
            if (!pbFoto.Visible && spcFoto.Visible)
            {
                Bitmap novaImagem = spcFoto.GetCurrentFrame();
                spcFoto.Height = (int)(spcFoto.Width * (novaImagem.Size.Height / (decimal)novaImagem.Size.Width));
            }
        }

        public event FotoCapturada FotoCapturada;

        /// <summary>
        /// salvarImagem decides between the two steps of the toggle. Failures of either step are
        /// logged and the button state is left as it was.
        /// </summary>
        private void btCapturaFoto_Click(object sender, EventArgs e)
        {
            try
            {
                if (salvarImagem)
                {
                    CapturarImagem();
                }
                else
                {
                    IniciarCamera();
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.EXCECAO, "Erro ao iniciar câmera ou capturar imagem: " + ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Starts the stream of the selected camera, picks which surface shows it, and switches the
        /// button to capture mode.
        /// </summary>
        private void IniciarCamera()
        {
            if (cbCameras.SelectedIndex < 0)
                return;

            if(cameraSelecionada != null)//Antes de mudar a camera para outra, caso ela fosse IP
            {
                // spcFoto is stopped asynchronously by CancelarFotoAsync. This blocks the calling
                // thread for up to 10 s (100 polls of 100 ms) until the old stream has stopped
                // before a new one is started.
                if (cameraSelecionada.tipo == CameraItem.CameraTipo.IP || cameraSelecionada.tipo == CameraItem.CameraTipo.MODULO)
                {
                    for (int i = 0; spcFoto.IsPlaying && i < 10000; i += 100)
                        System.Threading.Thread.Sleep(100);
                }
            }

            Util.InvokeIfRequired(cbCameras, () =>
            {
                // Read on the combo box's thread. The index maps straight into listaCameras
                // because both lists start with the placeholder.
                cameraSelecionada = listaCameras.ElementAt(cbCameras.SelectedIndex);
            });

            if (cameraSelecionada.tipo == CameraItem.CameraTipo.IP)
            {
                Uri myUri = null;

                // Only condominium 480 uses the templated query-string URL. Everywhere else the
                // user name and password go URL-encoded in the userinfo part, and sufixo follows
                // the IP directly.
                if (GlobalVariables.ID_CONDOMINIO == 480){
                    myUri = new Uri("rtsp://#IP:#PORTA/user=#USUARIO&password=#SENHA&channel=1&stream=0.sdp?"
                    .Replace("#IP", cameraSelecionada.cameraIp.ip)
                    .Replace("#PORTA", cameraSelecionada.cameraIp.porta.ToString())
                    .Replace("#USUARIO", WebUtility.UrlEncode(cameraSelecionada.cameraIp.usuario))
                    .Replace("#SENHA", WebUtility.UrlEncode(cameraSelecionada.cameraIp.senha)));
                }else{
                    myUri = new Uri("rtsp://" + WebUtility.UrlEncode(cameraSelecionada.cameraIp.usuario) + ":" + WebUtility.UrlEncode(cameraSelecionada.cameraIp.senha) + "@" + cameraSelecionada.cameraIp.ip + cameraSelecionada.cameraIp.sufixo);
                }
                
                spcFoto.StartPlay(myUri);

                // Polls in the background for up to 10 s until the player reports playing and has
                // a frame. The continuation then swaps the surfaces on the synchronization context
                // of the caller, which is the UI thread when the start came from a click. It swaps
                // them even if the wait timed out.
                Task.Factory.StartNew(() =>
                {
                    for (int i = 0; (!spcFoto.IsPlaying || spcFoto.GetCurrentFrame() == null) && i < 10000; i += 100)
                        System.Threading.Thread.Sleep(100);
                }).ContinueWith(x =>
                {
                    spcFoto.Visible = true;
                    pbFoto.Visible = false;
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            else if (cameraSelecionada.tipo == CameraItem.CameraTipo.USB)
            {
                videoCaptureDevice = new VideoCaptureDevice(cameraSelecionada.MonikerString); //Inicializar dispositivo de vídeo para a câmera selecionada

                // The frame handler is attached before Start so the first frame is not missed.
                videoCaptureDevice.NewFrame += new NewFrameEventHandler(FinalFrame_NewFrame); //Adicionar evento de NewFrame para atualizar a imagem na picturebox

                videoCaptureDevice.Start(); //E aqui nós começamos nossa fonte de vídeo .Start ()

                videoCaptureDevice.VideoSourceError += VideoCaptureDevice_VideoSourceError;

                spcFoto.Visible = false;
                pbFoto.Visible = true;
            }
            else if(cameraSelecionada.tipo == CameraItem.CameraTipo.MODULO)
            {
                // Returns before atualizarBotaoCaptura, so the button stays in "Nova foto" mode.
                if(cameraSelecionada.modulo.url_rtsp == null)
                {
                    LogManager.Add(null, LogTipo.ERRO, "RTSP não configurado");
                    return;
                }
                // The stored URL template has #IP, #PORTA, #USUARIO and #SENHA placeholders.
                // Credentials are URL-encoded the same way as for IP cameras.
                Uri myUri = new Uri(cameraSelecionada.modulo.url_rtsp
                    .Replace("#IP", cameraSelecionada.modulo.ip)
                    .Replace("#PORTA", cameraSelecionada.modulo.porta.ToString())
                    .Replace("#USUARIO", WebUtility.UrlEncode(cameraSelecionada.modulo.login))
                    .Replace("#SENHA", WebUtility.UrlEncode(cameraSelecionada.modulo.senha)));

                // Unlike the IP branch, the poll starts before StartPlay, and AjustarImagem runs
                // once spcFoto is visible so its height fits the stream.
                Task.Factory.StartNew(() =>
                {
                    for (int i = 0; (!spcFoto.IsPlaying || spcFoto.GetCurrentFrame() == null) && i < 10000; i += 100)
                        System.Threading.Thread.Sleep(100);
                }).ContinueWith(x =>
                {
                    spcFoto.Visible = true;
                    pbFoto.Visible = false;
                    AjustarImagem();
                }, TaskScheduler.FromCurrentSynchronizationContext());

                spcFoto.StartPlay(myUri);
            }

            // Reached for every type except a module without a URL.
            atualizarBotaoCaptura(true);
        }

        /// <summary>
        /// Only logs the device's error text. The stream and the buttons are left as they are.
        /// </summary>
        private void VideoCaptureDevice_VideoSourceError(object sender, VideoSourceErrorEventArgs eventArgs)
        {
            try
            {
                LogManager.Add(null, LogTipo.ERRO, eventArgs.Description);
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
            }
        }

        private void CapturarImagem()
        {
            // Each capture gets a new GUID file name, so earlier photos are never overwritten.
            string caminhoImagem = GlobalVariables.FOTO_PATH + @"\" + Guid.NewGuid().ToString() + ".jpeg";

            if (cameraSelecionada.tipo == CameraItem.CameraTipo.IP)
            {
                Bitmap novaImagem = spcFoto.GetCurrentFrame();

                // A null frame saves nothing, but the stream is still stopped at the end of the
                // method.
                if (novaImagem != null)
                {
                    System.IO.Directory.CreateDirectory(GlobalVariables.FOTO_PATH);
                    novaImagem.Save(caminhoImagem, ImageFormat.Jpeg);
                    setFoto(caminhoImagem);
                    FotoCapturada?.Invoke(caminhoImagem);
                    NovaFoto = true;
                    spcFoto.Visible = false;
                    pbFoto.Visible = true;
                }
            }
            else if (cameraSelecionada.tipo == CameraItem.CameraTipo.USB)
            {
                if (videoCaptureDevice.IsRunning && pbFoto.Image != null)
                {
                    System.IO.Directory.CreateDirectory(GlobalVariables.FOTO_PATH);
                    // Saves a copy of the frame shown in pbFoto rather than the bitmap itself,
                    // which FinalFrame_NewFrame replaces and disposes as frames arrive.
                    using (Image copia = (Image)pbFoto.Image.Clone())
                    using (Bitmap novaImagem = new Bitmap(copia))
                    {
                        novaImagem.Save(caminhoImagem, ImageFormat.Jpeg);
                    }
                    setFoto(caminhoImagem);
                    FotoCapturada?.Invoke(caminhoImagem);
                    NovaFoto = true;
                }

            }else if(cameraSelecionada.tipo == CameraItem.CameraTipo.MODULO)
            {
                // The terminal takes the photo itself, so this runs on a worker task with the
                // loading image shown. The controller is matched by its facial ModuloId against
                // the module's modulo value. The task returns null when equipment connection is
                // off or no controller matches.
                SetLoading(true);
                Task.Run<Image>(() =>
                {
                    if (GlobalVariables.Conectar_equipamentos)
                    {
                        HikvisionFacialController facial = GlobalVariables.listHikvisionFacialController.FirstOrDefault(x => x.GetFacial().ModuloId == cameraSelecionada.modulo.modulo);
                        if (facial == null)
                        {
                            LogManager.Add(null, LogTipo.ERRO, "Erro ao obter foto: Terminal facial inativo ou não configurado");
                            return null;
                        }
                        return facial.CadatrarRostoEquipamento();
                    }
                    return null;

                }).ContinueWith(x =>
                {
                    System.IO.Directory.CreateDirectory(GlobalVariables.FOTO_PATH);
                    // A faulted task and a null image both end in a logged error and a warning
                    // box. Otherwise the image is saved and reported like the other camera types.
                    if (x.IsFaulted)
                        LogManager.Add(null, LogTipo.EXCECAO, "Erro ao obter foto: " + x.Exception.GetBaseException().Message);
                    Image result = x.IsFaulted ? null : x.Result;
                    SetLoading(false);
                    if(result == null)
                    {
                        LogManager.Add(null, LogTipo.ERRO, "Erro ao obter foto: Terminal facial não retornou foto");
                        MessageBox.Show("Não foi possível obter a foto, tente novamente.", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                        
                    Bitmap novaImagem = new Bitmap(result);
                    novaImagem.Save(caminhoImagem, ImageFormat.Jpeg);
                    setFoto(caminhoImagem);
                    FotoCapturada?.Invoke(caminhoImagem);
                    NovaFoto = true;
                });
            }
            // Runs right after the branch, before a module request has finished. It stops the
            // stream and resets the button but keeps the new photo because descartarFoto is false.
            CancelarFotoAsync(false);
        }

        /// <summary>
        /// async void: callers continue at the first await and never see its result. Stop calls run
        /// on the thread pool so the UI stays responsive. The rest continues on the caller's
        /// context, resets the button and restores pbFoto as the visible surface. A discard clears
        /// CaminhoNovaFoto and shows CaminhoFotoAtual, or the default image when that is empty.
        /// Exceptions are logged, not thrown.
        /// </summary>
        private async void CancelarFotoAsync(bool descartarFoto = true)
        {
            try
            {
                if (cameraSelecionada != null)
                {
                    if (cameraSelecionada.tipo == CameraItem.CameraTipo.IP)
                    {
                        if (spcFoto.IsPlaying)
                        {
                            await Task.Run(() =>
                            {
                                spcFoto.Stop();
                            });
                        }
                    }
                    else if (cameraSelecionada.tipo == CameraItem.CameraTipo.USB)
                    {
                        if (videoCaptureDevice.IsRunning)
                        {
                            await Task.Run(() => {
                                videoCaptureDevice.Stop();
                            });
                        }
                    }
                    else if (cameraSelecionada.tipo == CameraItem.CameraTipo.MODULO)
                    {
                        if (spcFoto.IsPlaying)
                        {
                            await Task.Run(() =>
                            {
                                spcFoto.Stop();
                            });
                        }
                    }
                }
                // salvarImagem goes back to false only here, after any stop has completed, and
                // cbCameras_SelectedIndexChanged waits for that.
                atualizarBotaoCaptura(false);
                if (descartarFoto)
                {
                    CaminhoNovaFoto = null;
                    pbFoto.Image = null;

                    if (!string.IsNullOrEmpty(CaminhoFotoAtual))
                    {
                        pbFoto.ImageLocation = CaminhoFotoAtual;
                    }
                    else
                    {
                        pbFoto.ImageLocation = CAMINHO_FOTO_PADRAO;
                    }
                }
                spcFoto.Visible = false;
                pbFoto.Visible = true;

                AjustarImagem();
            }
            catch (Exception ex)
            {

                LogManager.Add(null, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
            }
        }

        private void btCancelarFoto_Click(object sender, EventArgs e)
        {
            CancelarFotoAsync();
        }

        /// <summary>
        /// true puts the button in capture mode and enables Cancelar. false puts it back to
        /// starting a stream and disables Cancelar.
        /// </summary>
        private void atualizarBotaoCaptura(bool setarCaptura)
        {
            if (setarCaptura)
            {
                btCapturaFoto.Text = "Capturar foto";
                btCancelarFoto.Enabled = true;
                salvarImagem = true;
            }
            else
            {
                btCapturaFoto.Text = "Nova foto";
                btCancelarFoto.Enabled = false;
                salvarImagem = false;
            }
        }

        /// <summary>
        /// Ignored while the control is disabled or when the placeholder is chosen.
        /// </summary>
        private async void cbCameras_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!this.Enabled)
                return;

            if (cbCameras.SelectedIndex == 0)
                return;

            cameraId = (cbCameras.SelectedIndex - 1);

            // The first non-placeholder selection, including the automatic one in CarregarCameras,
            // only clears the flag and starts nothing. Later changes stop the current stream and
            // start the new one. Without blocking the UI thread, it waits up to 10 s for
            // CancelarFotoAsync to finish and return the button to "Nova foto" first.
            if (!inicializacao)
            {
                CancelarFotoAsync();
                for (int i = 0; salvarImagem && i < 10000; i += 100)
                    await Task.Delay(100);
                IniciarCamera();
            }
            else
                inicializacao = false;
        }

        /// <summary>
        /// Runs when the host form closes: it stops the stream and discards the unsaved photo, then
        /// detaches from the form so the handler is not called again.
        /// </summary>
        private void _owner_FormClosing(object sender, FormClosingEventArgs e)
        {
            CancelarFotoAsync();
            this.Hide();
            _owner.FormClosing -= _owner_FormClosing;
            Parent.Controls.Remove(this);
            _owner = null;
        }

        /// <summary>
        /// Método que ativa ou desativa a exibição de um icone de carregando
        /// </summary>
        /// <param name="ativar"></param>
        public void SetLoading(bool ativar)
        {
            Util.InvokeIfRequired(pbAguarde, () =>
            {
                pbAguarde.Visible = ativar;
            });
        }

        /// <summary>
        /// Each time the control becomes visible, the FormClosing subscription moves to the form
        /// that now holds it. The old handler is removed first so it is never attached twice.
        /// </summary>
        private void FotoControl_VisibleChanged(object sender, EventArgs e)
        {
            if (this.Visible)
            {
                if (_owner != null)
                    _owner.FormClosing -= _owner_FormClosing;
                _owner = this.FindForm();
                _owner.FormClosing += _owner_FormClosing;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// pbFoto, spcFoto and pbAguarde share the same bounds, so visibility decides which one
        /// shows. pbAguarde is added first, which puts it on top of the z-order.
        /// </summary>
        private void InitializeComponent()
        {
            this.btCancelarFoto = new Button();
            this.cbCameras = new ComboBox();
            this.btCapturaFoto = new Button();
            this.spcFoto = new WebEye.Controls.WinForms.StreamPlayerControl.StreamPlayerControl();
            this.pbAguarde = new PictureBox();
            this.pbFoto = new PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pbAguarde)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbFoto)).BeginInit();
            this.SuspendLayout();
            // 
            // btCancelarFoto
            // 
            this.btCancelarFoto.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btCancelarFoto.BackColor = Color.White;
            this.btCancelarFoto.Enabled = false;
            this.btCancelarFoto.FlatAppearance.BorderColor = Color.Gray;
            this.btCancelarFoto.FlatStyle = FlatStyle.Flat;
            this.btCancelarFoto.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btCancelarFoto.ForeColor = Color.Gray;
            this.btCancelarFoto.Location = new Point(148, 240);
            this.btCancelarFoto.Margin = new Padding(0);
            this.btCancelarFoto.Name = "btCancelarFoto";
            this.btCancelarFoto.Size = new Size(102, 30);
            this.btCancelarFoto.TabIndex = 2;
            this.btCancelarFoto.Text = "Cancelar";
            this.btCancelarFoto.UseVisualStyleBackColor = false;
            this.btCancelarFoto.Click += new EventHandler(this.btCancelarFoto_Click);
            // 
            // cbCameras
            // 
            this.cbCameras.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.cbCameras.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbCameras.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.cbCameras.FormattingEnabled = true;
            this.cbCameras.Location = new Point(0, 0);
            this.cbCameras.Name = "cbCameras";
            this.cbCameras.Size = new Size(250, 28);
            this.cbCameras.TabIndex = 0;
            this.cbCameras.SelectedIndexChanged += new EventHandler(this.cbCameras_SelectedIndexChanged);
            // 
            // btCapturaFoto
            // 
            this.btCapturaFoto.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.btCapturaFoto.BackColor = Color.Gray;
            this.btCapturaFoto.FlatAppearance.BorderColor = Color.Gray;
            this.btCapturaFoto.FlatStyle = FlatStyle.Flat;
            this.btCapturaFoto.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btCapturaFoto.ForeColor = Color.White;
            this.btCapturaFoto.Location = new Point(0, 240);
            this.btCapturaFoto.Margin = new Padding(0);
            this.btCapturaFoto.Name = "btCapturaFoto";
            this.btCapturaFoto.Size = new Size(134, 30);
            this.btCapturaFoto.TabIndex = 1;
            this.btCapturaFoto.Text = "Nova foto";
            this.btCapturaFoto.UseVisualStyleBackColor = false;
            this.btCapturaFoto.Click += new EventHandler(this.btCapturaFoto_Click);
            // 
            // spcFoto
            // 
            this.spcFoto.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.spcFoto.Location = new Point(0, 34);
            this.spcFoto.Name = "spcFoto";
            this.spcFoto.Size = new Size(250, 200);
            this.spcFoto.TabIndex = 33;
            this.spcFoto.Visible = false;
            // 
            // pbAguarde
            // 
            this.pbAguarde.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.pbAguarde.BackColor = SystemColors.Control;
            this.pbAguarde.BackgroundImageLayout = ImageLayout.Zoom;
            this.pbAguarde.Image = Properties.Resources.aguarde;
            this.pbAguarde.Location = new Point(0, 34);
            this.pbAguarde.Name = "pbAguarde";
            this.pbAguarde.Size = new Size(250, 200);
            this.pbAguarde.SizeMode = PictureBoxSizeMode.CenterImage;
            this.pbAguarde.TabIndex = 34;
            this.pbAguarde.TabStop = false;
            this.pbAguarde.Visible = false;
            // 
            // pbFoto
            // 
            this.pbFoto.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.pbFoto.BackColor = SystemColors.Control;
            this.pbFoto.BackgroundImageLayout = ImageLayout.Zoom;
            this.pbFoto.Location = new Point(0, 34);
            this.pbFoto.Name = "pbFoto";
            this.pbFoto.Size = new Size(250, 200);
            this.pbFoto.SizeMode = PictureBoxSizeMode.Zoom;
            this.pbFoto.TabIndex = 31;
            this.pbFoto.TabStop = false;
            // 
            // FotoControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.pbAguarde);
            this.Controls.Add(this.btCancelarFoto);
            this.Controls.Add(this.cbCameras);
            this.Controls.Add(this.btCapturaFoto);
            this.Controls.Add(this.pbFoto);
            this.Controls.Add(this.spcFoto);
            this.Name = "FotoControl";
            this.Size = new Size(250, 272);
            this.Load += new EventHandler(this.FotoControl_Load);
            this.VisibleChanged += new EventHandler(this.FotoControl_VisibleChanged);
            ((System.ComponentModel.ISupportInitialize)(this.pbAguarde)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbFoto)).EndInit();
            this.ResumeLayout(false);
        }

    }
}
