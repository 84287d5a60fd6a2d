/*
 * Lets an operator pick an active output flagged for visitor pre-registration and see either the
 * visitor from its latest awaiting-release event or the module's live RTSP feed for a fixed search
 * period. The list is loaded from the database on construction. Checking a toggle unchecks the
 * others, records the selected output, then chooses between the stored result and live capture.
 * The handlers share the last output id, the last toggle, the last result and one cancellation
 * source, which the timeout, unchecking and closing all cancel. When TratarEventoDePreCadastro is
 * called for the selected output, the new-visitor form opens and the window closes.
 */
using MiveMexLibrary;
using SkiaSharp;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Linq;
using System.Windows.Data;
using System.Net;
using MiveMex.DB;
using System.Windows.Media;
using System.Windows.Threading;
using Integrador.View.Control;

namespace Integrador
{
    public partial class PesquisaFacial : Window
    {
        /// <summary>
        /// Seconds the live feed stays open before the selected toggle is unchecked automatically.
        /// </summary>
        private const int TimeOutBusca = 30;

        /// <summary>
        /// Cancelling it ends the pending delay in GerenciarVisualizacaoGridResultado, so an older
        /// timer cannot uncheck a toggle after a newer selection, an uncheck or a close.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Output id of the most recently checked module. It is compared with incoming
        /// pre-registration events and with the id captured when a timeout started.
        /// </summary>
        private int? ultimoRecSaiSelecionado;
        /// <summary>
        /// Read by the timeout, which unchecks it, and by the restart button, which reads its row.
        /// </summary>
        private System.Windows.Controls.Primitives.ToggleButton ultimoTogleButtonUsado;
        /// <summary>
        /// Set only when a stored result is displayed, read by the access button and cleared when
        /// the result area returns to its default state.
        /// </summary>
        private UltimaPesquisaFacial ultimaPesquisa;

        public event Action<int?> VisitanteSelecionado;

        private int HeightDefault = 250;

        public PesquisaFacial()
        {
            InitializeComponent();
            CloseButton.Click += (s, e) => { FecharJanela(); };
            // Any resize recentres the window on its screen's working area.
            this.SizeChanged += (s, e) => { AjustarTamanhoTela(0); };

            CarregarModulos();
        }

        private void CarregarModulos()
        {
            using (var db = new IntegradorDbContext())
            {
                // When GlobalVariables.Modulos is empty every module qualifies, otherwise only
                // listed module ids. The RTSP template and credentials are copied into each row so
                // capture needs no further query, and rows are sorted by module name.
                var lstResult = db.ReceptorSaida.Where(x => x.ativo && x.pre_cadastra_visitante 
                        && (!GlobalVariables.Modulos.Any() || GlobalVariables.Modulos.Contains(x.receptor.modulo_id))
                ).Select(x => new ModuloPesquisaRow
                {
                    receptor_saida = x.receptor_saida,
                    nome = x.receptor.modulo.nome,
                    botaoIcone = "face",
                    rtsp = x.receptor.modulo.url_rtsp,
                    ip = x.receptor.modulo.ip,
                    usuario = x.receptor.modulo.login,
                    senha = x.receptor.modulo.senha
                }).OrderBy(x => x.nome).ToList();

                lvSaidas.ItemsSource = lstResult;

                // The empty-state panel is only ever made visible here, never hidden again.
                if (lstResult.Count() == 0)
                {
                    spEmptyState.Visibility = Visibility.Visible;
                }
            }
        }

        public void TratarEventoDePreCadastro(int? visitanteIdLocal, int? receptorSaida)
        {
            using (var db = new IntegradorDbContext())
            {
                // Events from any output other than the one last checked are ignored.
                if (ultimoRecSaiSelecionado == receptorSaida)
                {
                    var receptorSaidaX = db.ReceptorSaida.FirstOrDefault(x => x.receptor_saida == receptorSaida);

                    // The flag is re-read from the database, so an output switched off after the
                    // list was loaded does not open the form.
                    if (receptorSaidaX.pre_cadastra_visitante)
                    {
                        GlobalVariables.MainWindow.ShowNovoVisitanteWith(null, visitanteIdLocal);
                        FecharJanela();
                    }
                }
            }
        }

        private void FecharJanela()
        {
            // Cancelling first stops the pending timeout from touching toggles after the window is
            // gone; the main window's reference is then cleared before closing.
            _cancellationTokenSource?.Cancel();
            RtspComponente.StopVideo();
            GlobalVariables.MainWindow.pesquisaFacial = null;
            this.Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        private void btModulo_Checked(object sender, RoutedEventArgs e)
        {
            // Only ToggleButton senders are handled; their DataContext is the bound
            // ModuloPesquisaRow.
            if (sender is System.Windows.Controls.Primitives.ToggleButton checkBox)
            {
                ultimoTogleButtonUsado = checkBox;
                var moduloPesquisa = checkBox.DataContext as ModuloPesquisaRow;

                //Certifica que o usuario vai poder ver apenas 1 punhado de imagem no tela
                DesmarcarOutrosBotoes(checkBox);
                // Set before the result is resolved so both the timeout check and the
                // pre-registration match use the new output.
                ultimoRecSaiSelecionado = moduloPesquisa.receptor_saida;

                // Runs after the other toggles were unchecked, whose Unchecked handlers have
                // already stopped the previous stream and reset the result area.
                TratarResultadoClick(moduloPesquisa);
            }
        }

        private void btModulo_Unchecked(object sender, RoutedEventArgs e)
        {
            // Stops any pending timeout and returns the result area to its default text with the
            // stream stopped.
            _cancellationTokenSource?.Cancel();
            GerenciarVisualizacaoGridResultado(false, null, null);
        }

        private async void TratarResultadoClick(ModuloPesquisaRow moduloPesquisa)
        {
            // A stored awaiting-release event for this output takes priority over opening the
            // camera.
            var ultimaPesquisa = GetUltimaEsperaLiberacao(moduloPesquisa.receptor_saida);

            if (ultimaPesquisa != null)
            {
                this.ultimaPesquisa = ultimaPesquisa;

                this.Dispatcher.Invoke(() =>
                {
                    BordaImg.Visibility = Visibility.Visible;
                    BordaRtsp.Visibility = Visibility.Collapsed;
                    tbDefault.Visibility = Visibility.Collapsed;

                    imFoto.ImageSource = ultimaPesquisa.img;

                    SpTituloVisitante.Visibility = Visibility.Visible;
                    SpNomeVisitante.Visibility = Visibility.Visible;

                    TxBuscaVisitante.Text = "Resultado da busca: ";
                    TbNomeVisitante.Text = ultimaPesquisa.nome;
                });

                // Queued at Render priority so recentring runs after the layout change from
                // showing the image, when ActualWidth and ActualHeight reflect it.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    AjustarTamanhoTela(0);
                }), DispatcherPriority.Render);
            }
            else
            {
                IniciarCapturaDeImagem(moduloPesquisa);
            }
        }

        /// <summary>
        /// The checked branch shows the stream, subscribes to frame callbacks and awaits the
        /// timeout. Example: output 5 is checked, then output 7 within 30 seconds; the second call
        /// cancels the first token, so the first delay throws TaskCanceledException and is
        /// swallowed. Even a delay that completed would not uncheck output 7's toggle because of
        /// the id comparison.
        /// </summary>
        private async void GerenciarVisualizacaoGridResultado(bool checkBoxMarcado, string rtspReproducao = null, int? receptor_saida_clicado = null)
        {
            if (checkBoxMarcado)
            {
                TxBuscaVisitante.Text = "Buscando Visitante...";
                SpTituloVisitante.Visibility = Visibility.Visible;
                BordaRtsp.Visibility = Visibility.Visible;
                tbDefault.Visibility = Visibility.Collapsed;
                BordaImg.Visibility = Visibility.Collapsed;
                SpNomeVisitante.Visibility = Visibility.Collapsed;

                // Each checked call adds one handler and the unchecked branch removes one, keeping
                // subscriptions paired.
                RtspComponente.RetornoImagem += AjustarTamanhoTela;
                RtspComponente.IniciarVlcAsync(rtspReproducao ?? "");

                Dispatcher.BeginInvoke(new Action(() =>
                {
                    AjustarTamanhoTela((int)RtspComponente.Height);
                }), DispatcherPriority.Render);

                try
                {
                    // The previous source is cancelled before being replaced so only the newest
                    // delay can finish.
                    _cancellationTokenSource?.Cancel();
                    _cancellationTokenSource = new CancellationTokenSource();

                    await Task.Delay(TimeSpan.FromSeconds(TimeOutBusca), _cancellationTokenSource.Token);

                    // Only after the full delay: the toggle is unchecked if still checked and
                    // still the same output, which raises btModulo_Unchecked and resets the grid.
                    if (ultimoTogleButtonUsado != null)
                    {
                        if (ultimoTogleButtonUsado.IsChecked == true)
                        {
                            if (ultimoRecSaiSelecionado == receptor_saida_clicado)
                            {
                                ultimoTogleButtonUsado.IsChecked = false;
                            }
                        }
                    }
                }
                catch (TaskCanceledException) { }
            }
            else
            {
                // Already in the default state, so repeated unchecks, such as those from
                // DesmarcarOutrosBotoes, do not unsubscribe or stop the stream a second time.
                if (tbDefault.Visibility == Visibility.Visible) return;

                TxBuscaVisitante.Text = "Resultado da busca: ";
                tbDefault.Visibility = Visibility.Visible;
                BordaRtsp.Visibility = Visibility.Collapsed;
                BordaImg.Visibility = Visibility.Collapsed;
                SpTituloVisitante.Visibility = Visibility.Collapsed;
                SpNomeVisitante.Visibility = Visibility.Collapsed;

                RtspComponente.RetornoImagem -= AjustarTamanhoTela;
                RtspComponente.StopVideo();

                // Cleared so a later access click cannot use a result from an earlier selection.
                ultimaPesquisa = null;

                Dispatcher.BeginInvoke(new Action(() =>
                {
                    AjustarTamanhoTela(0);
                }), DispatcherPriority.Render);
            }
        }

        private void IniciarCapturaDeImagem(ModuloPesquisaRow moduloPesquisa)
        {
            if (!string.IsNullOrWhiteSpace(moduloPesquisa.rtsp))
            {
                // Placeholders become the module IP, a fixed port and URL-encoded credentials, so
                // special characters in user or password keep the URI valid. The row is changed in
                // place, so a restart finds no placeholders and repeats nothing.
                moduloPesquisa.rtsp = moduloPesquisa.rtsp.Replace("#IP", moduloPesquisa.ip)
                    .Replace("#PORTA", "554").Replace("#USUARIO", WebUtility.UrlEncode(moduloPesquisa.usuario))
                    .Replace("#SENHA", WebUtility.UrlEncode(moduloPesquisa.senha))
                    .Replace("|snapshot", "");
            }

            GerenciarVisualizacaoGridResultado(true, moduloPesquisa.rtsp, moduloPesquisa.receptor_saida);

        }

        private void DesmarcarOutrosBotoes(System.Windows.Controls.Primitives.ToggleButton checkedButton)
        {
            // ContainerFromItem gives null for items without a generated container, such as
            // virtualized off-screen rows, and those are skipped.
            foreach (var item in lvSaidas.Items)
            {
                var listViewItem = lvSaidas.ItemContainerGenerator.ContainerFromItem(item) as System.Windows.Controls.ListViewItem;
                if (listViewItem != null)
                {
                    var togBtn = FindVisualChild<System.Windows.Controls.Primitives.ToggleButton>(listViewItem);
                    if (togBtn != null && togBtn != checkedButton)
                    {
                        togBtn.IsChecked = false; 
                    }
                }
            }
        }

        private UltimaPesquisaFacial GetUltimaEsperaLiberacao(int saidaSelecionada)
        {
            try
            {
                using (var db = new IntegradorDbContext())
                {
                    // Newest event of the awaiting-release type for this output, ordered by its
                    // date.
                    var ev = db.Evento.Where(x => x.receptor_saida_id == saidaSelecionada
                    && x.tipo == (int)MiveMex.Enumeration.EventoTipoGeral.AGUARDANDO_LIBERACAO).OrderByDescending(x => x.data).FirstOrDefault();

                    if (ev != null)
                    {
                        // Only events linked to a device yield a result; the photo path is built
                        // from the device's resident, visitor and authorization ids.
                        if (ev.dispositivo_id_local.HasValue)
                        {
                            var dispTemp = db.Dispositivo.FirstOrDefault(x => x.id_local == ev.dispositivo_id_local);
                            var visitanteTemp = db.Visitante.FirstOrDefault(x => x.id_local == dispTemp.visitante_id_local);

                            return new UltimaPesquisaFacial { 
                                img = new BitmapImage(new Uri(MiveMex.DB.Repository.GaleriaRepository.GetImagePath
                                    (dispTemp.morador_id_local, dispTemp.visitante_id_local, dispTemp.autorizacao_acesso_id_local, false))), 
                                nome = visitanteTemp.nome, passagem = ev.data.ToString("HH:mm:ss"),
                                visitante_id_local = dispTemp.visitante_id_local.Value
                            };
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }

            // Null when there is no event, no device link or any exception during lookup; the
            // caller then starts live capture.
            return null;
        }

        /// <summary>
        /// Depth-first search returning the first match in pre-order: each child is tested before
        /// its own descendants.
        /// </summary>
        private childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                {
                    return (childItem)child;
                }

                childItem childOfChild = FindVisualChild<childItem>(child);
                if (childOfChild != null)
                    return childOfChild;
            }
            return null;
        }

        private void AjustarTamanhoTela(int Height)
        {
            try
            {
                // Frame callbacks from the RTSP component can come from another thread, so the
                // call is re-posted to the UI dispatcher.
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.BeginInvoke(new Action(() => { AjustarTamanhoTela(Height); }));
                    return;
                }

                double widthPx = this.ActualWidth;
                double heightPx = this.ActualHeight;

                var helper = new WindowInteropHelper(this);
                // Before the window has a handle or a first layout there is nothing to centre.
                if (helper.Handle == IntPtr.Zero || widthPx <= 0 || heightPx <= 0)
                    return;

                var screen = System.Windows.Forms.Screen.FromHandle(helper.Handle);

                // Escala DPI (96 DPI = 100%)
                double dx = 1.0, dy = 1.0;
                var src = PresentationSource.FromVisual(this);
                if (src?.CompositionTarget != null)
                {
                    // TransformFromDevice converts device pixels to DIPs; at 150% scaling M11 is
                    // about 0.667, so a 1920-pixel working area becomes 1280 DIPs.
                    dx = src.CompositionTarget.TransformFromDevice.M11;
                    dy = src.CompositionTarget.TransformFromDevice.M22;
                }

                var wa = screen.WorkingArea; // fora da taskbar
                double waLeftDip = wa.Left * dx, waTopDip = wa.Top * dy;
                double waWidthDip = wa.Width * dx, waHeightDip = wa.Height * dy;

                // Example: working area left 0 and width 1280 DIPs with a 600-wide window gives
                // centerX 340. Only the vertical offset is clamped at zero, keeping a tall
                // window's top on the working area.
                double centerX = waLeftDip + (waWidthDip - widthPx) / 2.0;
                double centerY = waTopDip + Math.Max(0, (waHeightDip - heightPx) / 2.0);

                // IMPORTANTE: Top sempre em DIPs (não subtraímos taskbar)
                this.Left = centerX;
                this.Top = centerY;

            }
            catch (Exception ex)
            {

            }

        }

        private void btAcessarVisitante_Click(object sender, RoutedEventArgs e)
        {
            // Depends on ultimaPesquisa, which is set only while a stored result is shown.
            GlobalVariables.MainWindow.ShowNovoVisitanteWith(null, ultimaPesquisa.visitante_id_local);
            FecharJanela();
        }

        private void btReiniciarBusca_Click(object sender, RoutedEventArgs e)
        {
            // Restart reopens live capture for the last toggle without repeating the stored-result
            // lookup.
            if (ultimoTogleButtonUsado != null)
            {
                var moduloPesquisa = ultimoTogleButtonUsado.DataContext as ModuloPesquisaRow;

                IniciarCapturaDeImagem(moduloPesquisa);
            }
        }
    }

    /// <summary>
    /// List row for one output; receptor_saida is the selection key compared across handlers.
    /// </summary>
    public class ModuloPesquisaRow
    {
        public int receptor_saida { get; set; }
        public string nome { get; set; }
        public string botaoIcone { get; set; }
        public string rtsp { get; set; }
        public string ip { get; set; }
        public string usuario { get; set; }
        public string senha { get; set; }
    }

    /// <summary>
    /// Stored result built from the latest awaiting-release event: visitor name, event time as
    /// HH:mm:ss, photo and visitor id.
    /// </summary>
    public class UltimaPesquisaFacial
    {
        public string nome;
        public string passagem;
        public BitmapImage img;
        public int visitante_id_local;
    }

    public class ItemCountToHorizontalAlignmentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Non-int values fall through to Left, as does any count other than one, including
            // zero.
            if (value is int count)
            {
                // Com apenas 1 item, o item fica ao centro
                if (count == 1)
                {
                    return HorizontalAlignment.Center;
                }
            }

            // Para qualquer outro número de itens, alinha à esquerda para permitir o scroll
            return HorizontalAlignment.Left;
        }

        /// <summary>
        /// One-way converter: conversion back yields UnsetValue.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            => DependencyProperty.UnsetValue;
    }
}
