/*
 * A WPF dialog that lists USB capture devices, active IP cameras from the database and facial or
 * controller modules that have an RTSP URL, streams the chosen one through RtspComponente and
 * saves a photo as a GUID-named JPEG under FOTO_PATH. The constructor wires the zoom slider and
 * calls CarregarCameras, which fills the combo box with selection events suppressed and then
 * starts the selected camera. A capture either asks a Hikvision terminal for a picture on a
 * background task or grabs a frame from the stream, optionally checks its facial score, raises
 * FotoCapturada and closes the window. Each camera's zoom scale and crop rectangle are kept in a
 * JSON list keyed by IP camera or module id.
 */
using AForge.Video.DirectShow;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using MiveMex.Support;
using Integrador.Controller.Hikvision;
using Integrador.Connectivity.SignalR.Client;
using Integrador.Utility;
using Integrador.Utility.Extension;
using Integrador.View.Control;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Runtime.ExceptionServices;
using Vlc.DotNet.Wpf;
using Vlc.DotNet.Core;
using System.Windows.Threading;
using System.Drawing;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;

namespace Integrador
{

    public partial class NovaFoto : System.Windows.Window
    {
        /// <summary>
        /// Combo box source; IniciarCamera indexes it by SelectedIndex, so its order must match the
        /// displayed items.
        /// </summary>
        private List<CameraItem> listaCameras;

        /// <summary>
        /// Set by IniciarCamera; an empty CameraItem stands for the blank entry, so CapturarFoto
        /// can read its tipo without a null check.
        /// </summary>
        private CameraItem cameraSelecionada;
        private bool validaFacial;
        public string caminhoFotoAtual;

        private bool carregandoCamerasDb;
        /// <summary>
        /// Set on the first LiberarRecursosAsync call so that later calls return at once.
        /// </summary>
        private bool _recursosLiberados = false;

        public event FotoCapturada FotoCapturada;

        public string CaminhoFotoAtual
        {
            get { return this.caminhoFotoAtual; }
            set
            {
                this.caminhoFotoAtual = value;
                // The preview is loaded from the path with every "p-" replaced by "g-", while the
                // field keeps the path as given.
                if (CaminhoFotoAtual != null)
                    imFoto.Source = new BitmapImage(new Uri(CaminhoFotoAtual.Replace("p-", "g-")));
                else
                    imFoto.Source = null;
            }
        }

        public string CaminhoNovaFoto { get; set; }
        public bool NovaFotoCapturada { get; set; }


        /// <summary>
        /// JSON file holding a list of CameraItem entries whose scale and crop are reused per
        /// camera key.
        /// </summary>
        public string pathCameraConfig = $@"{GlobalVariables.DATA_PATH_CONFIG}\camera_config.json";
        public NovaFoto(bool validaFacial)
        {
            InitializeComponent();

            CloseButton.Click += (s, e) => { Close(); };

            // For the listed ID_CONDOMINIO values the facial check flag stays false whatever the
            // caller passes.
            if (GlobalVariables.ID_CONDOMINIO != 1150 && GlobalVariables.ID_CONDOMINIO != 1252 && GlobalVariables.ID_CONDOMINIO != 1277 && GlobalVariables.ID_CONDOMINIO != 1325 && GlobalVariables.ID_CONDOMINIO != 112)
            {
                this.validaFacial = validaFacial;
            }

            slider.SliderValueChange += Slider_ValueChanged;
            RtspComponente.SliderAtivo += slider.SetVisible;
            RtspComponente.SliderAtivo += visible => { };
            CarregarCameras();
        }

        /// <summary>
        /// Builds the list as a blank entry followed by USB, IP and module cameras, sorted by nome;
        /// IniciarCamera treats index 0 as no camera, which relies on the blank entry sorting
        /// first.
        /// </summary>
        public void CarregarCameras()
        {
            carregandoCamerasDb = true;
            // Detached so that clearing, rebinding and preselecting do not start the stream for
            // every intermediate change; it is reattached in finally and the camera is started
            // once below.
            cbCameras.SelectionChanged -= CbCameras_SelectionChanged;
            try
            {
                cbCameras.Items.Clear();
                listaCameras = new List<CameraItem>();
                listaCameras.Add(new CameraItem());
                listaCameras.AddRange(CarregarCamerasUsb());
                listaCameras.AddRange(CarregarCamerasIp());
                listaCameras.AddRange(CarregarCamerasModulo());

                cbCameras.DisplayMemberPath = "nome";
                listaCameras = listaCameras.OrderBy(x => x.nome).ToList();
                cbCameras.ItemsSource = listaCameras;

                // A remembered default is matched by name; if no camera has that name the
                // selection stays at -1 and the stream starts with no camera.
                if (GlobalVariables.CameraPadrao != null)
                {
                    var cameraSelecao = listaCameras.Where(x => x.nome == GlobalVariables.CameraPadrao).FirstOrDefault();
                    if (cameraSelecao != null)
                        cbCameras.SelectedValue = cameraSelecao;
                }
                else
                {
                    // Two items means the blank entry plus exactly one camera, so that camera is
                    // chosen automatically.
                    if (cbCameras.Items.Count == 2)
                        cbCameras.SelectedIndex = 1;
                }

            }
            finally
            {
                cbCameras.SelectionChanged += CbCameras_SelectionChanged;
                carregandoCamerasDb = false;
            }
            // Started without awaiting; failures surface in IniciarCamera's callee, not here.
            IniciarCamera().DoNotAwait();
        }


        private List<CameraItem> CarregarCamerasUsb()
        {
            List<CameraItem> listaUsbCameras = new List<CameraItem>();
            int qtde = 0;
            // Enumerates DirectShow video input devices; the moniker string is what identifies the
            // device for opening it later.
            var videoSources = new FilterInfoCollection(FilterCategory.VideoInputDevice);
            foreach (FilterInfo device in videoSources)
            {
                listaUsbCameras.Add(new CameraItem
                {
                    nome = device.Name,
                    tipo = CameraItem.CameraTipo.USB,
                    MonikerString = device.MonikerString
                });
                ++qtde;
            }
            return listaUsbCameras;
        }

        private List<CameraItem> CarregarCamerasIp()
        {
            using (IntegradorDbContext db = new IntegradorDbContext())
            {
                // Only cameras flagged ativo are offered.
                return db.Camera.Where(x => x.ativo).Select(x => new CameraItem { nome = x.nome, tipo = CameraItem.CameraTipo.IP, cameraIp = x }).OrderBy(x => x.nome).ToList();
            }
        }

        private List<CameraItem> CarregarCamerasModulo()
        {
            using (IntegradorDbContext db = new IntegradorDbContext())
            {
                // Keeps active modules of the current condominium, limited to
                // GlobalVariables.Modulos when that list is non-empty (an empty list allows all),
                // of a facial type or a controller of one of the listed models, and with a
                // non-empty url_rtsp.
                return db.Modulo.Where(x => x.ativo && x.condominio_id == GlobalVariables.ID_CONDOMINIO && 
                (!GlobalVariables.Modulos.Any() || GlobalVariables.Modulos.Contains(x.modulo)) 
                && (
                x.modulo_tipo_id == (int) ModuloTipo.FACIAL_LINEAR || x.modulo_tipo_id == (int) ModuloTipo.FACIAL_HIKVISION || x.modulo_tipo_id == (int) ModuloTipo.FACIAL_NAMO || x.modulo_tipo_id == (int) ModuloTipo.FACIAL_OPI69
                || (x.modulo_tipo_id == (int) ModuloTipo.CONTROLADORA && (x.modelo == (int) ControladoraModelo.CT_2_Linear || x.modelo == (int) ControladoraModelo.RCT_4_Linear || x.modelo == (int) ControladoraModelo.DISPOSITIVO_SEM_NIVEL || x.modelo ==  (int) ControladoraModelo.RCT_1_Linear))
                )
                && x.url_rtsp != null && x.url_rtsp != "").Select(x => new CameraItem { nome = x.nome, tipo = CameraItem.CameraTipo.MODULO, modulo = x }).OrderBy(x => x.nome).ToList();
            }
        }

        private async Task IniciarCamera()
        {
            // Resets the preview to the current photo before switching streams.
            CancelarFotoAsync();
            // SelectedIndex is read on the UI thread through the dispatcher.
            var indexCamera = Dispatcher.Invoke(() => cbCameras.SelectedIndex);
            // Covers both -1 (nothing selected) and 0 (the blank entry). The selection becomes no
            // camera and the component is started with null in that case.
            if (indexCamera <= 0)
            {
                cameraSelecionada = new CameraItem();
                await RtspComponente.IniciarVideoFromCam(null);
                return;
            }

            // Valid because indexCamera is at least 1 here and the combo box is bound to
            // listaCameras itself.
            cameraSelecionada = listaCameras.ElementAt(indexCamera);
            await RtspComponente.IniciarVideoFromCam(cameraSelecionada);
        }



        /// <summary>
        /// Builds two paths from one GUID: caminhoImagem for the full frame and caminhoFotoP with
        /// the _c suffix for the cropped copy.
        /// </summary>
        private async void CapturarFoto()
        {
            string filePathFoto = $"{GlobalVariables.FOTO_PATH}\\{Guid.NewGuid().ToString()}";
            string caminhoFotoP = $"{filePathFoto}_c.jpeg";
            string caminhoImagem = $"{filePathFoto}.jpeg";

            if (cameraSelecionada.tipo == CameraItem.CameraTipo.MODULO)
            {
                // Hikvision facial modules whose RTSP URL does not end with "snapshot" get the
                // picture from the terminal instead of the video stream, and the method returns
                // before the stream path.
                if (cameraSelecionada.modulo.modulo_tipo_id == (int) ModuloTipo.FACIAL_HIKVISION && !cameraSelecionada.modulo.url_rtsp.EndsWith("snapshot"))
                {
                    Task.Run(() =>
                    {
                       SetAguardeVisible(true);
                        // A non-server station requests the face image through the hub client; the
                        // server asks its own Hikvision controller for the module directly.
                        if (!GlobalVariables.SERVIDOR)
                        {
                            var img = HubClientController.CapturarFacial(ModuloTipo.FACIAL_HIKVISION, cameraSelecionada.modulo.modulo);
                            return img;
                        }
                        else if (cameraSelecionada.modulo.modulo_tipo_id == (int)ModuloTipo.FACIAL_HIKVISION)
                        {
                            var facialController = GlobalVariables.listHikvisionFacialController.FirstOrDefault(x => x.GetFacial().ModuloId == cameraSelecionada.modulo.modulo);
                            if (facialController == null)
                            {
                                LogManager.Add(null, LogTipo.ALERTA, $"Erro ao obter foto: Terminal facial inativo ou não configurado");
                                return null;
                            }
                            // The terminal returns base64; the image is cloned so it stays usable
                            // after the memory stream it was read from is disposed.
                            using (var ms = new System.IO.MemoryStream(Convert.FromBase64String(facialController.ObterFacePeloTerminal())))
                            using (var original = System.Drawing.Image.FromStream(ms))
                            {
                                System.Drawing.Image img = (System.Drawing.Image)original.Clone();
                                return img;
                            }
                        }
                        else
                        {
                            SetAguardeVisible(false);
                            throw new ArgumentException("Modulo não possui implementação para captura de foto remota");
                        }
                    }).ContinueWith(x =>
                    {
                        // Runs on a pool thread after the fetch; a faulted fetch only hides the
                        // wait indicator and shows no message.
                        SetAguardeVisible(false);
                        if (!x.IsFaulted)
                        {
                            Directory.CreateDirectory(GlobalVariables.FOTO_PATH);
                            System.Drawing.Image image = x.Result;
                            if (image == null)
                            {
                                LogManager.Add(null, LogTipo.ALERTA, $"Erro ao obter foto: Terminal facial não retornou foto");
                                Dispatcher.Invoke(() =>
                                {
                                    MessageBoxPersonalizada.Show(this, "Não foi possível obter a foto, tente novamente.", "Atenção", "warning");
                                });
                                return;
                            }
                            // The remote image is saved uncropped and without the facial score
                            // check, and that full path is what gets shown and raised.
                            using (image)
                            using (Bitmap BmpThumbnail = new Bitmap(image))
                            {
                                BmpThumbnail.Save(caminhoImagem, System.Drawing.Imaging.ImageFormat.Jpeg);
                            }
                            // Window and event work is marshalled to the UI thread; the dialog is
                            // hidden before the stream stops and then closed.
                            Dispatcher.InvokeAsync(async () =>
                            {
                                SetImagemView(caminhoImagem);
                                FotoCapturada?.Invoke(caminhoImagem);
                                NovaFotoCapturada = true;
                                this.DialogResult = true;
                                this.Visibility = Visibility.Hidden;
                                await RtspComponente.StopVideo();
                                this.Close();
                            });
                        }
                    }).DoNotAwait();
                    return;
                }
            }


            try
            {
                // The stream path writes the current frame to caminhoImagem, then RecortarFoto
                // writes caminhoFotoP from it.
                NovaFotoCapturada = RtspComponente.RegistrarImagem(caminhoImagem);
                ImageUtils.RecortarFoto(0,0, 0,0, caminhoImagem, caminhoFotoP);
                if (validaFacial)
                {
                    var score = ImageUtils.verificarScoreFacial(caminhoFotoP);
                    // A score with tipo 0 rejects the photo: the message is shown and the window
                    // stays open for another try.
                    if (score.tipo == 0)
                    {
                        MessageBoxPersonalizada.Show(this, score.mensagem, "Foto para facial", "error");
                        return;
                    }
                }
                SetImagemView(caminhoFotoP);
                FotoCapturada?.Invoke(caminhoFotoP);
                // DialogResult true is what the caller of ShowDialog receives; the window is
                // hidden first so the stop of the video is not seen.
                this.DialogResult = true;
                this.Visibility = Visibility.Hidden;
                await RtspComponente.StopVideo();
                this.Dispatcher.Invoke(() =>
                {
                    this.Close();
                });
                return;
            }
            catch (Exception ex)
            {
                MessageBoxPersonalizada.Show(this, "Não foi possível obter a foto, tente novamente.", "Atenção", "warning");
                LogManager.Add(ModuloTipo.INVALIDO, Util.GetIPMachine(), LogTipo.ERRO, "Erro ao tentar obter imagem: " + ex.Message + " ----- " + ex.StackTrace);
            }
            finally
            {
                // Runs after success, rejection or failure of the stream path (never after the
                // remote branch, which returns earlier); cameras other than NENHUM have their
                // slider value and crop written to the config file.
                if (cameraSelecionada.tipo != CameraItem.CameraTipo.NENHUM)
                {
                    cameraSelecionada.scale = slider.slider.Value;
                    UpdateCropInCamera(cameraSelecionada);
                }
            }
        }



        /// <summary>
        /// On .NET Framework this attribute lets the catch blocks below receive corrupted-state
        /// exceptions.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private void CancelarFotoAsync(bool descartarFoto = true)
        {
            try
            {
                if (descartarFoto)
                {
                    // Clears the pending new photo and shows CaminhoFotoAtual as stored, without
                    // the "p-" to "g-" swap the property setter applies; with descartarFoto false
                    // nothing happens.
                    CaminhoNovaFoto = null;
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        string path = "";
                        try
                        {
                            if (!string.IsNullOrEmpty(this.CaminhoFotoAtual))
                            {
                                path = CaminhoFotoAtual;
                                imFoto.Source = new BitmapImage(new Uri(path));
                            }
                            else
                                imFoto.Source = null;
                        }
                        catch (Exception e)
                        {
                            LogManager.Add(null, LogTipo.ERRO, $"Erro ao descartar foto: {e.Message} ----- {e.StackTrace}");
                        }
                    });
                }
            }
            catch (Exception e)
            {
                LogManager.Add(null, LogTipo.ERRO, $"{e.Message} ----- {e.StackTrace}");
            }
        }
        /// <summary>
        /// CaminhoNovaFoto is set before the image is loaded, so it keeps the new path even when
        /// loading fails and the warning is shown.
        /// </summary>
        public void SetImagemView(string caminhoFoto)
        {
            try
            {
                CaminhoNovaFoto = caminhoFoto;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    imFoto.Source = new BitmapImage(new Uri(caminhoFoto));
                });
            }
            catch (Exception e)
            {
                MessageBoxPersonalizada.Show(this, "Não foi possível obter a foto, tente novamente.", "Atenção", "warning");
                LogManager.Add(ModuloTipo.INVALIDO, Util.GetIPMachine(), LogTipo.ERRO, "Erro ao tentar obter imagem: " + e.Message + " ----- " + e.StackTrace);
            }
        }
        private void BtCapturar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Remembers the camera name for the next CarregarCameras; with nothing selected
                // the cast value is null, the access throws and the error is only logged.
                GlobalVariables.CameraPadrao = ((CameraItem)cbCameras.SelectedValue).nome;
                CapturarFoto();
            }
            catch (Exception ex1)
            {
                LogManager.Add(null, LogTipo.ERRO, $"Erro ao capturar imagem: {ex1.Message} ----- {ex1.StackTrace}");
            }
        }


        /// <summary>
        /// base.OnClosed runs only after resources are released, and also when release throws.
        /// </summary>
        protected override async void OnClosed(EventArgs e)
        {
            try
            {
                await LiberarRecursosAsync();
            }
            finally
            {
                base.OnClosed(e);
            }
        }


        /// <summary>
        /// The flag is set before the work, so a failed release is not retried on a later call.
        /// </summary>
        private async Task LiberarRecursosAsync()
        {
            if (_recursosLiberados)
                return;

            _recursosLiberados = true;

            try
            {
                // Limpar UI antes do vlc morrer
                imFoto.Source = null;

                // Encerrar captura / liberar engines
                if (RtspComponente != null)
                {
                    await RtspComponente.LiberarRecursosAsync();
                }

                // Dropping DataContext and Owner unlinks the closed window from its data and
                // owner.
                this.DataContext = null;
                this.Owner = null;
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.ERRO, $"Erro ao liberar recursos da NovaFoto: {ex.Message} ----- {ex.StackTrace}");
            }
        }

        private async void CbCameras_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // Ignores changes raised while CarregarCameras is rebuilding the list.
                if (!carregandoCamerasDb)
                    await IniciarCamera();
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.ERRO, $"Erro do vlc durante metodo cbcameras_selecionChanged: {ex.Message} ----- {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Repeats the cleanup of LiberarRecursosAsync but neither checks nor sets
        /// _recursosLiberados.
        /// </summary>
        private async void windowNovaFoto_Closed(object sender, EventArgs e)
        {
            try
            {
                // Limpar UI antes do vlc morrer
                imFoto.Source = null;

                // Encerrar captura / liberar engines
                if (RtspComponente != null)
                {
                    await RtspComponente.LiberarRecursosAsync();
                }

                this.DataContext = null;
                this.Owner = null;
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.ERRO, $"Erro ao fechar NovaFoto: {ex.Message} ------- {ex.StackTrace}");
            }
        }
        /// <summary>
        /// Forwards the slider scale to the video component's zoom.
        /// </summary>
        public void Slider_ValueChanged(double scale)
        {
            if (this.RtspComponente != null)
                this.RtspComponente.SetScaleZoom(scale);
        }

        private void NovaFoto_previewMouse(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Wheel up (positive Delta) zooms in one slider step, wheel down zooms out.
            if (e.Delta > 0)
                slider.SetUpScale();
            else
                slider.SetDownScale();
        }


        /// <summary>
        /// Key is "IP:" plus the camera id or "MOD:" plus the module id, for example module 42
        /// gives "MOD:42"; USB and blank entries have neither object, get null and are never
        /// persisted.
        /// </summary>
        private static string GetCameraKey(CameraItem cam)
        {
            if (!string.IsNullOrWhiteSpace(cam?.cameraIp?.camera.ToString()))
                return $"IP:{cam.cameraIp.camera}";
            if (!string.IsNullOrWhiteSpace(cam?.modulo?.modulo.ToString()))
                return $"MOD:{cam.modulo.modulo}";
            return null; // câmera sem chave estável (não persiste)
        }

        /// <summary>
        /// A missing, empty or unreadable file yields an empty list, so callers never see null.
        /// </summary>
        private List<CameraItem> LoadCameraConfig()
        {
            try
            {
                if (File.Exists(pathCameraConfig))
                {
                    var cfg = Util.ReadFromJsonFile<List<CameraItem>>(pathCameraConfig);
                    return cfg ?? new List<CameraItem>();
                }
            }
            catch { }
            return new List<CameraItem>();
        }
        /// <summary>
        /// Falls back to 100 when the camera has no key or no saved entry.
        /// </summary>
        private double GetScaleFromCamera(CameraItem cam)
        {
            string key = GetCameraKey(cam);
            if (key == null)
            {
                return 100;
            }

            var list = LoadCameraConfig();
            return list.FirstOrDefault(x => GetCameraKey(x) == key)?.scale ?? 100;
        }

        /// <summary>
        /// Returns null when the camera has no key, no saved entry or no saved crop.
        /// </summary>
        private CropConfig GetCropFromCamera(CameraItem cam)
        {
            string key = GetCameraKey(cam);
            if (key == null)
            {
                return null;
            }

            var list = LoadCameraConfig();
            return list.FirstOrDefault(x => GetCameraKey(x) == key)?.crop ?? null;
        }


        /// <summary>
        /// Replaces any saved entry with the same key by the current CameraItem, so the file holds
        /// at most one entry per key.
        /// </summary>
        private void SaveCameraConfig(CameraItem cam)
        {
            if (cam == null)
                return;

            string key = GetCameraKey(cam);
            if (key == null)
                return;

            var list = LoadCameraConfig();
            int idx = list.FindIndex(x => GetCameraKey(x) == key);
            if (idx != -1)
                list.RemoveAt(idx);

            if (RtspComponente.cropAdorner != null)
            {
                var vb = RtspComponente.cropAdorner.VideoBounds;
                var clip = RtspComponente.cropAdorner.ClippingRectangle;

                // The crop is stored as fractions of the video bounds so it survives a different
                // window size; with bounds Left 10, Width 400 and a clip at Left 110, Width 200 it
                // saves X 0.25 and Width 0.5. Without an adorner or with empty bounds the item's
                // existing crop is written unchanged.
                if (vb.Width > 0 && vb.Height > 0)
                {
                    cam.crop = new CropConfig()
                    {
                        X = (clip.Left - vb.Left) / vb.Width,
                        Y = (clip.Top - vb.Top) / vb.Height,
                        Width = clip.Width / vb.Width,
                        Height = clip.Height / vb.Height,
                    };
                }
            }

            list.Add(cam);
            // The whole list, including each item's cameraIp or modulo object, is rewritten to the
            // file.
            Util.WriteToJsonFile(pathCameraConfig, list);
        }


        private void UpdateCropInCamera(CameraItem cam)
        {
            SaveCameraConfig(cam);
        }

        /// <summary>
        /// Queued at Render priority so the adorner's VideoBounds are laid out before they are
        /// read.
        /// </summary>
        private void RestoreCropFromCamera(CameraItem cam)
        {
            Application.Current?.Dispatcher?.BeginInvoke(
            new Action(() =>
            {
                if (RtspComponente.cropAdorner == null)
                    return;

                Rect display = RtspComponente.cropAdorner.VideoBounds;
                if (display.Width <= 0 || display.Height <= 0)
                    return;
                CropConfig crop = GetCropFromCamera(cam);
                if (crop != null)
                {
                    // Inverse of the mapping in SaveCameraConfig: on a display at Left 0, Width
                    // 800, X 0.25 and Width 0.5 become a rectangle at 200 with width 400.
                    Rect restored = new Rect(
                     display.Left + (crop.X * display.Width),
                     display.Top + (crop.Y * display.Height),
                     crop.Width * display.Width,
                     crop.Height * display.Height);

                    RtspComponente.cropAdorner.SetInitialCrop(restored);
                }
            }), DispatcherPriority.Render);
        }

        /// <summary>
        /// Goes through Dispatcher.Invoke so the background capture task can toggle the button and
        /// the wait animation; the button is disabled while the animation shows.
        /// </summary>
        private void SetAguardeVisible(Boolean enable)
        {
            this.Dispatcher.Invoke(() =>
            {
                btCapturar.IsEnabled = !enable;
                gifAguarde.Visibility = enable ? Visibility.Visible : Visibility.Collapsed;
            });
        }
    }
}
