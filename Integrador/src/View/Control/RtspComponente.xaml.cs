/*
 * Shows a live camera preview in WPF and saves frames from it to disk. IP and module cameras play
 * an RTSP URL through a VLC player, and USB cameras run through an AForge DirectShow capture
 * device whose frames are copied into a WriteableBitmap. Every start goes through StopVideo first,
 * which tears down both pipelines and resets the size, aspect and bounds state. Once video
 * appears, a cropping adorner over the border is kept aligned with the visible video rectangle.
 * Its selection is stored as fractions of that rectangle, so zoom and resize keep it on the same
 * part of the picture, and the RegistrarImagem methods save the whole frame or the crop as JPEG.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using AForge.Video;
using AForge.Video.DirectShow;
using Integrador.Utility;
using Integrador.View.CustomAdorner;
using MiveMex;
using MiveMex.DB.Repository;
using MiveMex.Model.Modulo;
using MiveMex.Support;
using MiveMex.Enumeration;
using Bitmap = System.Drawing.Bitmap;
using Image = System.Windows.Controls.Image;
using Point = System.Windows.Point;
using Rect = System.Windows.Rect;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Windows.Size;
using Vlc.DotNet.Core;
using Vlc.DotNet.Wpf;

namespace Integrador.View.Control
{
    /// <summary>
    /// Lógica interna para RtspComponente.xaml
    /// </summary>
    public partial class RtspComponente : System.Windows.Controls.UserControl
    {

        /// <summary>
        /// Set by the first UI update of a USB frame, so imFoto visibility and temVideo are
        /// switched only once per session; StopUSBVideo clears it.
        /// </summary>
        private bool cameraUSBAjustada;
        /// <summary>
        /// After ArrumaTamanhoVLC resizes the player outside the 310–330 band, later calls return
        /// early until EncerrarVlcAtualAsync clears this flag.
        /// </summary>
        private bool cameraVLCAjustado;
        private bool _temVideo;


        /// <summary>
        /// Last scale applied by SetScaleZoom. RegistrarImagemVLC_CortandoOriginal also uses it to
        /// find the visible part of a snapshot, treating values below 1 as 1.
        /// </summary>
        public double ScaleZoom;



        private bool _videoIsWider;          // true = video wider; false = video taller


        [DllImport("kernel32.dll", EntryPoint = "GetProcessHandleCount", SetLastError = true)]
        private static extern bool GetProcessHandleCount(IntPtr hProcess, out uint pdwHandleCount);


        /// <summary>
        /// Raised by ArrumaTamanhoVLC with the player's ActualHeight after it widens or heightens
        /// the player.
        /// </summary>
        public event RetornoImagem? RetornoImagem;

        /// <summary>
        /// Raised with imFotoCrop after each crop preview refresh, but only while temVideo is true.
        /// </summary>
        public event NovaFotoPreview? NovaFotoPreview;





        /// <summary>
        /// Raised from the temVideo setter: true when video starts on a non-USB camera, false when
        /// video stops or a USB camera starts.
        /// </summary>
        public event SliderAtivo? SliderAtivo;



        /// <summary>
        /// Raised with true once per crop session, the first time AtualizarVideoBounds gives the
        /// adorner valid video bounds.
        /// </summary>
        public event CropAdonerAtivo? CropAdonerAtivo;




        /// <summary>
        /// Setting temVideo to its current value does nothing; only a real change raises
        /// SliderAtivo and updates the mask and crop.
        /// </summary>
        public bool temVideo
        {
            get { return _temVideo; }
            set
            {
                if (_temVideo != value)
                {
                    _temVideo = value;
                    // && binds tighter than ||, so this branch runs when video turns on with a USB
                    // camera or when video turns off; only video turning on with an IP or module
                    // camera enables the slider and the crop.
                    if (value && cameraSelecionada?.tipo == CameraItem.CameraTipo.USB || !_temVideo)
                    {

                        SliderAtivo?.Invoke(false);
                        MostrarMascara(false);
                    }
                    else
                    {
                        SliderAtivo?.Invoke(true);
                        MostrarMascara(value);
                    }
                }
            }
        }



        public VlcControl vcFotoPublic => vcFoto;
        public Image imFotoPublic => imFoto;
        /// <summary>
        /// Reference size recorded by ArrumaTamanhoVLC: baseWidth when the player is wider,
        /// baseHeight when it is taller. SetScaleZoom multiplies whichever is nonzero, checking
        /// height first, and StopVideo zeroes both.
        /// </summary>
        private double baseWidth { get; set; }
        private double baseHeight { get; set; }

        /// <summary>
        /// Keeps CropAdonerAtivo(true) to one call per crop session; TratarCrop(false) resets it.
        /// </summary>
        private bool _cropAjustado = false;

        /// <summary>
        /// True once the stream's real pixel aspect has been read from a VLC snapshot, which stops
        /// repeated snapshots; StopVideo clears it so the next stream is measured again.
        /// </summary>
        private bool _aspectReady = false;
        /// <summary>
        /// Video width divided by height. GetVideoViewRect uses it to place the letterboxed picture
        /// inside vcFoto, for example 1.777… for a 1920x1080 source.
        /// </summary>
        private double _videoAspect = 1.0;

        /// <summary>
        /// Receives the latest crop preview from CropChanged. It is what NovaFotoPreview
        /// subscribers get, and RegistrarImagemAntigo, or RegistrarImagem for unmatched camera
        /// types, saves its source.
        /// </summary>
        public Image imFotoCrop = new Image();
        public int maxWidth { get; set; } = 500;
        public int minWidth { get; set; } = 100;
        /// <summary>
        /// When false, MostrarMascara does nothing, so temVideo changes never add the crop adorner
        /// or show the static mask.
        /// </summary>
        public bool mascaraHabilitada { get; set; } = false;

        /// <summary>
        /// USB preview surface shown in imFoto; FinalFrame_NewFrame rebuilds it whenever the frame
        /// size changes, and StopVideo drops it.
        /// </summary>
        private WriteableBitmap? _writeableBitmap;

        /// <summary>
        /// First video rectangle measured while the native aspect is still unknown; StopVideo
        /// resets it to Rect.Empty.
        /// </summary>
        private Rect _videoBoundsBase;


        /// <summary>
        /// Device feeding the current USB preview. StopUSBVideo takes it and nulls the field before
        /// stopping it.
        /// </summary>
        private VideoCaptureDevice videoCaptureDevice;

        /// <summary>
        /// Set at the start of IniciarVideoFromCam, even to null. Its tipo decides the mask/crop
        /// behaviour and which save path RegistrarImagem uses.
        /// </summary>
        private CameraItem cameraSelecionada;


        private CancellationTokenSource? _vlcCancelTokenSource;





        public RtspComponente()
        {
            InitializeComponent();
        }



        /// <summary>
        /// async void, so callers do not wait. On the UI thread RunOnUiAsync runs inline, and the
        /// panels swap before this returns. The waiting animation is shown and every other panel
        /// hidden.
        /// </summary>
        private async void IniciarGifAguarde()
        {
            await RunOnUiAsync(() =>
            {
                gifAguarde.Visibility = Visibility.Visible;
                vcFoto.Visibility = Visibility.Collapsed;
                SpBoasVindas.Visibility = Visibility.Collapsed;
                imFoto.Visibility = Visibility.Collapsed;
                imMascara.Visibility = Visibility.Collapsed;
                SpError.Visibility = Visibility.Collapsed;
            });
        }

        /// <summary>
        /// Hides only the waiting animation and leaves the visibility of every other panel as it
        /// is.
        /// </summary>
        private async void FinalizarGifAguarde()
        {
            await RunOnUiAsync(() =>
            {
                gifAguarde.Visibility = Visibility.Collapsed;
            });
        }

        /// <summary>
        /// Queued with BeginInvoke, so it runs after the dispatcher's current work. IP and module
        /// cameras hide the static mask and add or remove the crop adorner as mostrar says. USB
        /// cameras always drop the crop and show the static mask image, whatever mostrar is.
        /// </summary>
        private void MostrarMascara(bool mostrar)
        {
            if (mascaraHabilitada)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (cameraSelecionada?.tipo != CameraItem.CameraTipo.USB)
                    {
                        imMascara.Visibility = Visibility.Collapsed;
                        TratarCrop(mostrar);
                    }
                    else
                    {
                        TratarCrop(false);
                        imMascara.Visibility = Visibility.Visible;
                    }
                }));
            }
        }

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so the welcome panel is in place and the crop adorner
        /// removed before the caller continues.
        /// </summary>
        private void MostrarEmpty()
        {
            Dispatcher.Invoke(() =>
            {
                SpBoasVindas.Visibility = Visibility.Visible;
                gifAguarde.Visibility = Visibility.Collapsed;
                vcFoto.Visibility = Visibility.Collapsed;
                imFoto.Visibility = Visibility.Collapsed;
                imMascara.Visibility = Visibility.Collapsed;
                TratarCrop(false);
                SpError.Visibility = Visibility.Collapsed;
            });
        }
        /// <summary>
        /// Replaces every other panel with the error panel. The message and icon texts are set
        /// inside an empty catch, so a failure there still leaves the panel visible; the USB path
        /// passes "usb" as the icon text.
        /// </summary>
        private void MostrarErro(string mensagem = "Não foi possível carregar o video", string tb_icon_erro = "visibility")
        {
            Dispatcher.Invoke(() =>
            {
                SpBoasVindas.Visibility = Visibility.Collapsed;
                gifAguarde.Visibility = Visibility.Collapsed;
                vcFoto.Visibility = Visibility.Collapsed;
                imFoto.Visibility = Visibility.Collapsed;
                imMascara.Visibility = Visibility.Collapsed;
                TratarCrop(false);
                if (tbMensagemError != null)
                {
                    try
                    {
                        tbMensagemError.Text = mensagem;
                        tbIconeError.Text = tb_icon_erro;
                    }
                    catch
                    {
                    }
                }
                SpError.Visibility = Visibility.Visible;
            });
        }

        /// <summary>
        /// A null camera stops any video and shows the welcome panel. IP and module cameras build
        /// an RTSP URL and play it through VLC, and USB cameras go to IniciarVideoUSB. Any other
        /// tipo, or an empty URL, leaves the current video running.
        /// </summary>
        public async Task IniciarVideoFromCam(CameraItem cam)
        {
            cameraSelecionada = cam;
            if (cam == null)
            {
                await StopVideo();
                MostrarEmpty();
                return;
            }

            if (cam.tipo == CameraItem.CameraTipo.IP || cam.tipo == CameraItem.CameraTipo.MODULO)
            {
                var rtsp = "";
                if (cam.tipo == CameraItem.CameraTipo.IP)
                {
                    // For these four hard-coded ID_CONDOMINIO values, the credentials travel as
                    // URL query parameters instead of the user:password@host form.
                    if (GlobalVariables.ID_CONDOMINIO == 480 || GlobalVariables.ID_CONDOMINIO == 1425 || GlobalVariables.ID_CONDOMINIO == 341 || GlobalVariables.ID_CONDOMINIO == 1132)
                    {
                        rtsp = "rtsp://#IP:#PORTA/user=#USUARIO&password=#SENHA&channel=1&stream=0.sdp?"
                            .Replace("#IP", cam.cameraIp.ip)
                            .Replace("#PORTA", cam.cameraIp.porta.ToString())
                            .Replace("#USUARIO", WebUtility.UrlEncode(cam.cameraIp.usuario))
                            .Replace("#SENHA", WebUtility.UrlEncode(cam.cameraIp.senha));
                    }
                    else
                    {
                        rtsp = "rtsp://" + WebUtility.UrlEncode(cam.cameraIp.usuario) + ":" +
                                   WebUtility.UrlEncode(cam.cameraIp.senha) + "@" + cam.cameraIp.ip + ":" +
                                   cam.cameraIp.porta + cam.cameraIp.sufixo;
                    }
                }
                else if (cam.tipo == CameraItem.CameraTipo.MODULO)
                {
                    // A module without a URL only logs and returns, so whatever video was playing
                    // before keeps running.
                    if (cam.modulo.url_rtsp == null)
                    {
                        LogManager.Add(null,
                            LogTipo.STATUS, "RTSP não configurado");
                        return;
                    }
                    rtsp = (cam.modulo.url_rtsp.Contains("|") ? cam.modulo.url_rtsp.Split('|')[0] : cam.modulo.url_rtsp)
                                    .Replace("#IP", cam.modulo.ip)
                                    .Replace("#PORTA", cam.modulo.porta.ToString())
                                    .Replace("#USUARIO", WebUtility.UrlEncode(cam.modulo.login))
                                    .Replace("#SENHA", WebUtility.UrlEncode(cam.modulo.senha));
                }

                if (!string.IsNullOrWhiteSpace(rtsp))
                {
                    await IniciarVlcAsync(rtsp);
                }
            }
            else if (cam.tipo == CameraItem.CameraTipo.USB)
            {
                await IniciarVideoUSB(cam);
            }
        }

        /// <summary>
        /// Order matters. UI state is reset first, then VLC is stopped and disposed, then the USB
        /// device, and only then are the image sources cleared. Any exception is logged and not
        /// rethrown, so callers always continue.
        /// </summary>
        public async Task StopVideo()
        {

            try
            {
                await RunOnUiAsync(() =>
                {
                    TratarCrop(false);

                    // Goes through the setter, so it raises SliderAtivo(false) and hides the mask;
                    // the next VideoOutChanged or first USB frame then counts as a new start.
                    temVideo = false;
                    _aspectReady = false;

                    _videoBoundsBase = Rect.Empty;
                });

                await EncerrarVlcAtualAsync();

                await StopUSBVideo();

                // With both bases at zero, SetScaleZoom resizes nothing until ArrumaTamanhoVLC
                // records new ones for the next stream.
                baseHeight = 0;
                baseWidth = 0;
                await RunOnUiAsync(() =>
                {
                    // Dropping _writeableBitmap makes FinalFrame_NewFrame create a fresh surface
                    // for the next device's first frame.
                    imFoto.Source = null;
                    _writeableBitmap = null;

                    if (imFotoCrop != null)
                    {
                        imFotoCrop.Source = null; // Clear previous content
                    }
                });
            }
            catch (Exception ex)
            {
                LogManager.Add(null,
                    LogTipo.ERROR, "Erro durante método assíncrono de cancelar foto: " + ex.Message + " ------- " +
                                    ex.StackTrace);
            }
        }






        /// <summary>
        /// Only calls StopVideo. Unlike LiberarRecursosAsync, it leaves event subscribers and the
        /// crop adorner attached.
        /// </summary>
        public async Task DisposeAsync()
        {
            await StopVideo();
        }




        /// <summary>
        /// With the mask enabled, saves the current crop preview at JPEG quality 90 and returns
        /// false if no preview exists yet. Otherwise it saves a full uncropped frame, chosen by
        /// camera type. Every exception is logged and turned into false.
        /// </summary>
        public bool RegistrarImagemAntigo(string path)
        {
            try
            {
                if (mascaraHabilitada)
                {
                    var a = imFotoCrop.Source as BitmapSource;
                    if (a == null)
                    {
                        return false;
                    }

                    using (var fileStream = new FileStream(path, FileMode.Create, FileAccess.Write))
                    {
                        var encoder = new JpegBitmapEncoder
                        {
                            QualityLevel = 90 // Set JPEG quality (1 to 100)
                        };
                        encoder.Frames.Add(BitmapFrame.Create(a));
                        encoder.Save(fileStream);
                    }

                    return true;
                }
                else
                {
                    if (cameraSelecionada.tipo == CameraItem.CameraTipo.IP || cameraSelecionada.tipo == CameraItem.CameraTipo.MODULO)
                    {
                        return RegistrarImagemVLC(path);
                    }
                    if (cameraSelecionada.tipo == CameraItem.CameraTipo.USB)
                    {
                        return RegistrarImagemUSB(path);
                    }
                    else
                    {
                        LogManager.Add(null,
                            LogTipo.ERROR, "Erro ao salvar imagem tipo da camera não encontrado");
                        return false;
                    }
                }

            }
            catch (Exception ex)
            {
                LogManager.Add(null,
                    LogTipo.ERROR, "Erro ao salvar imagem apartir de rtspComponente: " + ex.Message + " ----- " + ex.StackTrace);
                return false;
            }
        }


        /// <summary>
        /// USB cameras save the full displayed frame. IP and module cameras need an adorner and
        /// save the crop cut from a fresh native snapshot. Other types fall back to the crop
        /// preview. Exceptions are rethrown to the caller instead of logged.
        /// </summary>
        public bool RegistrarImagem(string path)
        {
            try
            {
                if (cameraSelecionada.tipo == CameraItem.CameraTipo.USB)
                {
                    return RegistrarImagemUSB(path);
                }

                if (cameraSelecionada.tipo == CameraItem.CameraTipo.IP || cameraSelecionada.tipo == CameraItem.CameraTipo.MODULO)
                {
                    if (cropAdorner == null)
                    {
                        return false;
                    }
                    return RegistrarImagemVLC_CortandoOriginal(path);
                }

                var a = imFotoCrop.Source as BitmapSource;
                if (a != null)
                {
                    using (var fileStream = new FileStream(path, FileMode.Create, FileAccess.Write))
                    {
                        var encoder = new JpegBitmapEncoder { QualityLevel = 90 };
                        encoder.Frames.Add(BitmapFrame.Create(a));
                        encoder.Save(fileStream);
                    }
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Size adjustment runs first, then realignment of the crop bounds is queued for the Render
        /// pass.
        /// </summary>
        private void VcFoto_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ArrumaTamanhoVLC();
            AtualizarVideoBounds();
        }

        /// <summary>
        /// Snaps the player's short side to 320. If it is already within 310–330, the short side is
        /// set to 320 and the long side shifted by the same amount, without setting
        /// cameraVLCAjustado, so it can run again. Otherwise the long side becomes
        /// ceil(320*320/short side) and is recorded as the zoom base. For example, height 240 gives
        /// width ceil(426.67) = 427.
        /// </summary>
        public async void ArrumaTamanhoVLC()
        {
            await RunOnUiAsync(() =>
            {
                try
                {
                    // Before the first layout pass both sizes are 0; returning here avoids a
                    // division by zero, and a later size change retries.
                    if (vcFoto.ActualWidth == 0 || vcFoto.ActualHeight == 0)
                    {
                        return; // espera layout ficar pronto
                    }

                    if (cameraVLCAjustado)
                    {
                        return;
                    }

                    var a = vcFoto.ActualHeight;
                    var b = vcFoto.ActualWidth;

                    var c = 320.0;

                    if (b > a)
                    {
                        _videoAspect = b / a;
                        _videoIsWider = true;
                        // Example: height 316 grows the width by 4 and sets the height to 320,
                        // then returns before SetScaleZoom and before cameraVLCAjustado is set.
                        if (a >= 310 && a <= 330)
                        {
                            if (a != 320)
                            {
                                vcFoto.Width += 320 - a;
                                vcFoto.Height = 320;
                            }

                            return;
                        }

                        // Raises RetornoImagem with ActualHeight, which still reflects the last
                        // layout pass and not the Width just set.
                        var aspectRatio = c / a;

                        vcFoto.Width = Math.Ceiling(aspectRatio * c);
                        baseWidth = (int)vcFoto.Width;
                        RetornoImagem?.Invoke((int)vcFoto.ActualHeight);
                        cameraVLCAjustado = true;
                    }
                    else
                    {
                        _videoAspect = b / a;
                        _videoIsWider = false;
                        if (b >= 310 && b <= 330)
                        {
                            if (b != 320)
                            {
                                vcFoto.Height += 320 - b;
                                vcFoto.Width = 320;
                            }

                            return;
                        }

                        var aspectRatio = c / b;

                        vcFoto.Height = Math.Ceiling(aspectRatio * c);

                        baseHeight = (int)vcFoto.Height;
                        RetornoImagem?.Invoke((int)vcFoto.ActualHeight);
                        cameraVLCAjustado = true;
                    }

                    // Reached only after a resize outside the 310–330 band, so the current zoom is
                    // applied to the newly recorded base.
                    SetScaleZoom(ScaleZoom);
                }
                catch (Exception ex)
                {
                    LogManager.Add(null,
                        LogTipo.ERROR, "Erro do VLC durante ArrumaTamanhoVLC: " + ex.Message + " ----- " + ex.StackTrace);
                }
            });
        }



        /// <summary>
        /// Shows the waiting animation without awaiting it, stops any previous video, then creates
        /// a new VLC player from the GlobalVariables.LIB_VLC directory and plays the URL. Any
        /// failure is logged and the error panel shown.
        /// </summary>
        public async Task IniciarVlcAsync(string rtsp)
        {
            IniciarGifAguarde();
            await StopVideo();


            try
            {
                string[] options = new[] {
                    "--no-gnutls"
                };


                // Set the size of the video output window (optional)
                vcFoto.Width = double.NaN; // Auto width
                // With Width and Height set to NaN, layout sizes the player again, so
                // ArrumaTamanhoVLC measures the new stream and not the previous zoomed size.
                vcFoto.Height = double.NaN; // Auto height

                var path = new DirectoryInfo(GlobalVariables.LIB_VLC);

                vcFoto.SourceProvider.CreatePlayer(path, options);
                // Called on the fresh provider before any handler is attached or playback starts.
                VlcCallbacksProtegidos.Proteger(vcFoto.SourceProvider);

                // Both handlers are attached before Play, so the first VideoOutChanged of this
                // stream cannot be missed.
                vcFoto.SourceProvider.MediaPlayer.VideoOutChanged += MediaPlayer_VideoOutChangedAsync;
                vcFoto.SourceProvider.MediaPlayer.EncounteredError += MediaPlayer_EncounteredError;
                vcFoto.SourceProvider.MediaPlayer.Play(rtsp);
            }
            catch (Exception ex)
            {
                LogManager.Add(null,
                    LogTipo.ERROR, "Erro ao iniciar VLC: " + ex.Message + " ----- " + ex.StackTrace);
                FinalizarGifAguarde();
                vcFoto.Visibility = Visibility.Collapsed;
                MostrarErro();
            }
        }



        /// <summary>
        /// Writes the native snapshot straight to the path and returns VLC's own success flag;
        /// exceptions become false.
        /// </summary>
        public bool RegistrarImagemVLC(string caminhoImagem)
        {
            try
            {
                return vcFoto.SourceProvider.MediaPlayer.TakeSnapshot(new FileInfo(caminhoImagem));
            }
            catch (Exception ex)
            {
                LogManager.Add(null,
                    LogTipo.ERROR, "Erro do vlc durante o metodo capturar imagem" + ex.Message + " ----- " + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Clears cameraVLCAjustado so the next stream is sized again. The player is read and its
        /// handlers detached on the UI thread, which keeps late VLC events away from this control.
        /// Stop runs on the thread pool, leaving the UI thread free, and Dispose runs back on the
        /// UI thread. A failing Stop is logged and Dispose is still attempted. With no player at
        /// all, nothing is stopped or disposed.
        /// </summary>
        public async Task EncerrarVlcAtualAsync()
        {
            cameraVLCAjustado = false;
            Vlc.DotNet.Core.VlcMediaPlayer mediaPlayer = null;

            await RunOnUiAsync(() =>
            {
                mediaPlayer = vcFoto?.SourceProvider?.MediaPlayer;
                if (mediaPlayer == null)
                    return;

                mediaPlayer.VideoOutChanged -= MediaPlayer_VideoOutChangedAsync;
                mediaPlayer.EncounteredError -= MediaPlayer_EncounteredError;
            });

            if (mediaPlayer == null)
                return;

            try
            {
                await Task.Run(() => mediaPlayer.Stop());
            }
            catch (Exception ex)
            {
                LogManager.Add(null,
                    LogTipo.ERROR, "Erro ao executar Stop do VLC: " + ex.Message + " ------- " + ex.StackTrace);
            }

            await RunOnUiAsync(() =>
            {
                try
                {
                    vcFoto?.SourceProvider?.Dispose();
                }
                catch (Exception ex)
                {
                    LogManager.Add(null,
                        LogTipo.ERROR, "Erro ao executar Dispose do VLC: " + ex.Message + " ------- " + ex.StackTrace);
                }
            });
        }




        /// <summary>
        /// VLC raises this on its own thread. ArrumaTamanhoVLC marshals itself to the UI thread.
        /// The rest runs only the first time per stream, because temVideo stays true until
        /// StopVideo.
        /// </summary>
        private async void MediaPlayer_VideoOutChangedAsync(object sender, VlcMediaPlayerVideoOutChangedEventArgs e)
        {
            try
            {
                ArrumaTamanhoVLC();

                // Setting temVideo may enable the slider and, through MostrarMascara, add the crop
                // adorner before the block below measures the video.
                if (!temVideo)
                {
                    temVideo = true;
                    Dispatcher.Invoke(() =>
                    {
                        // Provisional aspect taken from the container; the snapshot call below
                        // replaces it with the stream's real one when it succeeds.
                        if (vcFoto.ActualWidth > 0 && vcFoto.ActualHeight > 0)
                        {
                            _videoAspect = vcFoto.ActualWidth / vcFoto.ActualHeight;
                        }
                        vcFoto.Visibility = Visibility.Visible;
                        gifAguarde.Visibility = Visibility.Collapsed;
                        SpBoasVindas.Visibility = Visibility.Collapsed;
                        imFoto.Visibility = Visibility.Collapsed;

                        UpdateVideoAspectFromNativeSnapshotOnce();

                        // Only a real aspect is worth realigning for. The normalized crop is read
                        // after the bounds update is queued, so it still uses the old bounds and
                        // is reapplied onto the new ones.
                        if (_aspectReady)
                        {
                            AtualizarVideoBounds();
                            ApplyNormalizedCrop(GetNormalizedCrop());
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(null,
                    LogTipo.ERROR, "Erro do vlc durante evento MediaPlayer_VideoOutChanged: " + ex.Message + " ----- " + ex.StackTrace);
            }
        }

        private void MediaPlayer_EncounteredError(object sender, VlcMediaPlayerEncounteredErrorEventArgs e)
        {
            // VLC can report errors while still playing, for example on a damaged packet. Those
            // are ignored, and only a player that has stopped shows the error panel.
            if (vcFoto?.SourceProvider?.MediaPlayer != null &&
                vcFoto.SourceProvider.MediaPlayer.IsPlaying())
            {
                return;
            }

            MostrarErro();
        }




        private bool RegistrarImagemVLC_CortandoOriginal(string destinoFinal)
        {
            // A random temp PNG name keeps concurrent snapshots from overwriting each other; the
            // finally block deletes it on every exit, including the early false returns.
            var tempFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".png");
            try
            {
                vcFoto.SourceProvider.MediaPlayer.TakeSnapshot(new FileInfo(tempFile));

                using (var bmp = (Bitmap)System.Drawing.Image.FromFile(tempFile))
                {
                    // An empty or missing crop gives W or H of 0, and nothing is saved.
                    var n = GetNormalizedCrop();
                    if (n.W <= 0 || n.H <= 0) return false;

                    // The visible area is taken as the central 1/scale of the snapshot. Example:
                    // 1920x1080 at zoom 2 gives uiW 960, uiH 540 and an offset of (480, 270).
                    double scaleUi = Math.Max(1.0, ScaleZoom);
                    double uiW = bmp.Width / scaleUi;
                    double uiH = bmp.Height / scaleUi;

                    double offsetX = (bmp.Width - uiW) / 2.0;
                    double offsetY = (bmp.Height - uiH) / 2.0;

                    // Continuing the example, a crop of X 0.1, Y 0.1, W 0.5, H 0.5 becomes x 576,
                    // y 324, w 480, h 270 in snapshot pixels.
                    int x = (int)Math.Round(offsetX + n.X * uiW);
                    int y = (int)Math.Round(offsetY + n.Y * uiH);
                    int w = (int)Math.Round(n.W * uiW);
                    int h = (int)Math.Round(n.H * uiH);

                    // Clamping keeps the rectangle inside the bitmap, since Bitmap.Clone throws
                    // when the rectangle reaches outside it.
                    if (x < 0) x = 0;
                    if (y < 0) y = 0;
                    if (x + w > bmp.Width) w = bmp.Width - x;
                    if (y + h > bmp.Height) h = bmp.Height - y;
                    if (w <= 0 || h <= 0) return false;

                    using (var cropped = bmp.Clone(new Rectangle(x, y, w, h), bmp.PixelFormat))
                    {
                        byte[] imageData;
                        using (var ms = new MemoryStream())
                        {
                            cropped.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                            imageData = ms.ToArray();
                        }
                        // The crop is JPEG-encoded in memory and handed to
                        // GaleriaRepository.WriteAndGetPathImage with the destination path.
                        GaleriaRepository.WriteAndGetPathImage(destinoFinal, imageData);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs after the using block has disposed the bitmap; Image.FromFile keeps the
                // file locked until then.
                try { File.Delete(tempFile); } catch { }
            }
        }


        public void SetScaleZoom(double newScale)
        {
            // Zero or negative scales, or a call while no video is shown, leave both the size and
            // ScaleZoom unchanged.
            if (newScale <= 0 || !temVideo)
                return;

            // Capture normalized crop in video coords (0..1)
            var normalized = GetNormalizedCrop();

            // Apply zoom via layout (no ScaleTransform)
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Height is preferred over width. Example: baseHeight 427 at scale 1.5 gives
                // 640.5. With both bases at zero, only ScaleZoom is stored.
                if (baseHeight > 0)
                {
                    vcFoto.Height = baseHeight * newScale;
                }
                else if (baseWidth > 0)
                {
                    vcFoto.Width = baseWidth * newScale;
                }
            });

            // The crop read before resizing is reapplied after the Render-priority bounds update,
            // so the selection keeps covering the same part of the video after the zoom.
            ScaleZoom = newScale;

            // Recompute bounds/View rect and reapply normalized crop next layout pass
            Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
            {
                AtualizarVideoBounds();
                ApplyNormalizedCrop(normalized);
            }));
        }




        /// <summary>
        /// A missing moniker shows the USB error without touching the device. Otherwise it waits up
        /// to 5000 ms for a first frame. A timeout, device error or exception stops the video,
        /// releasing the device, and shows the same error.
        /// </summary>
        public async Task IniciarVideoUSB(CameraItem cam)
        {
            IniciarGifAguarde();
            await StopVideo();

            if (string.IsNullOrEmpty(cam.MonikerString))
            {
                FinalizarGifAguarde();
                MostrarErro("Não foi possível acessar a câmera. Ela pode estar sendo utilizada por outro programa. Feche os outros aplicativos ou reconecte a câmera USB e tente novamente.", "usb");
                return;
            }

            bool sucesso;
            try
            {
                sucesso = await IniciarECapturarPrimeiroFrame(cam, 5000);
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.STATUS, "Câmera USB indisponível: " + ex.Message);
                sucesso = false;
            }

            if (!sucesso)
            {
                await StopVideo();
                FinalizarGifAguarde();
                MostrarErro("Não foi possível acessar a câmera. Ela pode estar sendo utilizada por outro programa. Feche os outros aplicativos ou reconecte a câmera USB e tente novamente.", "usb");
            }
        }

        /// <summary>
        /// The TaskCompletionSource is completed by the first frame (true) or by a device error
        /// (false). TrySetResult makes any later event harmless. FinalFrame_NewFrame stays attached
        /// and drives the preview from then on.
        /// </summary>
        private async Task<bool> IniciarECapturarPrimeiroFrame(CameraItem cam, int timeoutMs)
        {
            var device = ObterOuCriarDeviceUSB(cam.MonikerString);

            var tcs = new TaskCompletionSource<bool>();
            VideoSourceErrorEventHandler onError = (s, ev) =>
            {
                LogManager.Add(null, LogTipo.STATUS, "RTSP USB, erro reportado pelo videoCaptureDevice: " + ev.Description);
                tcs.TrySetResult(false);
            };
            // Declared before it is assigned so the lambda can remove itself from NewFrame after
            // the first frame.
            NewFrameEventHandler onFirstFrame = null;
            onFirstFrame = (s, e) =>
            {
                device.NewFrame -= onFirstFrame;
                tcs.TrySetResult(true);
            };

            device.VideoSourceError += onError;
            device.NewFrame += onFirstFrame;
            device.NewFrame += FinalFrame_NewFrame;
            // Stored before Start, so StopUSBVideo can still stop the device if the wait below
            // times out.
            videoCaptureDevice = device;

            try
            {
                device.Start();
            }
            catch (Exception ex)
            {
                // A cached device that fails to start is detached and dropped from the cache, and
                // a freshly built one is started once. If that one also throws, the exception goes
                // to IniciarVideoUSB.
                device.NewFrame -= onFirstFrame;
                device.NewFrame -= FinalFrame_NewFrame;
                device.VideoSourceError -= onError;
                DescartarDeviceUSBDoCache(cam.MonikerString);

                LogManager.Add(null, LogTipo.STATUS, "Falha ao iniciar device USB cacheado, recriando: " + ex.Message);

                device = ObterOuCriarDeviceUSB(cam.MonikerString);
                device.VideoSourceError += onError;
                device.NewFrame += onFirstFrame;
                device.NewFrame += FinalFrame_NewFrame;
                videoCaptureDevice = device;
                device.Start();
            }

            // Only the one-off handlers are removed after the wait. On timeout the result is
            // false, even though the device may still be running, until the caller's StopVideo
            // stops it.
            var timeoutTask = Task.Delay(timeoutMs);
            var completed = await Task.WhenAny(tcs.Task, timeoutTask);

            device.NewFrame -= onFirstFrame;
            device.VideoSourceError -= onError;

            return completed == tcs.Task ? await tcs.Task : false;
        }

        /// <summary>
        /// One lock and cache shared by every instance, keyed by the device moniker, so the same
        /// camera object is reused across starts and controls.
        /// </summary>
        private static readonly object _usbDeviceCacheLock = new object();
        private static readonly Dictionary<string, VideoCaptureDevice> _usbDeviceCache
            = new Dictionary<string, VideoCaptureDevice>();

        /// <summary>
        /// Returns a cached device as it is, whatever its state. A new device gets the largest
        /// frame size within 1280x720, or the smallest available size if none fits. Among
        /// capabilities of that size it takes the lowest frame rate of at least 10, else the lowest
        /// of all. Example: 1920x1080@30, 1280x720@30, 1280x720@15 and 640x480@30 select 1280x720
        /// at 15.
        /// </summary>
        private static VideoCaptureDevice ObterOuCriarDeviceUSB(string monikerString)
        {
            lock (_usbDeviceCacheLock)
            {
                VideoCaptureDevice cached;
                if (_usbDeviceCache.TryGetValue(monikerString, out cached))
                {
                    return cached;
                }

                var novo = new VideoCaptureDevice(monikerString);

                var melhorResolucao = novo.VideoCapabilities
                    .Where(x => x.FrameSize.Width <= 1280 && x.FrameSize.Height <= 720)
                    .OrderByDescending(x => x.FrameSize.Width * x.FrameSize.Height)
                    .Select(x => x.FrameSize)
                    .FirstOrDefault();

                // A 0x0 size comes from FirstOrDefault finding nothing; with no capabilities at
                // all, VideoResolution ends up null.
                if (melhorResolucao == default(System.Drawing.Size))
                {
                    melhorResolucao = novo.VideoCapabilities
                        .OrderBy(x => x.FrameSize.Width * x.FrameSize.Height)
                        .Select(x => x.FrameSize)
                        .FirstOrDefault();
                }

                novo.VideoResolution = novo.VideoCapabilities
                    .Where(x => x.FrameSize == melhorResolucao)
                    .OrderBy(x => x.AverageFrameRate)
                    .FirstOrDefault(x => x.AverageFrameRate >= 10)
                    ?? novo.VideoCapabilities.Where(x => x.FrameSize == melhorResolucao).OrderBy(x => x.AverageFrameRate).FirstOrDefault();

                _usbDeviceCache[monikerString] = novo;
                return novo;
            }
        }

        /// <summary>
        /// Only forgets the entry; the device itself is not stopped or disposed here.
        /// </summary>
        private static void DescartarDeviceUSBDoCache(string monikerString)
        {
            lock (_usbDeviceCacheLock)
            {
                _usbDeviceCache.Remove(monikerString);
            }
        }

        /// <summary>
        /// The field is taken and nulled first. The frame handler is removed before stopping, so no
        /// further preview updates are queued. SignalToStop is given 3000 ms to finish on its own
        /// before Stop is called. Everything runs on the thread pool. Afterwards the cached frame
        /// and pixel buffer are released under their locks, while the device stays in the static
        /// cache for reuse.
        /// </summary>
        private async Task StopUSBVideo()
        {
            var deviceAtual = videoCaptureDevice;
            videoCaptureDevice = null;
            cameraUSBAjustada = false;

            if (deviceAtual != null)
            {
                await Task.Run(() =>
                {
                    try
                    {
                        deviceAtual.NewFrame -= FinalFrame_NewFrame;

                        if (deviceAtual.IsRunning)
                        {
                            deviceAtual.SignalToStop();

                            var waitTask = Task.Run(() =>
                            {
                                try { deviceAtual.WaitForStop(); } catch { }
                            });

                            if (!waitTask.Wait(3000))
                            {
                                try { deviceAtual.Stop(); } catch { }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.Add(null,
                            LogTipo.ERROR, "Erro ao encerrar video USB: " + ex.Message + " ------- " + ex.StackTrace);
                    }
                });
            }

            lock (_usbLock)
            {
                _lastUsbFrame?.Dispose();
                _lastUsbFrame = null;
            }

            lock (_pixelBufferLock)
            {
                _pixelBuffer = null;
            }
        }

        /// <summary>
        /// _usbLock guards _lastUsbFrame between the capture thread and
        /// RegistrarImagemUSB_CortandoOriginal; _pixelBufferLock guards _pixelBuffer between the
        /// capture thread and the UI-thread copy.
        /// </summary>
        private readonly object _usbLock = new object();
        private readonly object _pixelBufferLock = new object();

        /// <summary>
        /// Saves what imFoto shows, which is the full throttled preview frame, as JPEG. Returns
        /// false when no frame has arrived yet. The converted bitmap is disposed even if saving
        /// throws.
        /// </summary>
        public bool RegistrarImagemUSB(string caminhoImagem)
        {
            var bitmapImage = imFoto.Source as BitmapSource;

            if (bitmapImage == null)
            {
                return false;
            }

            var windowsImage = ImageUtils.BitmapImageToBitmap(bitmapImage);
            try
            {
                using (Bitmap image = new Bitmap(windowsImage))
                {
                    image.Save(caminhoImagem, System.Drawing.Imaging.ImageFormat.Jpeg);
                }
            }
            finally
            {
                windowsImage.Dispose();
            }

            return true;
        }

        /// <summary>
        /// The last full-resolution frame is cloned under the lock, so the capture thread can
        /// replace it while the crop is worked out. The adorner rectangle and the imFoto rectangle
        /// are both taken in RTSPcomponente coordinates and mapped to frame pixels according to
        /// imFoto.Stretch. A zero-size result returns false.
        /// </summary>
        public bool RegistrarImagemUSB_CortandoOriginal(string caminho)
        {
            Bitmap frameOriginal = null;
            lock (_usbLock)
            {
                if (_lastUsbFrame == null)
                    return false;

                frameOriginal = (Bitmap)_lastUsbFrame.Clone();
            }

            try
            {
                // 1) pega a posição/tamanho do crop na UI
                var ui = cropAdorner?.ClippingRectangle ?? new Rect(0, 0, 0, 0);

                // 2) rect do img na janela/host (MUITO importante ser na mesma base do ClipRect)
                var trUi = imFoto.TransformToVisual(RTSPcomponente).Transform(new System.Windows.Point(0, 0));
                // The image rectangle must be in the same coordinate space as ClippingRectangle,
                // otherwise the offsets used by MapUiToSource_ForImageControl would be wrong.
                var imgRectInHost = new Rect(trUi.X, trUi.Y, imFoto.ActualWidth, imFoto.ActualHeight);

                // 3) mapeia UI -> pixels (usa o modo real do Stretch do controle)
                var normalized = MapUiToSource_ForImageControl(
                    ui,
                    imgRectInHost,
                    new Size(frameOriginal.Width, frameOriginal.Height),
                    imFoto.Stretch
                );

                if (normalized.Width <= 0 || normalized.Height <= 0)
                    return false;

                var cropRectSys = new Rectangle(normalized.X, normalized.Y, normalized.Width, normalized.Height);

                using (var cropped = frameOriginal.Clone(cropRectSys, frameOriginal.PixelFormat))
                {
                    cropped.Save(caminho, System.Drawing.Imaging.ImageFormat.Jpeg);
                }

                return true;
            }
            finally
            {
                frameOriginal?.Dispose();
            }
        }

        /// <summary>
        /// Uses 96 dpi and Bgr24, the same surface FinalFrame_NewFrame creates, so its pixel copy
        /// fits.
        /// </summary>
        private void InicializarWriteableBitmap(int width, int height)
        {
            _writeableBitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgr24, null);
            imFoto.Source = _writeableBitmap;
        }
        /// <summary>
        /// _lastCropPreviewUpdate and _cropPreviewPendente throttle CropChanged; _lastPreviewUpdate
        /// throttles the USB preview in FinalFrame_NewFrame.
        /// </summary>
        private DateTime _lastCropPreviewUpdate = DateTime.MinValue;
        private bool _cropPreviewPendente;
        private DateTime _lastPreviewUpdate = DateTime.MinValue;
        /// <summary>
        /// Runs on the capture thread. Two independent 66 ms throttles, about 15 per second, apply:
        /// one keeps a full-resolution clone for cropped saves, the other copies pixels for the
        /// preview. A frame that comes within 66 ms of the last preview is not shown.
        /// </summary>
        private void FinalFrame_NewFrame(object sender, NewFrameEventArgs e)
        {
            if ((DateTime.Now - _lastCaptureFrameUpdate).TotalMilliseconds >= 66)
            {
                _lastCaptureFrameUpdate = DateTime.Now;
                lock (_usbLock)
                {
                    // A clone is stored so the kept frame is independent of e.Frame. The previous
                    // clone is disposed in the same lock, so a saver never sees it half replaced.
                    var clone = (Bitmap)e.Frame.Clone();
                    _lastUsbFrame?.Dispose();
                    _lastUsbFrame = clone;
                }
            }

            if ((DateTime.Now - _lastPreviewUpdate).TotalMilliseconds < 66)
                return;

            _lastPreviewUpdate = DateTime.Now;

            var bitmapOriginal = e.Frame;

            int width = bitmapOriginal.Width;
            int height = bitmapOriginal.Height;

            // 1) Lock + copia crua
            var bitmapData = bitmapOriginal.LockBits(
                new Rectangle(0, 0, width, height),
                System.Drawing.Imaging.ImageLockMode.ReadOnly,
                System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            // GDI+ pads each row to a multiple of 4 bytes. A 641-pixel row is 1923 bytes, padded
            // to 1924, and the buffer holds 1924 * height bytes.
            int stride = Math.Abs(bitmapData.Stride);
            int bufferSize = stride * height;

            lock (_pixelBufferLock)
            {
                // The buffer is reused while the frame size stays the same, which avoids one
                // allocation per frame.
                if (_pixelBuffer == null || _pixelBuffer.Length != bufferSize)
                {
                    _pixelBuffer = new byte[bufferSize];
                }

                // copia os pixels prontos
                Marshal.Copy(bitmapData.Scan0, _pixelBuffer, 0, bufferSize);
            }

            // Unlocked only after the copy, so the bytes come from the frame as it was during
            // LockBits.
            bitmapOriginal.UnlockBits(bitmapData);

            // 2) Agora só atualizar o WriteableBitmap na UI
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Format24bppRgb stores bytes in blue-green-red order, which is what Bgr24
                // expects, so the buffer is written without conversion.
                if (_writeableBitmap == null || _writeableBitmap.PixelWidth != width || _writeableBitmap.PixelHeight != height)
                {
                    _writeableBitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgr24, null);
                    imFoto.Source = _writeableBitmap;
                }

                lock (_pixelBufferLock)
                {
                    if (_pixelBuffer != null)
                    {
                        _writeableBitmap.Lock();
                        _writeableBitmap.WritePixels(
                            new Int32Rect(0, 0, width, height),
                            _pixelBuffer,
                            stride,
                            0);
                        _writeableBitmap.Unlock();
                    }
                }

                // On the first frame the preview becomes visible. temVideo turns true, and for USB
                // the setter disables the slider and shows the mask.
                if (!cameraUSBAjustada)
                {
                    imFoto.Visibility = Visibility.Visible;
                    temVideo = true;
                    cameraUSBAjustada = true;
                }
            }));
        }



        /// <summary>
        /// Time the last full-resolution clone was stored; separate from _lastPreviewUpdate so
        /// saving and preview throttle on their own.
        /// </summary>
        private DateTime _lastCaptureFrameUpdate = DateTime.MinValue;
        private Bitmap? _lastUsbFrame;
        private byte[]? _pixelBuffer;




        #region Crop



        /// <summary>
        /// Replaced on each AddCropToElement and nulled only by LiberarRecursosAsync; after
        /// TratarCrop(false) the removed adorner is still referenced here.
        /// </summary>
        public CroppingAdorner? cropAdorner;

        public void TratarCrop(bool ativo)
        {
            // The current adorner is always removed first, so turning the crop on again never
            // stacks two adorners on the same element.
            if (_currentElement != null)
            {
                var layer = AdornerLayer.GetAdornerLayer(_currentElement);
                if (layer != null && cropAdorner != null)
                {
                    layer.Remove(cropAdorner);
                }
            }

            // True adds a new adorner on BdRtspComponente; false only resets _cropAjustado, so
            // CropAdonerAtivo fires again for the next session.
            if (ativo)
            {
                AddCropToElement(BdRtspComponente);
            }
            else
            {
                _cropAjustado = false;
            }
        }

        /// <summary>
        /// Element the adorner was added to; TratarCrop and LiberarRecursosAsync use it to find the
        /// layer to remove from.
        /// </summary>
        private FrameworkElement _currentElement;



        private void AddCropToElement(FrameworkElement element)
        {
            // Provisional selection inset 5% on each side. Example: a 400x300 element gives (20,
            // 15, 360, 270). AtualizarVideoBounds later resets it to the video area when the clip
            // is empty.
            Rect defaultCropping = new Rect(element.ActualWidth * 0.05, element.ActualHeight * 0.05, element.ActualWidth * 0.90, element.ActualHeight * 0.90);

            // Get the AdornerLayer of the selected element
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(element);

            // Add the adorner
            cropAdorner = new CroppingAdorner(element, defaultCropping);


            // Attach your event handler
            cropAdorner.CropChanged += CropChanged;
            // The mask image is drawn by the adorner with UniformToFill, and the outside area is
            // dimmed with black at alpha 150 of 255.
            cropAdorner.MaskSource = imMascara.Source;
            cropAdorner.MaskOpacity = 1;
            cropAdorner.MaskStretch = Stretch.UniformToFill;
            cropAdorner.IsMaskVisible = true;
            Color background = Color.FromArgb(150, 0, 0, 0);
            cropAdorner.Fill = new System.Windows.Media.SolidColorBrush(background);
            layer.Add(cropAdorner);

            _currentElement = element;

            // Queued at Loaded priority, so the bounds are computed after the new adorner has been
            // laid out.
            Dispatcher.BeginInvoke(
            DispatcherPriority.Loaded,
            new Action(AtualizarVideoBounds));
        }



        /// <summary>
        /// Limits preview rebuilds to one per 66 ms. A change inside that window schedules a single
        /// retry 66 ms later on the dispatcher, and the flag keeps extra changes from queueing
        /// more. The retry is skipped if the adorner is gone by then.
        /// </summary>
        private void CropChanged(object sender, RoutedEventArgs e)
        {
            // Throttle preview updates to ~15 FPS
            if ((DateTime.Now - _lastCropPreviewUpdate).TotalMilliseconds < 66)
            {
                if (!_cropPreviewPendente)
                {
                    _cropPreviewPendente = true;
                    Task.Delay(66).ContinueWith(_ => Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _cropPreviewPendente = false;
                        if (cropAdorner != null)
                            CropChanged(sender, e);
                    })));
                }
                return;
            }
            _lastCropPreviewUpdate = DateTime.Now;

            // The preview is frozen when possible, making it read-only so NovaFotoPreview
            // subscribers can hold it.
            BitmapSource preview = cropAdorner.BpsCrop();
            if (preview != null && preview.CanFreeze)
                preview.Freeze();

            imFotoCrop.Source = null;
            imFotoCrop.Source = preview;

            if (temVideo)
            {
                NovaFotoPreview?.Invoke(imFotoCrop);
            }
        }

        /// <summary>
        /// Crop stored as fractions of VideoBounds, so it can be reapplied after the video
        /// rectangle moves or changes size; all zero when there is no adorner or no bounds.
        /// </summary>
        public struct NormalizedCrop
        {
            public double X; // 0..1
            public double Y; // 0..1
            public double W; // 0..1
            public double H; // 0..1
        }


        /// <summary>
        /// Skipped without an adorner or video, and while the user is dragging, so the crop does
        /// not jump mid-gesture. The work is deferred to Render priority so ActualWidth and
        /// ActualHeight are current. It computes where the picture sits in the host: vcFoto's
        /// offset plus the letterboxed view rect, clipped to the host.
        /// </summary>
        private void AtualizarVideoBounds()
        {
            if (cropAdorner == null || !temVideo) return;

            if (cropAdorner.IsUserInteracting)
                return;

            Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
            {
                if (cropAdorner == null) return;
                if (vcFoto.ActualWidth <= 0 || vcFoto.ActualHeight <= 0) return;

                var host = (FrameworkElement)cropAdorner.AdornedElement;
                if (host.ActualWidth <= 0 || host.ActualHeight <= 0) return;

                // layout do vcFoto dentro do host (mesmo sistema do host)
                var trVc = vcFoto
                    .TransformToVisual(host)
                    .Transform(new System.Windows.Point(0, 0));

                // Logged at INFO on every realignment.
                LogManager.Add(null, LogTipo.INFO,
                    string.Format("Bounds: vcFoto={0}x{1} aspect={2} ready={3}",
                        vcFoto.ActualWidth, vcFoto.ActualHeight, _videoAspect, _aspectReady));

                // Example: vcFoto 400x400 at (10, 0) in the host with aspect 16/9 gives a view
                // rect of (0, 87.5, 400, 225), so the video bounds become (10, 87.5, 400, 225).
                var videoViewRect = GetVideoViewRect(
                    new Size(vcFoto.ActualWidth, vcFoto.ActualHeight),
                    _videoAspect
                );

                if (videoViewRect.IsEmpty)
                    return;

                // posição efetiva do vídeo dentro do host
                double actualX = trVc.X + videoViewRect.X;
                double actualY = trVc.Y + videoViewRect.Y;

                // clamp estrutural no host:
                // não pode sair da área do adorner
                var availableHostArea = new Rect(
                    0,
                    0,
                    host.RenderSize.Width,
                    host.RenderSize.Height
                );

                Rect actualRect = new Rect(
                    actualX,
                    actualY,
                    videoViewRect.Width,
                    videoViewRect.Height
                );

                // Keeps the bounds inside the host, since parts of a zoomed player can lie outside
                // it.
                actualRect = Rect.Intersect(actualRect, availableHostArea);

                // evita NaN / tamanho inválido
                if (actualRect.IsEmpty ||
                    actualRect.Width <= 0 ||
                    actualRect.Height <= 0)
                {
                    return;
                }

                cropAdorner.VideoBounds = actualRect;

                // Recorded only once per stream, and only before the native aspect is known.
                if (_videoBoundsBase.Width <= 0 || _videoBoundsBase.Height <= 0)
                {
                    if (!_aspectReady)
                        _videoBoundsBase = actualRect;
                }

                // A crop with no area gets a fresh 5% inset inside the video; an existing one is
                // passed to the adorner's ReprojectCrop against the new bounds.
                if (cropAdorner.ClippingRectangle.Width <= 0 || cropAdorner.ClippingRectangle.Height <= 0)
                {
                    cropAdorner.SetInitialCrop(new Rect(
                        actualRect.Left + actualRect.Width * 0.05,
                        actualRect.Top + actualRect.Height * 0.05,
                        actualRect.Width * 0.90,
                        actualRect.Height * 0.90));
                }
                else
                {
                    cropAdorner.ReprojectCrop();
                }

                if (!_cropAjustado)
                {
                    CropAdonerAtivo?.Invoke(true);
                    _cropAjustado = true;
                }
            }));
        }






        /// <summary>
        /// Example: VideoBounds (10, 87.5, 400, 225) and clip (50, 110, 200, 112.5) give X 0.1, Y
        /// 0.1, W 0.5, H 0.5.
        /// </summary>
        public NormalizedCrop GetNormalizedCrop()
        {
            if (cropAdorner == null) return new NormalizedCrop();

            var clip = cropAdorner.ClippingRectangle;
            var vb = cropAdorner.VideoBounds;

            if (vb.Width <= 0 || vb.Height <= 0) return new NormalizedCrop();

            return new NormalizedCrop
            {
                X = (clip.Left - vb.Left) / vb.Width,
                Y = (clip.Top - vb.Top) / vb.Height,
                W = clip.Width / vb.Width,
                H = clip.Height / vb.Height
            };
        }

        /// <summary>
        /// Inverse of GetNormalizedCrop on the current VideoBounds. An all-zero struct yields a
        /// zero-size rectangle at the bounds' top-left corner.
        /// </summary>
        public void ApplyNormalizedCrop(NormalizedCrop n)
        {
            if (cropAdorner == null) return;

            var vb = cropAdorner.VideoBounds;
            if (vb.Width <= 0 || vb.Height <= 0) return;

            var newClip = new Rect(
                vb.Left + n.X * vb.Width,
                vb.Top + n.Y * vb.Height,
                n.W * vb.Width,
                n.H * vb.Height
            );

            cropAdorner.SetInitialCrop(newClip);
        }


        /// <summary>
        /// Reads the stream's true size from a temp PNG snapshot. For example, 1920x1080 gives
        /// 1.777…. Any failure is swallowed and the container-based aspect stays. The temp file is
        /// deleted on every path.
        /// </summary>
        private void UpdateVideoAspectFromNativeSnapshotOnce()
        {
            // evita rodar repetido
            if (_aspectReady) return;

            // usa snapshot nativo pra obter W/H real da fonte
            var tempFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".png");
            try
            {
                vcFoto.SourceProvider.MediaPlayer.TakeSnapshot(new FileInfo(tempFile));

                using (var bmp = (Bitmap)System.Drawing.Image.FromFile(tempFile))
                {
                    if (bmp.Width > 0 && bmp.Height > 0)
                    {
                        _videoAspect = (double)bmp.Width / bmp.Height;
                        _aspectReady = true;
                    }
                }
            }
            catch
            {
                // se der erro, não força aspect; fica no seu ArrumaTamanhoVLC por container
            }
            finally
            {
                try { File.Delete(tempFile); } catch { }
            }
        }




        /// <summary>
        /// Libera recursos de transmissão, eventos de UI/VLC e referências do componente.
        /// </summary>
        public async Task LiberarRecursosAsync()
        {
            // External subscribers are cleared first, so StopVideo's temVideo change raises no
            // SliderAtivo to them. The adorner is detached and nulled before StopVideo, leaving
            // StopVideo's TratarCrop nothing to remove. Errors are logged and not rethrown.
            try
            {
                // 1) Remove event handlers externos (limpeza antecipada)
                RetornoImagem = null;
                NovaFotoPreview = null;
                SliderAtivo = null;
                CropAdonerAtivo = null;

                // 2) Remove eventos e tira adorner de crop da árvore visual
                if (cropAdorner != null)
                {
                    cropAdorner.CropChanged -= CropChanged;

                    if (_currentElement != null)
                    {
                        var layer = AdornerLayer.GetAdornerLayer(_currentElement);
                        if (layer != null)
                            layer.Remove(cropAdorner);
                    }

                    cropAdorner = null;
                }

                _currentElement = null;

                // 3) Encerra USB e VLC via API pública já existente
                await StopVideo();
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.ERROR,
                    "Erro ao liberar RtspComponente: " + ex.Message + " ------- " + ex.StackTrace);
            }
        }




        private Task RunOnUiAsync(Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            // On the UI thread the action runs inline and returns a completed task, so an
            // exception reaches the caller directly. Elsewhere it is queued at the given priority,
            // and its exception surfaces when the task is awaited.
            if (Dispatcher.CheckAccess())
            {
                action();
                return Task.CompletedTask;
            }

            return Dispatcher.InvokeAsync(action, priority).Task;
        }

        /// <summary>
        /// Returns where content of the given aspect appears when fitted uniformly and centred in
        /// the container; Rect.Empty for any zero or negative input.
        /// </summary>
        private Rect GetVideoViewRect(Size containerSize, double videoAspect)
        {
            if (containerSize.Width <= 0 || containerSize.Height <= 0 || videoAspect <= 0)
            {
                return System.Windows.Rect.Empty;
            }

            var containerAspect = containerSize.Width / containerSize.Height;

            // Wider than the container gives bars above and below. Example: a 400x400 container
            // with aspect 16/9 gives height 225 at y 87.5.
            if (videoAspect > containerAspect)
            {
                var contentHeight = containerSize.Width / videoAspect;
                var offsetY = (containerSize.Height - contentHeight) / 2.0;
                return new Rect(0, offsetY, containerSize.Width, contentHeight);
            }

            // Narrower content gives bars left and right. Example: a 400x300 container with aspect
            // 1.0 gives width 300 at x 50.
            var contentWidth = containerSize.Height * videoAspect;
            var offsetX = (containerSize.Width - contentWidth) / 2.0;
            return new Rect(offsetX, 0, contentWidth, containerSize.Height);
        }



        /// Converte um retângulo desenhado em coordenadas da UI (no mesmo sistema do host "RTSPcomponente")
        /// para um retângulo em coordenadas da ORIGEM (pixel da imagem/source),
        /// respeitando os modos: Stretch.None, Stretch.Fill, Stretch.Uniform, Stretch.UniformToFill.
        public static System.Windows.Int32Rect MapUiToSource_ForImageControl(
    System.Windows.Rect uiRectInHost,
    System.Windows.Rect controlRectInHost,
    System.Windows.Size sourceSize,
    System.Windows.Media.Stretch stretch
)
        {
            // Controle do Image (tela)
            double CTRL_X = controlRectInHost.X;
            double CTRL_Y = controlRectInHost.Y;
            double CTRL_W = controlRectInHost.Width;
            double CTRL_H = controlRectInHost.Height;

            // Tamanho da fonte (pixels reais)
            double SRC_W = sourceSize.Width;
            double SRC_H = sourceSize.Height;

            // Any zero-size control or source returns an empty rectangle, which
            // RegistrarImagemUSB_CortandoOriginal treats as no crop.
            if (CTRL_W <= 0 || CTRL_H <= 0 || SRC_W <= 0 || SRC_H <= 0)
                return new System.Windows.Int32Rect(0, 0, 0, 0);

            // 1) UI -> coordenadas no CONTROLE
            double relLeft = (uiRectInHost.Left - CTRL_X) / CTRL_W;
            double relTop = (uiRectInHost.Top - CTRL_Y) / CTRL_H;
            double relRight = (uiRectInHost.Right - CTRL_X) / CTRL_W;
            double relBottom = (uiRectInHost.Bottom - CTRL_Y) / CTRL_H;

            // clamp
            relLeft = Math.Max(0, Math.Min(1, relLeft));
            relTop = Math.Max(0, Math.Min(1, relTop));
            relRight = Math.Max(0, Math.Min(1, relRight));
            relBottom = Math.Max(0, Math.Min(1, relBottom));

            // Ratios of control size to source size. Uniform uses the smaller one so the whole
            // image fits; UniformToFill uses the larger one so the control is filled.
            double scaleX_ctrlToSrc = CTRL_W / SRC_W;
            double scaleY_ctrlToSrc = CTRL_H / SRC_H;

            if (stretch == System.Windows.Media.Stretch.Uniform)
            {
                // escala uniforme -> imagem inteira dentro do controle (letterbox)
                double scale = Math.Min(scaleX_ctrlToSrc, scaleY_ctrlToSrc);

                // Example: control 400x300 with source 1920x1080 gives scale 0.2083, image 400x225
                // and offsetY 37.5. A UI point halfway down (150) maps to (150 - 37.5) / 0.2083 =
                // 540.
                double imgW = SRC_W * scale;
                double imgH = SRC_H * scale;

                double imgOffsetX = (CTRL_W - imgW) / 2.0;
                double imgOffsetY = (CTRL_H - imgH) / 2.0;

                // para source
                double left = (relLeft * CTRL_W - imgOffsetX) / scale;
                double top = (relTop * CTRL_H - imgOffsetY) / scale;
                double right = (relRight * CTRL_W - imgOffsetX) / scale;
                double bottom = (relBottom * CTRL_H - imgOffsetY) / scale;

                // The smaller edge is taken as the origin and the size is clamped to the remaining
                // source, so x + w never exceeds SRC_W.
                int x = (int)Math.Round(Math.Max(0, Math.Min(SRC_W, Math.Min(left, right))));
                int y = (int)Math.Round(Math.Max(0, Math.Min(SRC_H, Math.Min(top, bottom))));
                int w = (int)Math.Round(Math.Max(0, Math.Min(SRC_W - x, Math.Abs(right - left))));
                int h = (int)Math.Round(Math.Max(0, Math.Min(SRC_H - y, Math.Abs(bottom - top))));

                return new System.Windows.Int32Rect(x, y, w, h);
            }
            else if (stretch == System.Windows.Media.Stretch.UniformToFill)
            {
                // escala uniforme -> preenche controle (pode cortar a imagem)
                double scale = Math.Max(scaleX_ctrlToSrc, scaleY_ctrlToSrc);

                // dimensão da imagem "crua" dentro do controle
                double imgW = CTRL_W / scale;
                // Example: control 400x300 with source 1920x1080 gives scale 0.2778, a visible
                // source area of 1440x1080 and cropOffsetX 240, so the control's left edge maps to
                // source x 240.
                double imgH = CTRL_H / scale;

                // offset do recorte (quanto foi cortado)
                double cropOffsetX = (SRC_W - imgW) / 2.0;
                double cropOffsetY = (SRC_H - imgH) / 2.0;

                // para source (antes do crop)
                double left = (relLeft * CTRL_W / scale) + cropOffsetX;
                double top = (relTop * CTRL_H / scale) + cropOffsetY;
                double right = (relRight * CTRL_W / scale) + cropOffsetX;
                double bottom = (relBottom * CTRL_H / scale) + cropOffsetY;

                int x = (int)Math.Round(Math.Max(0, Math.Min(SRC_W, Math.Min(left, right))));
                int y = (int)Math.Round(Math.Max(0, Math.Min(SRC_H, Math.Min(top, bottom))));
                int w = (int)Math.Round(Math.Max(0, Math.Min(SRC_W - x, Math.Abs(right - left))));
                int h = (int)Math.Round(Math.Max(0, Math.Min(SRC_H - y, Math.Abs(bottom - top))));

                return new System.Windows.Int32Rect(x, y, w, h);
            }
            else
            {
                // Fill ou None -> escala não uniforme no controle
                // mapeamento direto proporcional (ignora aspect ratio)
                double left = relLeft * SRC_W;
                // Each edge maps by plain proportion. Example: relLeft 0.25 on a 1920-wide source
                // gives 480.
                double top = relTop * SRC_H;
                double right = relRight * SRC_W;
                double bottom = relBottom * SRC_H;

                int x = (int)Math.Round(Math.Max(0, Math.Min(SRC_W, Math.Min(left, right))));
                int y = (int)Math.Round(Math.Max(0, Math.Min(SRC_H, Math.Min(top, bottom))));
                int w = (int)Math.Round(Math.Max(0, Math.Min(SRC_W - x, Math.Abs(right - left))));
                int h = (int)Math.Round(Math.Max(0, Math.Min(SRC_H - y, Math.Abs(bottom - top))));

                return new System.Windows.Int32Rect(x, y, w, h);
            }
        }






        public static System.Windows.Int32Rect MapUiRectToSourcePixels_ByDisplayedRect(
    System.Windows.Rect uiRectInHost,
    System.Windows.Rect displayedRectInHost,
    System.Windows.Size sourceSize   // pixels reais (ex.: 1920x1080)
)
        {
            // Área renderizada (screen)
            double RECT_X = displayedRectInHost.X; // left
            // Maps against the rectangle where the image is actually drawn, with no stretch logic.
            // Example: displayed (10, 87.5, 400, 225), UI rect (50, 110, 200, 112.5) and source
            // 1920x1080 give (192, 108, 960, 540).
            double RECT_Y = displayedRectInHost.Y; // top
            double RECT_W = displayedRectInHost.Width;
            double RECT_H = displayedRectInHost.Height;

            // Zero-size display or source returns an empty rectangle instead of dividing by zero.
            if (RECT_W <= 0 || RECT_H <= 0 || sourceSize.Width <= 0 || sourceSize.Height <= 0)
                return new System.Windows.Int32Rect(0, 0, 0, 0);

            // UI -> 0..1
            double relLeft = (uiRectInHost.Left - RECT_X) / RECT_W;
            double relTop = (uiRectInHost.Top - RECT_Y) / RECT_H;
            double relRight = (uiRectInHost.Right - RECT_X) / RECT_W;
            double relBottom = (uiRectInHost.Bottom - RECT_Y) / RECT_H;

            // Clamp
            relLeft = Math.Max(0, Math.Min(1, relLeft));
            relTop = Math.Max(0, Math.Min(1, relTop));
            relRight = Math.Max(0, Math.Min(1, relRight));
            relBottom = Math.Max(0, Math.Min(1, relBottom));

            // 0..1 -> source px
            double SRC_W = sourceSize.Width;
            double SRC_H = sourceSize.Height;

            // Edges are rounded separately before the width is taken, so adjacent crops share
            // pixel edges without gaps.
            int left = (int)Math.Round(relLeft * SRC_W);
            int top = (int)Math.Round(relTop * SRC_H);
            int right = (int)Math.Round(relRight * SRC_W);
            int bottom = (int)Math.Round(relBottom * SRC_H);

            int x = Math.Min(left, right);
            int y = Math.Min(top, bottom);
            int w = Math.Abs(right - left);
            int h = Math.Abs(bottom - top);

            // Clamp
            if (x < 0) x = 0;
            if (y < 0) y = 0;
            if (x + w > SRC_W) w = (int)SRC_W - x;
            if (y + h > SRC_H) h = (int)SRC_H - y;

            // A crop that collapses after clamping, such as one lying entirely outside the
            // displayed rect, returns an all-zero rectangle.
            if (w <= 0 || h <= 0)
            {
                return new System.Windows.Int32Rect(0, 0, 0, 0);
            }

            return new System.Windows.Int32Rect(x, y, w, h);
        }



        #endregion

    }
}
