/*
 * This is the main shell of the integrator desktop app. The constructor registers the window
 * globally, runs setup, opens the monitoring view, hooks Win32 messages so a maximized window fits
 * the monitor's work area, and creates a tray icon. Sidebar handlers switch views through
 * nvControl, and most first force a modal Login, then refresh the user area and permissions
 * through CarregarDadosLogin. A side panel of virtual buttons is loaded from the database and
 * fires outputs either locally or through the hub client. Other components call the public
 * methods, which marshal onto the UI dispatcher.
 */
using Integrador.Controller;
using Integrador.Properties;
using Integrador.Utility;
using MiveMex;
using Integrador.Connectivity.SignalR.Hub;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Utility;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using MiveMex.Support;
using MiveMex.Support.DataBase;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.AspNet.SignalR;
using System.Threading.Tasks;
using Integrador.Utility.Extension;
using Integrador.Connectivity.SignalR.Client;
using Integrador.View;
using Npgsql;
using Integrador.View.Control;
using Dispositivo = MiveMex.DB.Model.Dispositivo;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;
using Util = Integrador.Utility.Util;

namespace Integrador
{
    /// <summary>
    /// Lógica interna para MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Rows bound to lvBotoeira. The list is rebuilt by CarregarBotoesVirtuais and is null
        /// until that first runs, which is why GerenciarVisibilidadeBotoeira reads its count
        /// through ?.
        /// </summary>
        private SortableBindingList<GlobalVariables.BotaoRow> listaBotoes;
        /// <summary>
        /// Open registration windows are kept here so BiometriaCapturada and
        /// AtualizarStatusBiometriaCapturada can route capture results to whichever is open. Each
        /// Closed handler sets its reference back to null. novoVisitante also acts as the guard in
        /// ShowNovoVisitanteWith against opening a second visitor window.
        /// </summary>
        public NovoDispositivo novoDispositivo;
        public NovoVisitante novoVisitante;
        public NovoMorador novoMorador;
        public PesquisaFacial pesquisaFacial;
        /// <summary>
        /// Holds the most recently opened RTSP camera window. BtRtsp_Click overwrites it on each
        /// click.
        /// </summary>
        private CameraRtspJanela cameraRtspJanela;
        /// <summary>
        /// Sequential layout mirrors the Win32 POINT (x then y), so it can be marshaled as part of
        /// MINMAXINFO.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int x;
            public int y;

            public POINT(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
        }

        /// <summary>
        /// Mirrors the Win32 RECT field order (left, top, right, bottom), so it marshals inside
        /// MONITORINFO without conversion.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;

            /// <summary>
            /// Empty is the default struct. Because == compares all four fields, ToString prints
            /// "RECT {Empty}" for any rect whose fields all equal the default.
            /// </summary>
            public static readonly RECT Empty = new RECT();
            /// <summary>
            /// Width takes the absolute value, so left 100 and right 40 give 60. Height does not,
            /// so top 50 and bottom 10 give -40.
            /// </summary>
            public int Width { get { return Math.Abs(right - left); } }
            public int Height { get { return bottom - top; } }

            public RECT(int left, int top, int right, int bottom)
            {
                this.left = left;
                this.top = top;
                this.right = right;
                this.bottom = bottom;
            }


            public RECT(RECT rcSrc)
            {
                this.left = rcSrc.left;
                this.top = rcSrc.top;
                this.right = rcSrc.right;
                this.bottom = rcSrc.bottom;
            }

            /// <summary>
            /// This is true for zero or inverted extents. For example, left 10 and right 10 is
            /// empty even when top and bottom differ.
            /// </summary>
            public bool IsEmpty
            {
                get
                {
                    return left >= right || top >= bottom;
                }
            }
            public override string ToString()
            {
                if (this == Empty) { return "RECT {Empty}"; }
                return "RECT { left : " + left + " / top : " + top + " / right : " + right + " / bottom : " + bottom + " }";
            }

            /// <summary>
            /// Boxed values of any other type are rejected first. Otherwise the comparison is field
            /// by field through the == operator.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is RECT)) { return false; }
                return (this == (RECT)obj);
            }

            /// <summary>Return the HashCode for this struct (not garanteed to be unique)</summary>
            public override int GetHashCode() => left.GetHashCode() + top.GetHashCode() + right.GetHashCode() + bottom.GetHashCode();

            /// <summary> Determine if 2 RECT are equal (deep compare)</summary>
            public static bool operator ==(RECT rect1, RECT rect2)
            { return (rect1.left == rect2.left && rect1.top == rect2.top && rect1.right == rect2.right && rect1.bottom == rect2.bottom); }

            /// <summary> Determine if 2 RECT are different(deep compare)</summary>
            public static bool operator !=(RECT rect1, RECT rect2) { return !(rect1 == rect2); }
        }

        /// <summary>
        /// This is declared as a class rather than a struct, so GetMonitorInfo receives a reference
        /// and fills the instance in place. cbSize must hold the marshaled size before the call,
        /// and the field initializer ensures that.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class MONITORINFO
        {
            public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));
            public RECT rcMonitor;
            public RECT rcWork;
            public int dwFlags;
        }
        /// <summary>
        /// Matches the Win32 MINMAXINFO layout of five POINTs. The lParam of WM_GETMINMAXINFO
        /// points at one of these.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        }

        /// <summary>
        /// Fills the rcMonitor and rcWork rectangles of the passed MONITORINFO for the given
        /// monitor handle.
        /// </summary>
        [DllImport("user32", CharSet = CharSet.Auto)]
        internal static extern bool GetMonitorInfo(IntPtr hMonitor, MONITORINFO lpmi);
        /// <summary>
        /// Returns the handle of the monitor that the window is on. The flags value decides what
        /// happens when no monitor intersects the window.
        /// </summary>
        [DllImport("User32")]
        internal static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);

        /// <summary>
        /// Tray icon created in SetNotifyIcon. It is hidden and disposed by KillNotifyIcon or
        /// EncerrarIntegrador.
        /// </summary>
        private System.Windows.Forms.NotifyIcon _notifyIcon;
        /// <summary>
        /// While this is false, MainWindow_Closing cancels every close and hides the window
        /// instead, leaving the process running behind the tray icon.
        /// </summary>
        private bool _isExit;
        /// <summary>
        /// Re-entry guard for BtBotaVirtual_Click. It is set before a virtual button fires and
        /// cleared in the background task's finally block, or directly when the identification
        /// window path is taken.
        /// </summary>
        private bool acionando;

        private System.Windows.Visibility _elementContextMenuVisibility { get; set; }

        /// <summary>
        /// Written as Collapsed in NovoPrincipal_Click just before the cmNovo context menu opens.
        /// </summary>
        public System.Windows.Visibility ElementContextMenuVisibility
        {
            get { return _elementContextMenuVisibility; }
            set
            {
                _elementContextMenuVisibility = value;
            }
        }
        public dynamic BackgroundApplication { get; }

        /// <summary>
        /// Window procedure hook attached in SourceInitialized. It intercepts only WM_GETMINMAXINFO
        /// and marks it handled. For every other message, handled stays false, so WPF processes it
        /// normally.
        /// </summary>
        private static IntPtr WindowProc(
              IntPtr hwnd,
              int msg,
              IntPtr wParam,
              IntPtr lParam,
              ref bool handled)
        {
            switch (msg)
            {
                case 0x0024:/* WM_GETMINMAXINFO */
                    WmGetMinMaxInfo(hwnd, lParam);
                    handled = true;
                    break;
            }

            return (IntPtr)0;
        }

        /// <summary>
        /// Rewrites the maximize size and position so a maximized window fills the current
        /// monitor's work area instead of covering the taskbar. For example, on a 1920x1080 monitor
        /// with a 40-pixel taskbar at the bottom, the work area is 0,0 to 1920,1040. That gives
        /// ptMaxPosition 0,0 and ptMaxSize 1920x1040. With a 60-pixel taskbar on the left,
        /// ptMaxPosition.x becomes 60.
        /// </summary>
        private static void WmGetMinMaxInfo(System.IntPtr hwnd, System.IntPtr lParam)
        {

            MINMAXINFO mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));
            // The value 2 is MONITOR_DEFAULTTONEAREST. A window off every screen still gets the
            // closest monitor rather than a zero handle.
            int MONITOR_DEFAULTTONEAREST = 2;
            System.IntPtr monitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);

            // If no monitor handle comes back, the structure is written back with the system's
            // values unchanged.
            if (monitor != System.IntPtr.Zero)
            {

                MONITORINFO monitorInfo = new MONITORINFO();
                GetMonitorInfo(monitor, monitorInfo);
                RECT rcWorkArea = monitorInfo.rcWork;
                RECT rcMonitorArea = monitorInfo.rcMonitor;
                // The position is relative to the monitor's own origin, so the difference between
                // the work-area edge and the monitor edge is used rather than absolute
                // coordinates.
                mmi.ptMaxPosition.x = Math.Abs(rcWorkArea.left - rcMonitorArea.left);
                mmi.ptMaxPosition.y = Math.Abs(rcWorkArea.top - rcMonitorArea.top);
                mmi.ptMaxSize.x = Math.Abs(rcWorkArea.right - rcWorkArea.left);
                mmi.ptMaxSize.y = Math.Abs(rcWorkArea.bottom - rcWorkArea.top);
            }

            // Copies the modified structure back into the buffer Windows passed in. That
            // write-back is what makes the new limits take effect.
            Marshal.StructureToPtr(mmi, lParam, true);
        }

        public MainWindow()
        {
            // The window starts maximized. WmGetMinMaxInfo then limits that maximized size to the
            // work area.
            this.WindowState = System.Windows.WindowState.Maximized;

            // The global reference is set before anything else, because SetNotifyIcon and many
            // handlers reach this window through GlobalVariables.MainWindow rather than through
            // this.
            GlobalVariables.MainWindow = this;
            // The global exception handler is installed before the setup steps below, so failures
            // during startup are also covered.
            ExceptionController.StartHandleExceptionGlobal();
            // Runs before InitializeComponent, so at this point none of the named XAML elements
            // exist yet.
            SetUpController.ExecutarPrimeirosPassos();
            InitializeComponent();
            // Runs after InitializeComponent, so the named controls are available by the time it
            // executes.
            SetUpController.RodarAplicacao();
            this.Loaded += (s, e) =>
            {
                // On first load, the panel is requested with sincronismo false. If listaBotoes is
                // still null, the panel appears only when Conectar_equipamentos is false.
                this.GerenciarVisibilidadeBotoeira(true, false);
            };

            // The monitoring view is the initial page. It receives
            // UcMonitoramento_MostrarCorrespondencia so it can open the correspondence screen for
            // a unit.
            this.nvControl.NavigateTo<Monitoramento>(() => new Monitoramento(this.UcMonitoramento_MostrarCorrespondencia), true, null);
            // Hides the logo when the window is constructed.
            this.imLogo.Visibility = Visibility.Collapsed;
            // The HWND exists only after SourceInitialized, so the message hook cannot be attached
            // earlier in the constructor.
            SourceInitialized += (s, e) =>
            {
                IntPtr handle = (new WindowInteropHelper(this)).Handle;
                HwndSource.FromHwnd(handle).AddHook(new HwndSourceHook(WindowProc));
            };

            // Must run after GlobalVariables.MainWindow is assigned above, because SetNotifyIcon
            // works entirely through that reference.
            SetNotifyIcon();

        }
        private void Main_Loaded(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Esconder as imagens que indicam o botão selecionado
        /// </summary>
        private void EsconderAbas()
        {
            // Clears every tab marker and resets every sidebar text colour. Each navigation
            // handler calls this first and then highlights only its own button and marker.
            imgAbaMonitora.Visibility = Visibility.Collapsed;
            imgAbaMorador.Visibility = Visibility.Collapsed;
            imgAbaVisita.Visibility = Visibility.Collapsed;
            imgAbaEventos.Visibility = Visibility.Collapsed;
            imgAbaLogs.Visibility = Visibility.Collapsed;
            imgAbaConfig.Visibility = Visibility.Collapsed;
            imgAbaCorrespondencia.Visibility = Visibility.Collapsed;
            imgAbaTotemFila.Visibility = Visibility.Collapsed;

            // The main menu buttons are reset to a fixed near-white. Logs and Config instead take
            // the CorTexto resource brush.
            btMonitoramento.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFE"));
            btMorador.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFE"));
            btVisita.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFE"));
            btEventos.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFE"));
            btCorrespondencia.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFE"));
            btTotemFila.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFE"));
            btLogs.Foreground = Application.Current.Resources["CorTexto"] as SolidColorBrush;
            btConfig.Foreground = Application.Current.Resources["CorTexto"] as SolidColorBrush;
        }


        /// <summary>
        /// Pads the panel with disabled placeholder rows up to numBotoesTotal. For example, 3
        /// active buttons with a total of 10 gain 7 placeholders. An empty list is left empty, so
        /// GerenciarVisibilidadeBotoeira's Count() &gt; 0 test still means there are real buttons.
        /// </summary>
        private void AdicionarBotoesVazios(int numBotoesTotal)
        {
            if (listaBotoes.Count() < numBotoesTotal && listaBotoes.Count() != 0)
            {
                // A single placeholder instance is created and the same reference is added for
                // every padding slot.
                var listaBtMenor = new GlobalVariables.BotaoRow();
                listaBtMenor.botao = 0;
                listaBtMenor.modulo = "";
                listaBtMenor.nome = "";
                listaBtMenor.receptor_saida_id = 0;
                listaBtMenor.botaoCorFundo = "#d2d2c9";
                listaBtMenor.ativo = false;

                while (listaBotoes.Count() < numBotoesTotal)
                {
                    listaBotoes.Add(listaBtMenor);
                }
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first descendant of type T.
        /// Children are checked before their own subtrees are searched. It returns null when
        /// nothing matches.
        /// </summary>
        private T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T)
                {
                    return (T)child;
                }
                else
                {
                    T childOfChild = FindVisualChild<T>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        /// <summary>
        /// Shows or hides optional menu entries and sets feature flags from database content.
        /// Hidden entries also have their spacing rows set to height 0 so no gap remains in the
        /// sidebar.
        /// </summary>
        public void TratarOpcionais()
        {
            using var db = new IntegradorDbContext();

            // This query is not filtered by ID_CONDOMINIO. Any condominium row with
            // avisa_correspondencia set makes the correspondence button visible.
            var rCorrespondencia = db.Condominio.Where(x => x.avisa_correspondencia == true);
            if (rCorrespondencia.Any())
            {
                btCorrespondencia.Visibility = Visibility.Visible;
                correspondenciaLinha1.Height = new System.Windows.GridLength(10);
                correspondenciaLinha2.Height = new System.Windows.GridLength(40);
            }
            else
            {
                btCorrespondencia.Visibility = Visibility.Collapsed;
                correspondenciaLinha1.Height = new System.Windows.GridLength(0);
                correspondenciaLinha2.Height = new System.Windows.GridLength(0);
            }

            // The queue-totem screen is offered when at least one unit uses the app release mode.
            var rUnidade = db.Unidade.Where(x => x.totem_liberacao_modo == (int)TotemLiberacaoModo.APLICATIVO);
            if (rUnidade.Any())
            {
                btTotemFila.Visibility = Visibility.Visible;
                totemFilaLinha1.Height = new System.Windows.GridLength(10);
                totemFilaLinha2.Height = new System.Windows.GridLength(40);
            }
            else
            {
                btTotemFila.Visibility = Visibility.Collapsed;
                totemFilaLinha1.Height = new System.Windows.GridLength(0);
                totemFilaLinha2.Height = new System.Windows.GridLength(0);
            }

            var rAtalho = db.Dispositivo.WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI).Where(x => x.ativo == true && x.tipo_id == (int)TipoDispositivo.ATALHO);
            if (rAtalho.Any())
            {
                // This flag is only ever set to true here and is never cleared, so removing the
                // last shortcut device has no effect until it is reset elsewhere.
                GlobalVariables.ATALHO_EXISTENTE = true;
            }
            // Falls back to false when no condominium row matches ID_CONDOMINIO or when
            // facial_morador is null.
            GlobalVariables.FACIAL_ATIVO = db.Condominio.Where(x => x.condominio == GlobalVariables.ID_CONDOMINIO).FirstOrDefault()?.facial_morador ?? false;

            // As with ATALHO_EXISTENTE, this only sets the flag to true. Any matching condominium
            // row is enough.
            if (db.Condominio.Where(x => x.evento_inadiplente != null && x.evento_inadiplente == 1).Any())
            {
                GlobalVariables.EVENTO_INADIPLENTE = true;
            }
        }


        /// <summary>
        /// Background check of PostgreSQL activity. It opens its own Npgsql connection from the
        /// JSON connection file and counts active sessions on the IntegradorLinear database. At 100
        /// or more, it writes every active query to a timestamped text file. Any exception is
        /// logged rather than rethrown. The started task is not awaited here.
        /// </summary>
        private void ConsultaConexoesAoBD()
        {
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    var stringConexao = Util.ReadFromJsonFile<ConnectionStringJson>(GlobalVariables.CONNECTION_STRING_PATH);
                    // Builds a key=value connection string from the JSON fields. A null field
                    // simply produces an empty value.
                    string connectionString = "Server=" + stringConexao.Server + ";Port=" + stringConexao.Port + "; User Id=" + stringConexao.UserId + ";Password=" + stringConexao.Password + ";Database=" + stringConexao.Database + ";";

                    using (var conn = new NpgsqlConnection(connectionString))
                    {
                        conn.Open();
                        var qtd = 0;
                        // PostgreSQL names an unaliased count(1) column "count", which is the name
                        // read back below. Only one row is returned, so the loop leaves qtd
                        // holding that single value.
                        var resultado = new NpgsqlCommand("SELECT count(1) FROM pg_stat_activity WHERE state = 'active' and datname = 'IntegradorLinear'", conn).ExecuteReader();
                        while (resultado.Read())
                        {
                            qtd = int.Parse(resultado["count"].ToString());
                        }
                        resultado.Close();

                        // The threshold is inclusive. Exactly 100 active sessions already triggers
                        // the dump.
                        if (qtd >= 100)
                        {
                            resultado = new NpgsqlCommand("SELECT query FROM pg_stat_activity WHERE state = 'active' and datname = 'IntegradorLinear'", conn).ExecuteReader();

                            // The file name carries the current time down to the second, and the
                            // writer appends. Two dumps within the same second therefore share one
                            // file.
                            using (StreamWriter _fLog = new StreamWriter(GlobalVariables.PATH_CONEXOES_ABERTAS_NO_BANCO + "\\conexoes_abertas_bdd_" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss") + ".txt", true))
                            {
                                while (resultado.Read())
                                {
                                    string conteudoLinha = resultado["query"].ToString();
                                    _fLog.WriteLine(conteudoLinha);
                                }
                            }
                        }
                        conn.Close();
                    }
                }
                catch (Exception err)
                {
                    LogManager.Add(ModuloTipo.INTEGRADOR, Util.GetIPMachine(), LogTipo.LOG_ERROR, "Erro ao verificar conexões abertas no banco: " + err.Message + "------" + err.StackTrace);
                }
            }).DoNotAwait();
        }

        public void AtualizarMonitoramento(bool atualizarClients = false)
        {
            // Refreshes the monitoring view only when it is the one currently shown. The ?. makes
            // this a no-op otherwise.
            nvControl.GetCurrentView<Monitoramento>()?.AtualizarMonitoramento();

            //Server Only
            if (GlobalVariables.SERVIDOR && atualizarClients)
            {
                try
                {
                    var context = GlobalHost.ConnectionManager.GetHubContext<IntegradorHub>();
                    context.Clients.All.AtualizarMonitoramento();
                }
                catch (Exception err)
                {

                    LogManager.Add(ModuloTipo.INTEGRADOR, Util.GetIPMachine(), LogTipo.LOG_ERROR, err.Message + " ----- " + err.StackTrace);
                }
            }
        }

        /// <summary>
        /// Uses the login gate shared by most handlers here. If nobody is logged in, a modal Login
        /// opens. If it closes without a user, the action is abandoned. Otherwise the user area and
        /// permissions are reloaded before continuing.
        /// </summary>
        private void BotaoNovoMorador_Click(object sender, RoutedEventArgs e)
        {
            if (GlobalVariables.PessoaLogada == null)
            {
                var loginJanela = new Login() { Owner = this };
                loginJanela.ShowDialog();

                if (GlobalVariables.PessoaLogada != null)
                {
                    CarregarDadosLogin();
                }
                else { return; }
            }

            // The window is non-modal. Its reference stays in novoMorador so biometric capture
            // results can reach it while it is open.
            novoMorador = new NovoMorador(null);
            novoMorador.Owner = this;
            novoMorador.Show();
            // On close, the resident list is reloaded if that view is current, and the reference
            // is cleared so biometric events stop being routed to the closed window.
            novoMorador.Closed += (s, x) =>
            {
                var currentView = nvControl.GetCurrentView<MoradoresExibicao>();
                currentView?.CarregarMoradores();
                novoMorador = null;
            };
        }

        private void NovoPrincipal_Click(object sender, RoutedEventArgs e)
        {
            // The cmNovo menu comes from the window's resources and is placed at the clicked
            // button.
            var cm = this.FindResource("cmNovo") as ContextMenu;
            cm.PlacementTarget = sender as Button;
            ElementContextMenuVisibility = Visibility.Collapsed;
            cm.IsOpen = true;
        }

        private void BotaoNovoVisitante_Click(object sender, RoutedEventArgs e)
        {
            if (GlobalVariables.PessoaLogada == null)
            {
                var loginJanela = new Login() { Owner = this };
                loginJanela.ShowDialog();

                if (GlobalVariables.PessoaLogada != null)
                {
                    CarregarDadosLogin();
                }
                else { return; }
            }
            // Capturing the window in a local lets the Closed handler tell whether novoVisitante
            // still points to this window. This handler overwrites the field even if another
            // visitor window is open. Without the check, closing an older window would null out
            // the newer one's reference.
            var janela = new NovoVisitante(null);
            novoVisitante = janela;
            novoVisitante.Owner = this;
            novoVisitante.Show();
            novoVisitante.Closed += (s, x) =>
            {
                var currentView = nvControl.GetCurrentView<ListaVisitantes>();
                currentView?.CarregarControleAcesso(true);
                currentView?.DefinirFoco();
                if (GlobalVariables.MainWindow.novoVisitante == janela) GlobalVariables.MainWindow.novoVisitante = null;
            };
        }

        private void BotaoNovoDispositivo_Click(object sender, RoutedEventArgs e)
        {
            if (GlobalVariables.PessoaLogada == null)
            {
                var loginJanela = new Login() { Owner = this };
                loginJanela.ShowDialog();

                if (GlobalVariables.PessoaLogada != null)
                {
                    CarregarDadosLogin();
                }
                else { return; }
            }
            novoDispositivo = new NovoDispositivo();
            novoDispositivo.Owner = this;
            novoDispositivo.Show();
            // The reference is cleared on close so BiometriaCapturada no longer forwards to a
            // closed window.
            novoDispositivo.Closed += (s, x) => { novoDispositivo = null; };
        }
        /// <summary>
        /// Refreshes the user block and sidebar layout for the current login state, then reloads
        /// permissions. Logs and Config are placed in the same grid rows in both branches. Only the
        /// guest branch hides Config, and nothing here makes it visible again.
        /// </summary>
        public void CarregarDadosLogin()
        {
            if (GlobalVariables.PessoaLogada == null)
            {
                spUsuario.Visibility = Visibility.Visible;
                lBaixo.Visibility = Visibility.Visible;
                // A guest gets the default resident photo and the label "Convidado".
                imUsuario.ImageSource = new BitmapImage(new Uri(GlobalVariables.FOTO_PADRAO_MORADOR));
                tbUsuario.Text = "Convidado";

                imgAbaLogs.SetValue(Grid.RowProperty, 20);
                btLogs.SetValue(Grid.RowProperty, 21);
                imgAbaConfig.SetValue(Grid.RowProperty, 18);
                btConfig.SetValue(Grid.RowProperty, 19);
                imgAbaLogs.Margin = new Thickness(7, 0, 0, 0);
                btConfig.Visibility = Visibility.Collapsed;

            }
            else
            {
                spUsuario.Visibility = Visibility.Visible;
                lBaixo.Visibility = Visibility.Visible;

                imgAbaLogs.SetValue(Grid.RowProperty, 20);
                btLogs.SetValue(Grid.RowProperty, 21);
                imgAbaConfig.SetValue(Grid.RowProperty, 18);
                btConfig.SetValue(Grid.RowProperty, 19);
                imgAbaLogs.Margin = new Thickness(7, 0, 0, 0);


                // Photo resolution works as follows. An existing local file is used as is. A value
                // without ':' is treated as a relative path under URL_VDS, with every "p-"
                // replaced by "g-". For example, "fotos/p-12.jpg" becomes URL_VDS +
                // "fotos/g-12.jpg". A value containing ':' that is not an existing file falls back
                // to the default photo.
                var foto = GlobalVariables.FOTO_PADRAO_MORADOR;
                if (!string.IsNullOrWhiteSpace(GlobalVariables.PessoaLogada.foto))
                {
                    if (System.IO.File.Exists(GlobalVariables.PessoaLogada.foto))
                        foto = GlobalVariables.PessoaLogada.foto;
                    else if (!GlobalVariables.PessoaLogada.foto.Contains(":"))
                        foto = GlobalVariables.URL_VDS + GlobalVariables.PessoaLogada.foto.Replace("p-", "g-");
                }
                else
                {
                    foto = GlobalVariables.FOTO_PADRAO_MORADOR;
                }

                imUsuario.ImageSource = new BitmapImage(new Uri(foto));
                // Shows only the first word of the name, passed through formataNome with a limit
                // of 10. A null name yields a null argument.
                tbUsuario.Text = Util.formataNome(GlobalVariables.PessoaLogada.nome?.Split(' ')?.FirstOrDefault(), 10);
            }
            CarregarPermissoes();
        }
        /// <summary>
        /// Replaces the global permission list. A guest gets an empty list, and a logged-in user
        /// gets every Permissao row for their nivel.
        /// </summary>
        private void CarregarPermissoes()
        {
            if (GlobalVariables.PessoaLogada == null)
            {
                GlobalVariables.ListaPermissoes = new List<Permissao>();
            }
            else
            {
                using (var db = new IntegradorDbContext())
                {
                    GlobalVariables.ListaPermissoes = db.Permissao.Where(x => x.nivel == GlobalVariables.PessoaLogada.nivel).ToList();
                }
            }
        }


        private void BtMorador_Click(object sender, RoutedEventArgs e)
        {
            if (GlobalVariables.PessoaLogada == null)
            {
                var loginJanela = new Login() { Owner = this };
                loginJanela.ShowDialog();

                if (GlobalVariables.PessoaLogada != null)
                {
                    CarregarDadosLogin();
                    // The resident or vehicle read permission is checked only right after a fresh
                    // login here. A user who was already logged in reaches the resident view
                    // without this check.
                    var verificaAcessoMorador = Util.VerificarPermissao(GlobalVariables.PessoaLogada.nivel, "VDS.COND.MORADOR", "CON");
                    var verificaAcessoAutomovel = Util.VerificarPermissao(GlobalVariables.PessoaLogada.nivel, "VDS.COND.AUTOMOVEL", "CON");

                    if (!verificaAcessoMorador && !verificaAcessoAutomovel) { return; }
                }
                else { return; }
            }
            this.EsconderAbas();
            this.btMorador.Foreground = Application.Current.Resources["CorPrincipal"] as SolidColorBrush;
            this.imgAbaMorador.Visibility = Visibility.Visible;
            // Highlights the resident tab, then navigates to the resident list view.
            this.nvControl.NavigateTo<MoradoresExibicao>(() => new MoradoresExibicao(), true);

            this.GerenciarVisibilidadeBotoeira(true);
        }

        private void BtMonitoramento_Click(object sender, RoutedEventArgs e)
        {
            // Monitoring needs no login, so it is always reachable, including right after logout.
            this.carregaMonitoramento();
            this.GerenciarVisibilidadeBotoeira(true);
        }

        private void carregaMonitoramento()
        {
            this.EsconderAbas();
            this.btMonitoramento.Foreground = Application.Current.Resources["CorPrincipal"] as SolidColorBrush;
            this.imgAbaMonitora.Visibility = Visibility.Visible;
            // Besides the factory for a new view, an action is passed that calls OnNavigatedTo on
            // the monitoring view.
            this.nvControl.NavigateTo<Monitoramento>(() => new Monitoramento(this.UcMonitoramento_MostrarCorrespondencia), true, (tela) =>
            {
                tela.OnNavigatedTo();
            });
        }

        private void BotaoNovoVeiculo_Click(object sender, RoutedEventArgs e)
        {
            if (GlobalVariables.PessoaLogada == null)
            {
                var loginJanela = new Login() { Owner = this };
                loginJanela.ShowDialog();

                if (GlobalVariables.PessoaLogada != null)
                {
                    CarregarDadosLogin();
                }
                else { return; }
            }
            // The vehicle window is not tracked in a field, so it receives no biometric routing
            // and is not cleared on close.
            NovoVeiculo veiculoJanela = new NovoVeiculo(null) { Owner = this };
            veiculoJanela.Show();
        }

        /// <summary>
        /// Loads the side panel with the condominium's active virtual buttons, each with the output it fires and the
        /// icon of its receptor, padded with disabled placeholders.
        /// </summary>
        public void CarregarBotoesVirtuais()
        {
            using (var db = new IntegradorDbContext())
            {
                // Only active buttons of the current condominium are loaded, ordered by name. The
                // projection follows navigation properties from output to receptor to module, so
                // the receptor type, module name and model needed for the icon come from the same
                // query.
                var botoes = db.BotaoVirtual.Where(x => x.ativo && x.condominio_id == GlobalVariables.ID_CONDOMINIO)
                    .OrderBy(x => x.nome)
                    .Select(x => new
                    {
                        x.botao,
                        x.nome,
                        x.receptor_saida_id,
                        x.tempo_acionamento,
                        x.identifica_acionamento,
                        saida_numero = x.receptor_saida.numero,
                        receptorTipo = x.receptor_saida.receptor.receptor_tipo,
                        modulo = x.receptor_saida.receptor.modulo.nome,
                        x.receptor_saida.receptor.modulo.modulo_tipo_id,
                        x.receptor_saida.receptor.modulo.modelo
                    }).ToList();

                // Real rows are marked active with a transparent background, unlike the grey
                // inactive placeholders added afterwards. The icon name is chosen per row from
                // receptor type, module type and model.
                listaBotoes = new SortableBindingList<GlobalVariables.BotaoRow>(botoes.Select(x => new GlobalVariables.BotaoRow
                {
                    ativo = true,
                    botao = x.botao,
                    modulo = x.modulo,
                    nome = x.nome,
                    receptor_saida_id = x.receptor_saida_id,
                    botaoCorFundo = "Transparent",
                    botaoIcone = getBotaoIcone(x.receptorTipo, x.modulo_tipo_id, x.modelo),
                    receptorTipo = x.receptorTipo,
                    modulo_tipo_id = x.modulo_tipo_id,
                    modelo = x.modelo,
                    tempo_acionamento = x.tempo_acionamento,
                    identifica_acionamento = x.identifica_acionamento,
                    ellipse_visibility = Visibility.Collapsed,
                    saida_numero = x.saida_numero
                }));
            }

            // Padding happens after the database context is disposed, because it works only on the
            // in-memory list.
            AdicionarBotoesVazios(NUMERO_BOTOES_PAINEL);
            // Rebinding the list view to the new list replaces any previously displayed rows.
            lvBotoeira.ItemsSource = listaBotoes;
        }

        /// <summary>
        /// The side panel always shows at least this many buttons.
        /// </summary>
        private const int NUMERO_BOTOES_PAINEL = 10;

        /// <summary>
        /// Maps a button's receptor and module to an icon name, defaulting to "sensor_door". Reader
        /// modules are decided by model, stand-alone controllers by receptor type string, and the
        /// remaining module types by module type alone. Any unlisted combination keeps the default.
        /// For example, DC_Facial_2 gives "face", and a reader with an unlisted model gives
        /// "sensor_door".
        /// </summary>
        private string getBotaoIcone(string recTipo, int? moduloTipo, int? modeloTipo)
        {
            var retorno = "sensor_door";
            if (moduloTipo == null)
            {
                return retorno;
            }
            switch (moduloTipo)
            {
                case (int)ModuloTipo.DEVICE_READER:
                    switch (modeloTipo)
                    {
                        case (int)DispositivoTipoModelo.BIOMETRICO_20:
                            retorno = "fingerprint";
                            break;
                        case (int)DispositivoTipoModelo.BIOMETRICO_25:
                            retorno = "fingerprint";
                            break;
                        case (int)DispositivoTipoModelo.BIOMETRICO_50:
                            retorno = "fingerprint";
                            break;
                        case (int)DispositivoTipoModelo.BIOMETRICO_80:
                            retorno = "fingerprint";
                            break;
                        case (int)DispositivoTipoModelo.BIOMETRICO_90:
                            retorno = "fingerprint";
                            break;                       
                        case (int)DispositivoTipoModelo.FACIAL_PRO:
                            retorno = "face";
                            break;
                        case (int)DispositivoTipoModelo.FACIAL_ORI_ACE:
                            retorno = "face";
                            break;
                        case (int)DispositivoTipoModelo.WIEGAND:
                            retorno = "wifi_protected_setup";
                            break;
                        case (int)DispositivoTipoModelo.RS485:                            
                            retorno = "sensor_door";
                            break;
                        case (int)DispositivoTipoModelo.VEICULAR:
                            retorno = "directions_car";
                            break;
                    }
                    break;
                case (int)ModuloTipo.DEVICE_CONTROLLER_STAND_ALONE:
                    // This switch is on the receptor type string, so a null recTipo falls through
                    // to the default case.
                    switch (recTipo)
                    {
                        case ModuloReceptorTipo.BIOMETRICO:
                            retorno = "fingerprint";
                            break;
                        case ModuloReceptorTipo.FACIAL:
                            retorno = "face";
                            break;
                        case ModuloReceptorTipo.FECHADURA:
                            retorno = "sensor_door";
                            break;
                        case ModuloReceptorTipo.CARTAO:
                            retorno = "credit_card";
                            break;
                        case ModuloReceptorTipo.CONTROLE:
                            retorno = "settings_remote";
                            break;
                        case ModuloReceptorTipo.QRCODE:
                            retorno = "qr_code";
                            break;
                        case ModuloReceptorTipo.TAG:
                        // Both tag kinds share the vehicle icon.
                        case ModuloReceptorTipo.TAG_ALARME:
                            retorno = "directions_car";
                            break;
                        case ModuloReceptorTipo.CAMERA:
                            retorno = "videocam";
                            break;
                        case ModuloReceptorTipo.SEM_RECONHECIMENTO:
                            retorno = "sensor_door";
                            break;
                        case ModuloReceptorTipo.EQUIPAMENTO_INTEGRADOR:
                            retorno = "sensor_door";
                            break;
                        case ModuloReceptorTipo.SEM_COMPLETEMENTO:
                            retorno = "sensor_door";
                            break;
                        default:
                            retorno = "sensor_door";
                            break;
                    }
                    break;
                case (int)ModuloTipo.DEVICE_CONTROLLER_MULTI_MODULO:
                case (int)ModuloTipo.DC_Linear_1:
                case (int)ModuloTipo.DC_Linear_2:
                    retorno = "fingerprint";
                    break;
                case (int)ModuloTipo.DC_Placa_Rele_08:
                case (int)ModuloTipo.DC_Linear_4:            
                case (int)ModuloTipo.DC_Placa_Rele_01:
                case (int)ModuloTipo.DC_Placa_Rele_16:
                case (int)ModuloTipo.DC_Linear_5:
                    retorno = "sensor_door";
                    break;
                case (int)ModuloTipo.DC_Facial_1:
                case (int)ModuloTipo.DC_Facial_2:
                    retorno = "face";
                    break;
                case (int)ModuloTipo.DC_Monitora_Alarme_32:
                case (int)ModuloTipo.DC_Monitora_Alarme_8:
                    retorno = "videocam";
                    break;
            }

            return retorno;
        }

        public void AbrirBotoeiraJanela(int receptor_saida_id)
        {
            // The panel window is modal. Close is called once ShowDialog returns.
            var botoeiraJanela = new BotoeiraJanela(receptor_saida_id) { Owner = this };
            botoeiraJanela.ShowDialog();
            botoeiraJanela.Close();
        }

        private void Config_Click(object sender, RoutedEventArgs e)
        {
            // The panel is hidden before the login gate, so it stays hidden even when the login is
            // cancelled and Config never opens.
            this.GerenciarVisibilidadeBotoeira(false);
            if (GlobalVariables.PessoaLogada == null)
            {
                var loginJanela = new Login() { Owner = this };
                loginJanela.ShowDialog();

                if (GlobalVariables.PessoaLogada != null)
                {
                    CarregarDadosLogin();
                }
                else { return; }
            }

            this.EsconderAbas();
            this.btConfig.Foreground = Application.Current.Resources["CorPrincipal"] as SolidColorBrush;
            this.imgAbaConfig.Visibility = Visibility.Visible;
            this.nvControl.NavigateTo<ConfiguracaoExibicao>(() => new ConfiguracaoExibicao(), false);
        }

        private void BtVisita_Click(object sender, RoutedEventArgs e)
        {
            this.SelecionarMenuVisitante();
        }

        private void BtEventos_Click(object sender, RoutedEventArgs e)
        {
            // Module configuration runs before switching to the events view. This screen has no
            // login gate.
            ModuloController.ConfigurarModulos();

            this.EsconderAbas();
            this.GerenciarVisibilidadeBotoeira(false);
            this.btEventos.Foreground = Application.Current.Resources["CorPrincipal"] as SolidColorBrush;
            this.imgAbaEventos.Visibility = Visibility.Visible;
            this.nvControl.NavigateTo<EventoExibicao>(() => new EventoExibicao(), true);
        }

        /// <summary>
        /// Opens the visitor list, optionally filtered to active or expired visits. The flags go
        /// both to a newly created view and to the action run on the view, so the filter is passed
        /// either way. As with residents, the read permission is checked only after a fresh login.
        /// </summary>
        public void SelecionarMenuVisitante(bool visitasAtivas = false, bool expirados = false)
        {
            if (GlobalVariables.PessoaLogada == null)
            {
                var loginJanela = new Login() { Owner = this };
                loginJanela.ShowDialog();

                if (GlobalVariables.PessoaLogada != null)
                {
                    CarregarDadosLogin();
                    var verificaAcesso = Util.VerificarPermissao(GlobalVariables.PessoaLogada.nivel, "VDS.COND.VISITANTE", "CON");
                    if (!verificaAcesso) { return; }
                }
                else { return; }
            }
            this.GerenciarVisibilidadeBotoeira(true);
            this.nvControl.NavigateTo<ListaVisitantes>(() => new ListaVisitantes(visitasAtivas, expirados), true, (tela) =>
            {
                tela.SetFiltroECarregaBusca(visitasAtivas, expirados);
            });

            this.EsconderAbas();
            this.btVisita.Foreground = Application.Current.Resources["CorPrincipal"] as SolidColorBrush;
            this.imgAbaVisita.Visibility = Visibility.Visible;
        }

        private void BtLogs_Click(object sender, RoutedEventArgs e)
        {
            this.EsconderAbas();
            this.btLogs.Foreground = Application.Current.Resources["CorPrincipal"] as SolidColorBrush;
            this.imgAbaLogs.Visibility = Visibility.Visible;
            // Logs needs no login. The panel is hidden after navigating.
            this.nvControl.NavigateTo<Logs>(() => new Logs(), true);
            this.GerenciarVisibilidadeBotoeira(false);
        }

        /// <summary>
        /// Shows or hides the virtual button panel and its spacing columns. With sincronismo set,
        /// the buttons are reloaded first. If Logs, Events or Config is the current view, the
        /// method stops there so a sync never reopens the panel over those screens.
        /// </summary>
        public void GerenciarVisibilidadeBotoeira(bool exibirBotoeira, bool sincronismo = false)
        {
            if (sincronismo)
            {
                this.CarregarBotoesVirtuais();
                if (nvControl.IsCurrentViewIn(new Type[] { typeof(Logs), typeof(EventoExibicao), typeof(ConfiguracaoExibicao) }))
                    return;
            }

            //se existir botões ou se inicializa o servidor, por configuração ou por não ter ninguém cadastrado ainda então mostra a botoeira
            if ((exibirBotoeira && (this.listaBotoes?.Count() > 0)) || (!GlobalVariables.Conectar_equipamentos && exibirBotoeira == true))
            {
                gridBotoeira.Visibility = Visibility.Visible;
                // The panel column and its two spacer columns are opened together. The hide branch
                // sets all three back to 0.
                gridBotoeira.Width = 198;
                GlobalVariables.MainWindow.espacoBt1.Width = new System.Windows.GridLength(20);
                GlobalVariables.MainWindow.espacoBt2.Width = new System.Windows.GridLength(158);

                // In the sync path, the buttons were already reloaded at the top, so they are not
                // loaded twice.
                if (!sincronismo)
                    this.CarregarBotoesVirtuais();
            }
            else
            {
                gridBotoeira.Visibility = Visibility.Collapsed;
                gridBotoeira.Width = 0;
                GlobalVariables.MainWindow.espacoBt1.Width = new System.Windows.GridLength(0);
                GlobalVariables.MainWindow.espacoBt2.Width = new System.Windows.GridLength(0);
            }
        }

        /// <summary>
        /// Runs on the UI thread through Dispatcher.Invoke, which blocks the caller until it
        /// finishes. Every registration window that is currently open receives the capture. No
        /// window gets priority.
        /// </summary>
        public void BiometriaCapturada(long user_id, string image64)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (novoDispositivo != null)
                    novoDispositivo.FinalizarCapturaBiometria(user_id, image64);
                if (novoMorador != null)
                    novoMorador.FinalizarCapturaBiometria(user_id, image64);
                if (novoVisitante != null)
                    novoVisitante.FinalizarCapturaBiometria(user_id, image64);
            });
        }

        public void EventoPreCadastro(int? visitanteIdLocal, int? receptorSaida)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // This local shadows the field, so a window opened by a pre-registration event is
                // not stored in novoVisitante. Biometric events do not reach it, and
                // ShowNovoVisitanteWith does not see it as open.
                var novoVisitante = new NovoVisitante(visitanteIdLocal);
                novoVisitante.Owner = this;
                novoVisitante.Show();
                novoVisitante.Closed += (s, x) =>
                {
                    var currentView = nvControl.GetCurrentView<ListaVisitantes>();
                    currentView?.CarregarControleAcesso(true);
                    currentView?.DefinirFoco();
                };
            });
        }

        /// <summary>
        /// Status messages go only to the device and resident windows. An open visitor window
        /// receives nothing from this method.
        /// </summary>
        public void AtualizarStatusBiometriaCapturada(long user_id, string mensagem, bool erro = false)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (novoDispositivo != null)
                    novoDispositivo.AtualizarStatusCapturaBiometria(user_id, mensagem, erro);
                if (novoMorador != null)
                    novoMorador.AtualizarStatusCapturaBiometria(user_id, mensagem, erro);
            });
        }

        private void ListViewItem_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Adjusts the cmMenuUser items by position, so reordering that menu changes which entries
        /// these lines affect. There are three cases: the ADMINCA person, nobody logged in, and any
        /// other user. Item 1 doubles as "Logar" for guests and "Trocar usuário" otherwise. Item 3
        /// appears only for the admin on the server.
        /// </summary>
        private void BtMenuUser_Click(object sender, RoutedEventArgs e)
        {
            ContextMenu cm = this.FindResource("cmMenuUser") as ContextMenu;
            cm.PlacementTarget = sender as Button;
            cm.IsOpen = true;

            if (GlobalVariables.PessoaLogada?.pessoa == GlobalVariables.PESSOA_ADMINCA)
            {
                ((MenuItem)cm.Items[0]).Visibility = Visibility.Visible;
                ((MenuItem)cm.Items[1]).Header = "Trocar usuário";
                ((MenuItem)cm.Items[2]).Visibility = Visibility.Visible;
                ((MenuItem)cm.Items[3]).Visibility = GlobalVariables.SERVIDOR ? Visibility.Visible : Visibility.Collapsed;
                ((MenuItem)cm.Items[4]).Visibility = Visibility.Visible;
            }
            else if (GlobalVariables.PessoaLogada?.pessoa == null)
            {
                ((MenuItem)cm.Items[0]).Visibility = Visibility.Collapsed;
                ((MenuItem)cm.Items[2]).Visibility = Visibility.Collapsed;
                ((MenuItem)cm.Items[3]).Visibility = Visibility.Collapsed;
                ((MenuItem)cm.Items[4]).Visibility = Visibility.Collapsed;
                ((MenuItem)cm.Items[1]).Header = "Logar";
            }
            else
            {
                ((MenuItem)cm.Items[0]).Visibility = Visibility.Collapsed;
                ((MenuItem)cm.Items[1]).Header = "Trocar usuário";
                ((MenuItem)cm.Items[2]).Visibility = Visibility.Visible;
                ((MenuItem)cm.Items[3]).Visibility = Visibility.Collapsed;
                ((MenuItem)cm.Items[4]).Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Logs out and resets the UI to guest. The logout is logged with the name, which may be
        /// null. The monitoring view is shown, and Config is hidden. The "new" menu entries and the
        /// resident and visitor buttons are made visible again.
        /// </summary>
        private void BtSair_Click(object sender, RoutedEventArgs e)
        {
            LogManager.Add(ModuloTipo.INTEGRADOR, Util.GetIPMachine(), LogTipo.LOG_INFORMATION, "Logout de " + GlobalVariables.PessoaLogada?.nome);
            GlobalVariables.PessoaLogada = null;
            CarregarDadosLogin();
            carregaMonitoramento();
            this.btConfig.Visibility = Visibility.Collapsed;
            ContextMenu cm = GlobalVariables.MainWindow.FindResource("cmNovo") as ContextMenu;
            ((MenuItem)cm.Items[0]).Visibility = Visibility.Visible;
            ((MenuItem)cm.Items[1]).Visibility = Visibility.Visible;
            ((MenuItem)cm.Items[2]).Visibility = Visibility.Visible;
            ((MenuItem)cm.Items[3]).Visibility = Visibility.Visible;
            this.btMorador.Visibility = Visibility.Visible;
            this.btVisita.Visibility = Visibility.Visible;
            this.NovoPrincipal.Visibility = Visibility.Visible;

            // Each group of rows is restored only if it is currently collapsed to 0. Rows that
            // were already visible keep their heights.
            if (novoLinha1.Height == new GridLength(0))
            {
                novoLinha1.Height = new System.Windows.GridLength(20);
                novoLinha2.Height = new System.Windows.GridLength(40);
                novoLinha3.Height = new System.Windows.GridLength(25);
                novoLinha4.Height = new System.Windows.GridLength();
            }
            if (moradorLinha1.Height == new GridLength(0))
            {
                moradorLinha1.Height = new System.Windows.GridLength(10);
                moradorLinha2.Height = new System.Windows.GridLength(42);
            }
            if (visitanteLinha1.Height == new GridLength(0))
            {
                visitanteLinha1.Height = new System.Windows.GridLength(10);
                visitanteLinha2.Height = new System.Windows.GridLength(42);
            }
        }
        private void Main_Closing(object sender, CancelEventArgs e)
        {


        }

        /// <summary>
        /// Attached in SetNotifyIcon. While _isExit is false, closing only hides the window, so the
        /// app keeps running and can be reopened from the tray.
        /// </summary>
        public void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (!_isExit)
            {
                e.Cancel = true;
                this.Hide();
            }
        }

        /// <summary>
        /// Can be called from any thread because it goes through the dispatcher. A visible window
        /// is restored from minimized and brought to the front. A hidden one is shown again.
        /// </summary>
        public void ShowMainWindow()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (this.IsVisible)
                {
                    if (this.WindowState == WindowState.Minimized)
                    {
                        this.WindowState = WindowState.Normal;
                    }
                    this.Activate();
                }
                else
                {
                    this.Show();
                }
            });
        }
        /// <summary>
        /// Wires close-to-tray behaviour and creates the tray icon. Double-click and "Abrir" reopen
        /// the window, and "Fechar" runs the login-guarded shutdown. Everything goes through
        /// GlobalVariables.MainWindow, which the constructor set to this instance before calling
        /// here.
        /// </summary>
        private void SetNotifyIcon()
        {
            GlobalVariables.MainWindow.Closing += new CancelEventHandler(GlobalVariables.MainWindow.MainWindow_Closing);
            GlobalVariables.MainWindow._notifyIcon = new System.Windows.Forms.NotifyIcon();

            GlobalVariables.MainWindow._notifyIcon.DoubleClick +=
                delegate (object s, EventArgs args)
                {
                    GlobalVariables.MainWindow.ShowMainWindow();
                };

            GlobalVariables.MainWindow._notifyIcon.Icon = Properties.Resources.IconBackground;
            GlobalVariables.MainWindow._notifyIcon.Visible = true;
            GlobalVariables.MainWindow._notifyIcon.ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
            GlobalVariables.MainWindow._notifyIcon.ContextMenuStrip.Items.Add("Abrir").Click += (s, e) => ShowMainWindow();
            GlobalVariables.MainWindow._notifyIcon.ContextMenuStrip.Items.Add("Fechar").Click += (s, e) => EncerrarIntegrador();
        }

        public void KillNotifyIcon()
        {
            // The icon is hidden before it is disposed so it leaves the tray immediately. The
            // field is then nulled, so a second call does nothing. Any exception during disposal
            // is swallowed.
            try
            {
                if (GlobalVariables.MainWindow?._notifyIcon != null)
                {
                    GlobalVariables.MainWindow._notifyIcon.Visible = false;
                    GlobalVariables.MainWindow._notifyIcon.Dispose();
                    GlobalVariables.MainWindow._notifyIcon = null;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// The current user is logged out first, so cancelling the following login leaves the app
        /// in guest state rather than restoring the previous user.
        /// </summary>
        private void BtTrocarUsuario_Click(object sender, RoutedEventArgs e)
        {
            LogManager.Add(ModuloTipo.INTEGRADOR, Util.GetIPMachine(), LogTipo.LOG_INFORMATION, "Logout de " + GlobalVariables.PessoaLogada?.nome);
            GlobalVariables.PessoaLogada = null;
            CarregarDadosLogin();
            carregaMonitoramento();

            var loginJanela = new Login() { Owner = this };
            loginJanela.ShowDialog();

            if (GlobalVariables.PessoaLogada != null)
            {
                CarregarDadosLogin();
            }
        }

        private void BtRtsp_Click(object sender, RoutedEventArgs e)
        {
            // Each click opens a new camera window. The field keeps only the latest one.
            cameraRtspJanela = new CameraRtspJanela();
            cameraRtspJanela.Owner = this;
            cameraRtspJanela.Show();
        }

        /// <summary>
        /// Opens a visitor window for an authorization or visitor, on the UI thread. It does
        /// nothing when nobody is logged in or a visitor window is already tracked. On close,
        /// closeAction runs first, receiving the field's current value, and only then is the field
        /// cleared, if it still points to this window.
        /// </summary>
        public void ShowNovoVisitanteWith(int? autorizacao_id_local, int? visitante_id_local = null, Action<NovoVisitante> closeAction = null)
        {
            this.Dispatcher.Invoke(() =>
            {
                if (GlobalVariables.PessoaLogada == null || novoVisitante != null)
                    return;

                var janela = new NovoVisitante(visitante_id_local, autorizacao_id_local, null, null);
                novoVisitante = janela;
                novoVisitante.Owner = this;
                novoVisitante.Show();
                novoVisitante.Closed += (s, x) =>
                {
                    closeAction?.Invoke(novoVisitante);
                    if (GlobalVariables.MainWindow.novoVisitante == janela) GlobalVariables.MainWindow.novoVisitante = null;
                };
            });
        }

        private void Main_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }

        private void btCorrespondencia_Click(object sender, RoutedEventArgs e)
        {
            if (GlobalVariables.PessoaLogada == null)
            {
                var loginJanela = new Login() { Owner = this };
                loginJanela.ShowDialog();

                if (GlobalVariables.PessoaLogada != null)
                {
                    CarregarDadosLogin();
                }
                else { return; }
            }
            // The panel is requested visible before the correspondence screen opens.
            GerenciarVisibilidadeBotoeira(true);
            AbrirCorrespondenciaTela();
        }

        /// <summary>
        /// Switches to the correspondence screen, optionally for one unit. The monitoring callback
        /// reaches this method directly, without the login gate used by the sidebar button. Only
        /// the panel's Visibility is set here, not its width or spacer columns.
        /// </summary>
        public void AbrirCorrespondenciaTela(int? unidade = null)
        {
            this.EsconderAbas();
            this.btCorrespondencia.Foreground = Application.Current.Resources["CorPrincipal"] as SolidColorBrush;
            gridBotoeira.Visibility = Visibility.Visible;
            this.imgAbaCorrespondencia.Visibility = Visibility.Visible;
            this.nvControl.NavigateTo<CorrespondenciaExibicao>(() => new CorrespondenciaExibicao(unidade), false);
        }

        private void btTotemFila_Click(object sender, RoutedEventArgs e)
        {
            if (GlobalVariables.PessoaLogada == null)
            {
                var loginJanela = new Login() { Owner = this };
                loginJanela.ShowDialog();

                if (GlobalVariables.PessoaLogada != null)
                {
                    CarregarDadosLogin();
                }
                else { return; }
            }
            // Same order as correspondence: login gate, panel request, then the totem queue
            // screen.
            GerenciarVisibilidadeBotoeira(true);
            AbrirTotemFilaTela();
        }

        public void AbrirTotemFilaTela()
        {
            this.EsconderAbas();
            this.btTotemFila.Foreground = Application.Current.Resources["CorPrincipal"] as SolidColorBrush;
            gridBotoeira.Visibility = Visibility.Visible;
            this.imgAbaTotemFila.Visibility = Visibility.Visible;
            this.nvControl.NavigateTo<TotemFilaExibicao>(() => new TotemFilaExibicao(), false);
        }

        /// <summary>
        /// Callback handed to the monitoring view so it can jump to a unit's correspondence.
        /// </summary>
        public void UcMonitoramento_MostrarCorrespondencia(int unidade)
        {
            this.AbrirCorrespondenciaTela(unidade);
        }

        private void BtEncerrar_Click(object sender, RoutedEventArgs e)
        {
            this.EncerrarIntegrador();
        }

        /// <summary>
        /// Shuts the application down. A logged-in person is required, and a login is requested if
        /// there is none. The shutdown is logged under that person's name. The tray icon is
        /// removed, and the process is killed, which ends it immediately without raising Closing.
        /// </summary>
        private void EncerrarIntegrador()
        {
            //se nao tem usuario logado, requisitar login
            if (GlobalVariables.PessoaLogada?.pessoa == null)
            {
                var loginJanela = new Login() { Owner = this };
                loginJanela.ShowDialog();
                if (GlobalVariables.PessoaLogada?.pessoa == null)
                    return;
            }

            LogManager.Add(ModuloTipo.INTEGRADOR, Util.GetIPMachine(), LogTipo.LOG_WARNING, "Sistema encerrado por " + GlobalVariables.PessoaLogada.nome);

            _notifyIcon.Visible = false;
            Application.Current.Dispatcher.Invoke(() =>
            {
                _notifyIcon.Dispose();
            });

            // Killing the process bypasses MainWindow_Closing, which would otherwise cancel the
            // close while _isExit is false.
            Process.GetCurrentProcess().Kill();
        }

        private void btAtualizar_Click(object sender, RoutedEventArgs e)
        {
            // The updater runs on a thread-pool task so the UI stays responsive. Its result is not
            // observed here.
            Task.Factory.StartNew(() =>
            {
                UpdateController.ExecutarAtualizadorExe();
            });
        }

        private void BtReiniciar_Click(object sender, RoutedEventArgs e)
        {
            // Starts a new instance from the resource assembly's location and then kills the
            // current process, so the restart does not depend on any close handler.
            Process.Start(Application.ResourceAssembly.Location);
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Fires the output bound to a clicked virtual button. A guest is sent to login, and the
        /// method returns even if the login succeeds, so the user must click again. The acionando
        /// flag drops clicks while a firing is still running.
        /// </summary>
        private void BtBotaVirtual_Click(object sender, RoutedEventArgs e)
        {
            if (GlobalVariables.PessoaLogada == null)
            {
                var loginJanela = new Login() { Owner = GlobalVariables.MainWindow };
                loginJanela.ShowDialog();

                if (GlobalVariables.PessoaLogada != null)
                    GlobalVariables.MainWindow.CarregarDadosLogin();

                return;
            }

            if (!acionando)
            {
                using var db = new IntegradorDbContext();
                {
                    acionando = true;

                    // The button's content Grid carries the BotaoRow as its DataContext, which is
                    // how the clicked row is identified.
                    GlobalVariables.BotaoRow botaoVirtual = ((Grid)((Button)sender).Content).DataContext as GlobalVariables.BotaoRow;
                    Dispositivo dispAcionamento = null;
                    ControleBusca.ItenBusca itemReturn = null;
                    // Buttons that require identification open the panel window for that output
                    // instead of firing directly, and release the guard at once.
                    if (botaoVirtual.identifica_acionamento == true)
                    {
                        GlobalVariables.MainWindow.AbrirBotoeiraJanela(botaoVirtual.receptor_saida_id);
                        acionando = false;
                        return;
                    }

                    // The firing runs off the UI thread. With Conectar_equipamentos set, this
                    // instance drives the output through AcionamentoController. Otherwise the
                    // request goes to the server through the hub client, and the panel is
                    // refreshed back on the UI thread.
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            if (GlobalVariables.Conectar_equipamentos)
                            {
                                AcionamentoController.AcionarSaida(
                                    saidaId: botaoVirtual.receptor_saida_id,
                                    dispositivoAcionamento: dispAcionamento?.id_local,
                                    envia_comando_dispositivo: true,
                                    tempo_acionamento: botaoVirtual.tempo_acionamento,
                                    moradorIdLocal: itemReturn?.MoradorIdLocal,
                                    visitanteIdLocal: itemReturn?.VisitanteIdLocal,
                                    autorizacaoIdLocal: itemReturn?.AutorizacaoIdLocal,
                                    usuarioId: GlobalVariables.PessoaLogada.id_local
                                    );
                            }
                            else
                            {
                                LogManager.Add(ModuloTipo.INTEGRADOROLD, Util.GetIPMachine(), LogTipo.LOG_INFORMATION, "Acionamento de botoeira feito por: " + GlobalVariables.PessoaLogada.nome);
                                HubClientController.AcionarBotaoVirtual(
                                    receptor_saida_id: botaoVirtual.receptor_saida_id,
                                    dispositivoIdLocal: dispAcionamento?.id_local,
                                    salvaEvento: true,
                                    tempoAcionamento: botaoVirtual.tempo_acionamento,
                                    moradorIdLocal: itemReturn?.MoradorIdLocal,
                                    visitanteIdLocal: itemReturn?.VisitanteIdLocal,
                                    AutorizacaoIdLocal: itemReturn?.AutorizacaoIdLocal,
                                    AcionadoPorPessoaIdLocal: GlobalVariables.PessoaLogada.id_local
                                    );
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    GlobalVariables.MainWindow.GerenciarVisibilidadeBotoeira(true);
                                });
                            }
                        }
                        catch (Exception err)
                        {
                            // Failures are logged rather than shown. The finally block below still
                            // releases the guard, so one error does not lock the panel.
                            LogManager.Add(null, LogTipo.LOG_ERROR, "Erro ao acionar botoeira - Exceção: " + err.Message + "----- " + err.StackTrace);
                        }
                        finally
                        {
                            acionando = false;
                        }
                    });

                    if (dispAcionamento != null && (dispAcionamento.visitante_id_local != null || dispAcionamento.autorizacao_acesso_id_local != null))
                    {
                        // Handles the passage for the visitor or authorization linked to the
                        // firing device, keeping the device entry.
                        VisitanteController.TratarPassagem(null, botaoVirtual.receptor_saida_id, dispAcionamento.id_local, excluirDispositivo: false, escreveDispositivo: true, GlobalVariables.PessoaLogada?.pessoa);
                    }
                }
            }
        }

        private void btAtualizarIntegrador_Click(object sender, RoutedEventArgs e)
        {
            // Asks for confirmation with the custom message box. Only Yes starts the server
            // update, which runs synchronously on the UI thread.
            var result = MessageBoxPersonalizada.Show(this, "Deseja atualizar o integrador para última versão disponível?", "Atenção", "warning", "YesNo", null);
            if (result == System.Windows.MessageBoxResult.Yes)
            {
                UpdateController.ExecutarAtualizacaoServer();
            }
        }

        /// <summary>
        /// Shows a routine status message in the status label, but only to the ADMINCA person.
        /// Everyone else gets the label cleared. Both paths go through the dispatcher, so
        /// background routines can call this directly.
        /// </summary>
        public void AtualizarStatusRotina(string msg)
        {
            if (GlobalVariables.PessoaLogada?.pessoa == GlobalVariables.PESSOA_ADMINCA)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    GlobalVariables.MainWindow.lblCursorPosition.Text = msg;
                });
            }
            else
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    GlobalVariables.MainWindow.lblCursorPosition.Text = "";
                });
            }
        }
    }
}
