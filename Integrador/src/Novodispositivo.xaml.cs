/*
 * Registers a new access credential for a resident, or edits an existing one, in a WPF window. The
 * credential can be a remote control, card, fingerprint, passive tag, password, plate or face. The
 * constructor fills the combos, optionally loads a stored credential and a resident, and
 * subscribes to "unregistered device" events from the global controller lists so a device read
 * elsewhere can fill the serial fields; JanelaDispositivo_Closed removes those subscriptions.
 * Block, unit and resident combos cascade through their SelectionChanged handlers. Type and group
 * selection call CarregarTipoDispositivo, which shows one input panel and sizes the window. Two
 * key handlers share a Stopwatch and a Queue of keys to tell a reader's fast burst from manual
 * typing. BtSalvar_Click validates the input, writes the Dispositivo row, pushes it to the
 * equipment or the hub on a background task, raises DispositivoCadastrado and closes the window.
 */
using AForge.Video;
using MiveMex.DB;
using MiveMex.DB.Model;
using Dispositivo = MiveMex.DB.Model.Dispositivo;
using MiveMex.DB.Repository;
using MiveMex.DB.Utility;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using MiveMex.Support;
using Integrador.Connectivity;
using Integrador.Connectivity.SignalR.Client;
using Integrador.Controller;
using Integrador.Controller.Nice;
using Integrador.Utility.Extension;
using Integrador.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Combo = Integrador.Utility.Combo;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;

namespace Integrador
{
    public partial class NovoDispositivo : Window
    {
        /// <summary>
        /// Computed once in the constructor from the logged person's level and handed to
        /// Combo.CarregarMoradores each time a unit is picked.
        /// </summary>
        private bool permicaoCadastraCAVeiculo;
        private bool permicaoCadastraCAMorador;

        /// <summary>
        /// Kept in a field so the dialog and its FotoCapturada subscription exist while
        /// NovaFoto_Click shows it modally.
        /// </summary>
        private NovaFoto novaFoto;

        /// <summary>
        /// The credential being edited, or null for a new one. After a successful save it is
        /// replaced by the stored row. CbBloco_SelectionChanged also reads its unidade_id to
        /// preselect the unit.
        /// </summary>
        private Dispositivo dispositivo;
        /// <summary>
        /// The id_local of the resident the form is bound to; 0 means none. CarregarMorador,
        /// CarregarBiometria and SalvarArquivos read it.
        /// </summary>
        private int moradorSelecionadoIdLocal;

        public event DispositivoCadastrado DispositivoCadastrado;

        /// <summary>
        /// Pairs a display name with an icon image.
        /// </summary>
        public class Impressoras
        {
            public string Nome { get; set; }
            public BitmapImage Icone { get; set; }
        }

        /// <summary>
        /// File path set by NovaFoto_FotoCapturada. A new facial credential cannot be saved while
        /// it is blank, and BtSalvar_Click reads this file's bytes into the gallery.
        /// </summary>
        private string caminhoNovaFoto;


        /// <summary>
        /// Set from the selected group in CbGrupo_SelectionChanged and null until then.
        /// BtSalvar_Click reads .Value for card and tag serials, so a group must have been chosen
        /// through that handler first.
        /// </summary>
        private EquipamentoFabricante? equipamentoFabricante;


        /// <summary>
        /// Set by the key handlers: true after a pause longer than their threshold, false while
        /// keys arrive faster than it.
        /// </summary>
        public bool EntradaSerialManual { get; private set; }
        /// <summary>
        /// Shared by both key handlers: the stopwatch measures the gap since the last queued key,
        /// and the queue holds the keys of the current burst until enough arrive to assemble a
        /// serial.
        /// </summary>
        private Stopwatch swKeyDispositivo;
        private Queue<Key> filaKeyDispositivo;

        /// <summary>
        /// The group's registering-device manufacturer, also set in CbGrupo_SelectionChanged. It
        /// changes how GetSerial validates cards and whether the key handlers run at all.
        /// </summary>
        private EquipamentoFabricante? cadastradoraFabricante;


        /// <summary>
        /// Both ids are optional. dispositivoIdLocal opens an existing credential for editing.
        /// moradorIdLocal fixes the resident for a new credential and locks the block, unit and
        /// resident combos.
        /// </summary>
        public NovoDispositivo(int? dispositivoIdLocal = null, int? moradorIdLocal = null)
        {
            // The combos are filled before CarregarDispositivo and CarregarMorador run, because
            // those set SelectedValue on them and need the items already loaded.
            InitializeComponent();
            CloseButton.Click += (s, e) => Close();
            
            CarregarGrupos();
            CarregarComboTipoDispositivos();

            CarregarTipoEntrada();

            permicaoCadastraCAVeiculo = Util.VerificarPermissao(GlobalVariables.PessoaLogada?.nivel, "VDS.CAVEICULO", "INS");
            permicaoCadastraCAMorador = Util.VerificarPermissao(GlobalVariables.PessoaLogada?.nivel, "VDS.CAPESSOA", "INS");


            // Edit mode: the stored row gives both the resident and the block to preselect.
            if (dispositivoIdLocal != null)
            {
                using (var bd = new IntegradorDbContext())
                {
                    dispositivo = bd.Dispositivo.FirstOrDefault(x => x.id_local == dispositivoIdLocal);
                    if (dispositivo != null)
                        moradorSelecionadoIdLocal = dispositivo.morador_id_local ?? 0;
                    titulo.Text = "Credencial";
                    Combo.CarregarBlocos(ref cbBloco, GlobalVariables.ID_CONDOMINIO, dispositivo.unidade.bloco_id);
                }
            }
            else if (moradorIdLocal != null)
            {
                // A new credential for a given resident; CarregarMorador then selects and locks
                // that resident.
                moradorSelecionadoIdLocal = moradorIdLocal ?? 0;
            }

            // Without a credential to edit, blocks load with nothing preselected.
            if (dispositivoIdLocal == null)
                Combo.CarregarBlocos(ref cbBloco, GlobalVariables.ID_CONDOMINIO, null);

            // When editing, the serial, password and counter boxes are read-only, so the stored
            // values shown by CarregarDispositivo cannot be retyped.
            if (dispositivoIdLocal != null)
            {
                tbSerialCartao.IsReadOnly = true;
                tbSerialControle.IsReadOnly = true;
                tbSerialTagPassivo.IsReadOnly = true;
                tbSenha.IsReadOnly = true;
                tbConfirmarSenha.IsReadOnly = true;
                tbContador.IsReadOnly = true;
            }

            // CarregarDispositivo selects group and type first. CarregarMorador then drives the
            // block, unit and resident cascade. It locks the combos only when the window was
            // opened for a specific resident.
            CarregarDispositivo();
            CarregarMorador(moradorIdLocal != null);

            // The last type remembered in GlobalVariables overrides the type of an edited
            // credential.
            if (GlobalVariables.DispositivoTipo != null)
                cbTipoDispositivo.SelectedValue = GlobalVariables.DispositivoTipo;

            // SelectedValue is the Item2 string from CarregarComboTipoDispositivos, so "3" becomes
            // 3. An empty selection passes null and shows the empty layout.
            CarregarTipoDispositivo(cbTipoDispositivo.SelectedValue == null ? (int?)null : int.Parse(cbTipoDispositivo.SelectedValue.ToString()));
            // The remembered entry method is applied to both the card combo and the tag combo,
            // since both share the same value list.
            if (GlobalVariables.MetodoEntradaDispositivo != null)
            {
                cbMetodoEntradaCartao.SelectedValue = (int?)GlobalVariables.MetodoEntradaDispositivo;
                cbMetododEntradaTagPassivo.SelectedValue = (int?)GlobalVariables.MetodoEntradaDispositivo;
            }

            // The guard controllers are global and outlive this window, so each subscription added
            // here is removed again in JanelaDispositivo_Closed.
            if (GlobalVariables.ModuloGuaritaAtivo())
            {
                if (GlobalVariables.listGuaritaController != null)
                {
                    foreach (GuaritaController guarita in GlobalVariables.listGuaritaController)
                    {
                        guarita.EventoDispositivoNaoCadastradoGuarita += GuaritaController_EventoDispositivoNaoCadastrado;
                    }
                }
            }

            if (GlobalVariables.IntelbrasMip1000Ativo())
            {
                if (GlobalVariables.listIntelbrasMip1000Controller != null)
                {
                    foreach (var mip1000o in GlobalVariables.listIntelbrasMip1000Controller)
                    {
                        mip1000o.EventoDispositivoNaoCadastradoMip += Mip1000Controller_EventoDispositivoNaoCadastrado;
                    }
                }
            }

            // Turnstile controllers are subscribed whenever their list exists, with no module
            // check, unlike the two blocks above.
            if (GlobalVariables.listCatracaController != null)
            {
                foreach (var catraca in GlobalVariables.listCatracaController)
                {
                    catraca.EventoDispositivoNaoCadastrado += CatracaController_EventoDispositivoNaoCadastrado;
                }
            }
        }


        /// <summary>
        /// Copies a stored credential into the form. It does nothing for a new one.
        /// </summary>
        private void CarregarDispositivo()
        {
            if (dispositivo == null)
                return;

            // tipo grupo
            cbGrupo.SelectedValue = dispositivo.grupo_id;
            cbTipoDispositivo.SelectedValue = dispositivo.tipo_id;

            // 700 is the default height for the stored layout; the card case below lowers it.
            janelaDispositivo.Height = 700;
            OcultarCampos();

            // serial
            var serial = dispositivo.serial_exibicao;
            // Cards and tags are shown in the form the user typed (serial_exibicao). The stored
            // serial is the fallback when that is blank.
            if (string.IsNullOrWhiteSpace(serial))
                serial = dispositivo.serial;

            // Verifica dispositivo
            switch (dispositivo.tipo_id)
            {
                case 5:
                    ucCadastroBio.DigitalNum = dispositivo.fingerprint_id;
                    break;
                case 3:
                    tbSerialCartao.Text = serial;
                    janelaDispositivo.Height = 350;
                    break;
                case 6:
                    tbSerialTagPassivo.Text = serial;
                    break;
                case 1:
                    tbSerialControle.Text = dispositivo.serial;
                    tbContador.Text = dispositivo.contador;
                    break;
                case 7:
                    tbSenha.Text = "******";
                    tbConfirmarSenha.Text = "******";
                    break;
            }
        }


        /// <summary>
        /// Selects the bound resident in the cascade and, when preSelecao is true, locks the combos
        /// with the disabled style.
        /// </summary>
        private void CarregarMorador(bool preSelecao)
        {
            // 0 means the window has no bound resident, so the combos stay free.
            if (moradorSelecionadoIdLocal == 0)
                return;

            using (var bd = new IntegradorDbContext())
            {
                var moradorSelec = bd.Morador.FirstOrDefault(x => x.id_local == moradorSelecionadoIdLocal);
                if (moradorSelec == null)
                    return;

                // Condomínio
                Combo.CarregarBlocos(ref cbBloco, moradorSelec.condominio_id, moradorSelec.unidade.bloco_id);

                // Each SelectedValue assignment fires that combo's handler. Block loads units, and
                // unit loads residents, so the order block, unit, resident must be kept for the
                // later values to exist.
                cbBloco.SelectedValue = moradorSelec.unidade.bloco_id;
                // Bloco
                cbUnidade.SelectedValue = moradorSelec.unidade_id;

                // Morador
                cbMorador.SelectedValue = moradorSelec.id_local;
            }

            // Editing an existing credential passes false, so the combos stay enabled and the user
            // can move the credential to another resident.
            cbBloco.IsEnabled = !preSelecao;
            cbUnidade.IsEnabled = !preSelecao;
            cbMorador.IsEnabled = !preSelecao;
            btNovo.IsEnabled = !preSelecao;

            if (!cbBloco.IsEnabled)
                cbBloco.Style = (Style)FindResource("cbStyleDesabilitado");
            if (!cbUnidade.IsEnabled)
                cbUnidade.Style = (Style)FindResource("cbStyleDesabilitado");
            if (!cbMorador.IsEnabled)
                cbMorador.Style = (Style)FindResource("cbStyleDesabilitado");

        }

        /// <summary>
        /// Hidden rather than Collapsed, so the panels keep their layout space; only the window
        /// height changes between types.
        /// </summary>
        private void OcultarCampos()
        {
            controleCadastro.Visibility = Visibility.Hidden;
            cartaoCadastro.Visibility = Visibility.Hidden;
            bioCadastro.Visibility = Visibility.Hidden;
            tagCadastro.Visibility = Visibility.Hidden;
            senhaCadastro.Visibility = Visibility.Hidden;
            placaCadastro.Visibility = Visibility.Hidden;
            facialCadastro.Visibility = Visibility.Hidden;

        }

        /// <summary>
        /// Loads the active, non-visitor groups for the condominium (and COND_PAI, through
        /// WhereCondominioId), sorted by name.
        /// </summary>
        private void CarregarGrupos()
        {
            using (var bd = new IntegradorDbContext())
            {
                var grupos = bd.Grupo.WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI)
                    .Where(x => x.ativo && !x.visitante)
                    .OrderBy(x => x.nome)
                    .ToList();

                cbGrupo.DisplayMemberPath = "nome";
                // SelectedValue is the grupo id; BtSalvar_Click and LerControle_Click cast it
                // straight to int.
                cbGrupo.SelectedValuePath = "grupo";
                cbGrupo.ItemsSource = grupos;
                // Starts with no group selected, so equipamentoFabricante stays null until the
                // user or CarregarDispositivo picks one.
                cbGrupo.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Centers on the application's main window, not on the screen. Example: main window Left
        /// 100, Width 1200, this window 600 wide gives Left = 100 + (1200 - 600) / 2 = 400.
        /// </summary>
        private void CenterWindowOnScreen()
        {
            Window mw = Application.Current.MainWindow;
            this.Left = mw.Left + (mw.Width - this.ActualWidth) / 2;
            this.Top = mw.Top + (mw.Height - this.ActualHeight) / 2;
        }

        /// <summary>
        /// The type codes are strings in Item2. The blank entry "0" lets the form show nothing, and
        /// BtSalvar_Click rejects type 0 as missing.
        /// </summary>
        public void CarregarComboTipoDispositivos()
        {
            var tiposDispositivos = new List<Tuple<string, string>>();

            tiposDispositivos.Add(new Tuple<string, string>("", "0"));
            tiposDispositivos.Add(new Tuple<string, string>("Controle TX", "1"));
            tiposDispositivos.Add(new Tuple<string, string>("Cartão", "3"));
            tiposDispositivos.Add(new Tuple<string, string>("Biometria", "5"));
            tiposDispositivos.Add(new Tuple<string, string>("Tag passivo", "6"));
            tiposDispositivos.Add(new Tuple<string, string>("Senha", "7"));
            tiposDispositivos.Add(new Tuple<string, string>("Placa", "9"));
            tiposDispositivos.Add(new Tuple<string, string>("Facial", "11"));

            cbTipoDispositivo.ItemsSource = tiposDispositivos;
            cbTipoDispositivo.DisplayMemberPath = "Item1";
            cbTipoDispositivo.SelectedValuePath = "Item2";
        }

        /// <summary>
        /// Reads the new item's code and redraws the form for it.
        /// </summary>
        private void CbTipoDispositivo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Combo tipo de dispositivo para cadastrar
            var item = ((Tuple<string, string>)e.AddedItems[0]);

            // A missing code shows the empty layout.
            if (item?.Item2 == null)
            {
                CarregarTipoDispositivo(null);
                return;
            }

            
            CarregarTipoDispositivo(short.Parse(((Tuple<string, string>)e.AddedItems[0])?.Item2));
        }

        /// <summary>
        /// Shows the panel for a type code, sets the window height and recenters. A non-null type
        /// is saved as the default together with the current entry method.
        /// </summary>
        private void CarregarTipoDispositivo(int? tipoDispositivo)
        {
            spMensagemGeral.Visibility = Visibility.Hidden;
            // codigo para visibilidade dependendo do tipo de dispositivo
            if (tipoDispositivo != null)
                SetUpController.SalvarPadraoInputs(GlobalVariables.MetodoEntradaDispositivo, tipoDispositivo);

            //Visibilidade
            int.TryParse(tipoDispositivo != null ? tipoDispositivo.ToString() : null, out int entradaFormatada);
            // TryParse of null leaves 0, so a null type uses the empty case. A code with no case,
            // such as 2, leaves the panels as they are and only recenters.
            switch (entradaFormatada)
            {
                case 0: // Vazio
                    OcultarCampos();
                    janelaDispositivo.Height = 269;
                    break;
                case 1: // - Controle
                    OcultarCampos();
                    controleCadastro.Visibility = Visibility.Visible;
                    janelaDispositivo.Height = 350;
                    break;
                case 3: // - Cartão
                    OcultarCampos();
                    cartaoCadastro.Visibility = Visibility.Visible;
                    janelaDispositivo.Height = 350;
                    break;
                // The biometric height depends on the group's manufacturer and is set inside
                // CarregarBiometria.
                case 5:// - Bio
                    OcultarCampos();
                    CenterWindowOnScreen();
                    CarregarBiometria();
                    break;
                case 6:// - Tag
                    OcultarCampos();
                    tagCadastro.Visibility = Visibility.Visible;
                    janelaDispositivo.Height = 350;
                    break;
                case 7:// - Senha
                    OcultarCampos();
                    senhaCadastro.Visibility = Visibility.Visible;
                    janelaDispositivo.Height = 400;
                    break;
                case 9:// - Placa
                    OcultarCampos();
                    placaCadastro.Visibility = Visibility.Visible;
                    janelaDispositivo.Height = 315;
                    // The plate is not typed here; BtSalvar_Click takes it from the resident's
                    // vehicle. This line only tells the user which resident it comes from.
                    var comboMoradorSelecionado = (ComboValues)cbMorador.SelectedItem;
                    if (comboMoradorSelecionado != null)
                        tbPlaca.Text = "Placa será cadastrada para o veículo " + comboMoradorSelecionado.nome;
                    break;
                // The facial panel is shown even when facial capture is off; only the warning is
                // added.
                case 11: // - Facial
                    carregaFacial();
                    if (!GlobalVariables.FACIAL_ATIVO)
                    {
                        CarregarMsgTela(true, "Credencial facial não configurada para cadastro");
                    }
                    break;
            }
            // Runs after every height change so the resized window stays centered on the main
            // window.
            CenterWindowOnScreen();
        }

        /// <summary>
        /// Shows a red warning or a green info line, optionally with the wait animation. With
        /// limparMsg it clears the message on the calling thread and ignores the other arguments.
        /// </summary>
        public void CarregarMsgTela(bool erro, string mensagem, bool limparMsg = false, bool mostrarAguarde = false)
        {
            if (limparMsg)
            {
                tbMensagem.Text = "";
                tbIconeMsg.Text = "";
                spMensagemGeral.Visibility = Visibility.Hidden;
                gifAguarde.Visibility = Visibility.Hidden;

                return;
            }

            // Marshalled through the dispatcher so background tasks (hub reads, biometric status)
            // can call this method.
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                tbMensagem.Text = mensagem;
                spMensagemGeral.Visibility = Visibility.Visible;
                // Moves focus to the control serial box on every message, whatever type is shown.
                tbSerialControle.Focus();

                if (mostrarAguarde)
                    gifAguarde.Visibility = Visibility.Visible;
                else
                    gifAguarde.Visibility = Visibility.Hidden;

                if (erro)
                {
                    tbIconeMsg.Text = "warning";
                    tbIconeMsg.Foreground = new SolidColorBrush(
                                 (Color)ColorConverter.ConvertFromString("#fc6868"));
                    tbMensagem.Foreground = new SolidColorBrush(
                                 (Color)ColorConverter.ConvertFromString("#fc6868"));
                }
                else
                {
                    tbIconeMsg.Text = "info";
                    tbIconeMsg.Foreground = new SolidColorBrush(
                              (Color)ColorConverter.ConvertFromString("#1BA21B"));
                    tbMensagem.Foreground = new SolidColorBrush(
                                 (Color)ColorConverter.ConvertFromString("#1BA21B"));
                }
            }));
        }

        /// <summary>
        /// Shows the facial panel and the selected resident's gallery photo, or the default
        /// resident photo when the person has no foto value.
        /// </summary>
        private void carregaFacial()
        {
            OcultarCampos();
            facialCadastro.Visibility = Visibility.Visible;
            janelaDispositivo.Height = 462;
            using (var bd = new IntegradorDbContext())
            {

                // With no resident selected, the panel shows without changing the image.
                if (cbMorador.SelectedValue != null)
                {
                    int moradorID = int.Parse(cbMorador.SelectedValue.ToString());


                    var morador = bd.Morador.FirstOrDefault(x => x.id_local == moradorID);
                    var pessoa = bd.Pessoa.FirstOrDefault(x => x.id_local == morador.pessoa_id_local);

                    if (pessoa == null)
                        return;



                    // Foto
                    if (!string.IsNullOrWhiteSpace(pessoa.foto))
                        imFoto.ImageSource = new BitmapImage(
                                 new Uri(GaleriaRepository.GetImagePath(morador.id_local, null, null, false)));
                    else
                        imFoto.ImageSource =
                            new BitmapImage(new Uri(GlobalVariables.FOTO_PADRAO_MORADOR));
                }
            }
        }

        /// <summary>
        /// Selecting index 0 clears and disables the resident and unit combos; any other block
        /// enables the unit combo. Units are then reloaded for the block, with the edited
        /// credential's unit preselected (0 when new).
        /// </summary>
        private void CbBloco_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbBloco.SelectedIndex != -1)
            {
                if (cbBloco.SelectedIndex == 0)
                {
                    cbMorador.SelectedIndex = -1;
                    cbMorador.IsEnabled = false;
                    cbMorador.Style = (Style)FindResource("cbStyleDesabilitado");

                    cbUnidade.IsEnabled = false;
                    cbUnidade.Style = (Style)FindResource("cbStyleDesabilitado");
                }
                else
                {
                    cbUnidade.IsEnabled = true;
                    cbUnidade.Style = (Style)FindResource("cbStyle");
                }
            }

            Combo.CarregarUnidades(((ComboValues)e.AddedItems[0]).id, ref cbUnidade, dispositivo == null ? 0 : dispositivo.unidade_id);
        }

        /// <summary>
        /// Index 0 disables the resident combo and stops. Any other unit enables it and loads that
        /// unit's residents, filtered by the two permission flags.
        /// </summary>
        private void CbUnidade_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbUnidade.SelectedIndex != -1)
            {
                if (cbUnidade.SelectedIndex == 0)
                {
                    cbMorador.IsEnabled = false;
                    cbMorador.Style = (Style)FindResource("cbStyleDesabilitado");
                    return;
                }

                cbMorador.IsEnabled = true;
                cbMorador.Style = (Style)FindResource("cbStyle");
                var unidadeID = ((ComboValues)e.AddedItems[0]).id;

                Combo.CarregarMoradores(ref cbMorador, unidadeID, permicaoCadastraCAVeiculo, permicaoCadastraCAMorador, true, true);
            }
        }

        /// <summary>
        /// Video frame handler. The frame is cloned before it goes to the UI thread because the
        /// video source keeps ownership of the bitmap it raised. Display errors are logged, not
        /// thrown.
        /// </summary>
        private void FinalFrame_NewFrame(object sender, NewFrameEventArgs eventArgs)
        {
            try
            {
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    imFoto.ImageSource = ImageUtils.BitmapToImageSource((System.Drawing.Bitmap)eventArgs.Frame.Clone());
                }));
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.ERROR, "Erro ao exibir imagem: " + ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds BIOMETRIA_HISTORICO_PATH\Morador\{bloco}\{unidade}\{morador}\ plus a folder named
        /// with the current time as yyyy_MM_ddTHH_mm_ss. For example, bloco 2, unidade 15, morador
        /// 80 gives ...\Morador\2\15\80\ plus that timestamp, so each save gets its own folder.
        /// </summary>
        private string GerarPath(int bloco, int unidade, int morador)
        {
            return GlobalVariables.BIOMETRIA_HISTORICO_PATH + "\\Morador\\" + bloco.ToString() + "\\" + unidade.ToString() + "\\" + morador.ToString() + // historico a ser gravado
                        "\\" + String.Format("{0:yyyy'_'MM'_'dd'T'HH'_'mm'_'ss}", DateTime.Now);
        }

        /// <summary>
        /// Copies the biometric capture files into a new history folder for
        /// moradorSelecionadoIdLocal. Nothing is copied when the temporary folder does not exist.
        /// </summary>
        private void SalvarArquivos()
        {
            if (!Directory.Exists(GlobalVariables.BIOMETRIA_TEMP_PATH))
                return;

            using (var bd = new IntegradorDbContext())
            {
                var morador = bd.Morador.FirstOrDefault(x => x.id_local == moradorSelecionadoIdLocal);

                var pathFinal = GerarPath(morador.unidade.bloco_id, morador.unidade_id, morador.id_local);

                Directory.CreateDirectory(pathFinal);

                foreach (var f in Directory.GetFiles(GlobalVariables.BIOMETRIA_TEMP_PATH, "*.*", SearchOption.AllDirectories))
                {
                    // Replacing the temp root with the final path keeps each file's relative
                    // position. The true argument overwrites existing files.
                    File.Copy(f, f.Replace(GlobalVariables.BIOMETRIA_TEMP_PATH, pathFinal), true);
                }
            }
        }

        /// <summary>
        /// Saves the credential of the selected resident, new or edited, for the chosen type, tells the listeners
        /// and sends it to the equipment (directly, or through the hub when this station does not connect them).
        /// </summary>
        private void BtSalvar_Click(object sender, RoutedEventArgs e)
        {
            // TryParse gives 0 for a null or blank selection, so a missing type fails the
            // required-field check below.
            int.TryParse(cbTipoDispositivo.SelectedValue?.ToString(), out int tipo);
            if (cbMorador.SelectedValue == null || cbGrupo.SelectedValue == null || tipo == 0)
            {
                CarregarMsgTela(true, "Preencha os campos obrigatórios");
                return;
            }
            int moradorIdLocal = int.Parse(cbMorador.SelectedValue.ToString());

            string serial = null, serialDigitado = null;
            // Only control, card and tag need a typed serial. GetSerial returns "" for an invalid
            // card or tag, so validation failures also stop here.
            if (tipo == 1 || tipo == 3 || tipo == 6)
            {
                serialDigitado = GetSerial();
                if (string.IsNullOrWhiteSpace(serialDigitado))
                {
                    CarregarMsgTela(true, "Informe o serial da credencial");
                    return;
                }
                // Cards and tags are converted as the group's equipment and the entry method ask, as the
                // visitor's are; a remote control keeps the serial its receiver read (an edit shows it as stored).
                serial = tipo == 1 ? serialDigitado : Utility.Dispositivo.GetSerial((TipoDispositivo)(byte)tipo, serialDigitado,
                    equipamentoFabricante.Value, cadastradoraFabricante.Value, GetMetodoEntrada());
            }
            else if (tipo == 7 && dispositivo == null && (string.IsNullOrWhiteSpace(tbSenha.Text) || tbSenha.Text != tbConfirmarSenha.Text))
            {
                CarregarMsgTela(true, "As senhas não conferem");
                return;
            }
            else if (tipo == 11 && string.IsNullOrWhiteSpace(caminhoNovaFoto) && dispositivo == null)
            {
                CarregarMsgTela(true, "Capture a foto da credencial facial");
                return;
            }

            using (var bd = new IntegradorDbContext())
            {
                var morador = bd.Morador.FirstOrDefault(x => x.id_local == moradorIdLocal);
                // Duplicate rule: another active credential of the same type with the same
                // converted serial. The row being edited is excluded by its id_local. A new
                // credential compares against 0, so it excludes nothing.
                if (serial != null && bd.Dispositivo.Any(x => x.ativo && x.tipo_id == tipo && x.serial == serial && x.id_local != (dispositivo == null ? 0 : dispositivo.id_local)))
                {
                    CarregarMsgTela(true, "Credencial já cadastrada");
                    return;
                }

                // The edited row is reloaded in this context so its changes are tracked and
                // written by SaveChanges.
                var disp = dispositivo == null ? null : bd.Dispositivo.FirstOrDefault(x => x.id_local == dispositivo.id_local);
                if (disp == null)
                {
                    // New rows record who created them and inherit the resident's condominium.
                    disp = new Dispositivo { ativo = true, dt_insert = DateTime.Now, pessoa = GlobalVariables.PessoaLogada?.pessoa, condominio_id = morador.condominio_id };
                    bd.Dispositivo.Add(disp);
                }
                else
                {
                    disp.dt_update = DateTime.Now;
                }

                disp.morador_id_local = morador.id_local;
                disp.morador_id = morador.morador;
                disp.unidade_id = morador.unidade_id;
                disp.tipo_id = tipo;
                disp.grupo_id = (int)cbGrupo.SelectedValue;
                // Every save marks the row unsynchronized, new or edited.
                disp.sincronizado = false;
                switch (tipo)
                {
                    case 1:
                        // A remote control stores the serial as read and the counter from the
                        // form. Cards and tags store the converted serial and keep the typed form
                        // for display.
                        disp.serial = serial;
                        disp.contador = tbContador.Text;
                        break;
                    case 3:
                    case 6:
                        disp.serial = serial;
                        disp.serial_exibicao = serialDigitado;
                        break;
                    case 5:
                        disp.fingerprint_id = ucCadastroBio.DigitalNum;
                        break;
                    case 7:
                        // The six-asterisk placeholder from CarregarDispositivo means the user did
                        // not retype it, so the stored password is left alone.
                        if (tbSenha.Text != "******")
                            disp.senha = tbSenha.Text;
                        break;
                    case 9:
                        // The plate comes from the resident's vehicle; without a vehicle the
                        // serial becomes null.
                        disp.serial = morador.veiculo?.placa;
                        break;
                }
                bd.SaveChanges();
                // From here on the field holds the saved row; its id_local is what the modules and
                // the hub use.
                dispositivo = disp;

                // Biometric files are copied only after the row is saved, into a folder keyed by
                // the resident.
                if (tipo == 5)
                    SalvarArquivos();
                if (tipo == 11 && !string.IsNullOrWhiteSpace(caminhoNovaFoto))
                    GaleriaRepository.AddOrUpdate(morador.id_local, null, null, File.ReadAllBytes(caminhoNovaFoto), null, null);
            }

            // Copied into a local so the background lambda does not read the field later.
            int dispositivoIdLocal = dispositivo.id_local;
            // Queued for the modules of its group before the write, which takes the queued entries.
            DispositivoController.GerenciarDispositivoModulo(dispositivoIdLocal, false);
            // The window does not wait for this task. It writes to the equipment directly when
            // this station connects to it; otherwise it sends the reloaded row to the hub.
            Task.Factory.StartNew(() =>
            {
                if (GlobalVariables.Conectar_equipamentos)
                {
                    DispositivoController.EscreverDispositivos(dispositivoIdLocal, false);
                }
                else
                {
                    using (var bd = new IntegradorDbContext())
                    {
                        HubClientController.CadastrarDispositivo(bd.Dispositivo.FirstOrDefault(y => y.id_local == dispositivoIdLocal));
                    }
                }
            });

            // Listeners receive the saved entity before the window closes.
            DispositivoCadastrado?.Invoke(dispositivo);
            Close();
        }

        /// <summary>
        /// Redraws the current type so the plate message and the facial photo follow the newly
        /// selected resident.
        /// </summary>
        private void CbMorador_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTipoDispositivo.SelectedValue == null)
                CarregarTipoDispositivo(null);
            else
                CarregarTipoDispositivo(int.Parse(cbTipoDispositivo.SelectedValue.ToString()));
        }

        private void CbGrupo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Negative group ids are ignored and leave the cached manufacturers unchanged.
            var grupo = ((Grupo)e.AddedItems[0]).grupo;

            if (grupo < 0)
                return;

            using (var bd = new IntegradorDbContext())
            {
                var grupoSelecionado = bd.Grupo.FirstOrDefault(x => x.grupo == grupo);
                // Both manufacturers are cached here. GetSerial, the key handlers,
                // CarregarBiometria and BtSalvar_Click read these fields and do not query the
                // group again.
                equipamentoFabricante = (EquipamentoFabricante)grupoSelecionado.equipamento_fabricante;
                cadastradoraFabricante = (EquipamentoFabricante)grupoSelecionado.cadastradora_fabricante;


                // For fingerprints, only the biometric panel is refreshed for the new
                // manufacturer, and the return skips the general redraw.
                if (cbTipoDispositivo.SelectedValue?.ToString() == "5")
                {
                    CarregarBiometria();
                    CenterWindowOnScreen();
                    return;
                }
            }

#pragma warning disable CS0618 // O tipo ou membro é obsoleto
            // No type selected shows the empty layout.
            if (cbTipoDispositivo.SelectedValue == null)
#pragma warning restore CS0618 // O tipo ou membro é obsoleto
            {
                CarregarTipoDispositivo(null);
                return;
            }
#pragma warning disable CS0618 // O tipo ou membro é obsoleto
            CarregarTipoDispositivo(short.Parse(cbTipoDispositivo.SelectedValue?.ToString()));
#pragma warning restore CS0618 // O tipo ou membro é obsoleto
        }

        /// <summary>
        /// Shows the fingerprint panel once both a group and a type are chosen, and passes the
        /// bound resident id used for photo capture.
        /// </summary>
        private void CarregarBiometria()
        {
            if (string.IsNullOrWhiteSpace(cbGrupo.SelectedValue?.ToString()) || string.IsNullOrWhiteSpace(cbTipoDispositivo.SelectedValue?.ToString()))
                return;

            bioCadastro.Visibility = Visibility.Visible;

            // id morador usado para captura da foto biometria sem velocity
            ucCadastroBio.moradorIdCaptura = moradorSelecionadoIdLocal;


            // The four listed manufacturer values get the tall 700 layout; any other value, or
            // none, gets 329.
            switch (equipamentoFabricante)
            {
                case EquipamentoFabricante.INTELBRAS:
                case EquipamentoFabricante.SUPREMA:
                case EquipamentoFabricante.COFACE:
                case EquipamentoFabricante.TOPDATA:
                    janelaDispositivo.Height = 700;
                    break;
                default:
                    janelaDispositivo.Height = 329;
                    break;
            }
            // ajuste de campos para biometria pois se trata de um cadastro mais complexo
            if (int.Parse(cbTipoDispositivo.SelectedValue.ToString()) == 5) // é um cadastro de biometria?
                ucCadastroBio.BiometriaFabricante = equipamentoFabricante;
        }

        /// <summary>
        /// Returns the serial to save in upper case. An empty string means the card or tag failed
        /// validation, and BtSalvar_Click reports that as a missing serial.
        /// </summary>
        public string GetSerial()
        {
            // mascara de numero digitado
#pragma warning disable CS0618 // O tipo ou membro é obsoleto
            int.TryParse(cbTipoDispositivo.SelectedValue.ToString(), out int tipoCadastro);


            switch (tipoCadastro)
            {
                case 1: // controle manual
#pragma warning restore CS0618 // O tipo ou membro é obsoleto
                    return tbSerialControle.Text.ToUpper();
                case 3:
                    bool resultadoSerial = false;

                    // For this registering manufacturer the card text is accepted without
                    // Util.ValidarSerial.
                    if (cadastradoraFabricante == EquipamentoFabricante.TOPDATA)
                    {
                        resultadoSerial = true;
                    }
                    else resultadoSerial = Util.ValidarSerial(tbSerialCartao.Text.ToUpper(), ref tbSerialCartao);


                    if (resultadoSerial)
                    {
                        return tbSerialCartao.Text.ToUpper();
                    }
                    return "";
                case 6:
                    if (Util.ValidarSerial(tbSerialTagPassivo.Text.ToUpper(), ref tbSerialTagPassivo))
                    {
                        return tbSerialTagPassivo.Text.ToUpper();
                    }
                    return "";
                   
                // Types without a typed serial return "".
                default: return "";
            }
        }

        /// <summary>
        /// One list is shared by both entry-method combos. Item2 "1" is manual entry and "2" is the
        /// reader, at index 2, which TbSerialCartao_KeyDown checks. The blank entry has a null
        /// value.
        /// </summary>
        private void CarregarTipoEntrada()
        {
            var Tipos = new List<Tuple<string, string>>();
            Tipos.Add(new Tuple<string, string>("", null));
            Tipos.Add(new Tuple<string, string>("Entrada manual", "1"));
            Tipos.Add(new Tuple<string, string>("Leitora", "2"));

            cbMetodoEntradaCartao.ItemsSource = Tipos;
            cbMetodoEntradaCartao.DisplayMemberPath = "Item1";
            cbMetodoEntradaCartao.SelectedValuePath = "Item2";

            cbMetododEntradaTagPassivo.ItemsSource = Tipos;
            cbMetododEntradaTagPassivo.DisplayMemberPath = "Item1";
            cbMetododEntradaTagPassivo.SelectedValuePath = "Item2";
        }

        /// <summary>
        /// Forwards the captured template to the biometric control.
        /// </summary>
        public void FinalizarCapturaBiometria(long user_id, string templateImage64)
        {
            ucCadastroBio.FinalizarCapturaBiometria(user_id, templateImage64);
        }

        /// <summary>
        /// Updates are shown only for the capture in progress; status for another user_id is
        /// ignored. The wait animation stays visible.
        /// </summary>
        public void AtualizarStatusCapturaBiometria(long user_id, string mensagem, bool erro = false)
        {
            if (ucCadastroBio.idCapturaBiometria == user_id)
                CarregarMsgTela(erro, mensagem, false, true);
        }





        /// <summary>
        /// Brings the owner window forward as this one closes.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Owner.Activate();
        }

        /// <summary>
        /// Returns the entry method chosen for a card or a tag, or null for other types or an empty
        /// selection. The combo's "1" or "2" is cast to the enum.
        /// </summary>
        public MetodoEntradaDispositivo? GetMetodoEntrada()
        {
#pragma warning disable CS0618 // O tipo ou membro é obsoleto
            int.TryParse(cbTipoDispositivo.SelectedValue.ToString(), out int tipoCadastro);

            switch (tipoCadastro)
            {
                case 3: // Cartão
                    if (cbMetodoEntradaCartao.SelectedValue == null)
                        return null;
                    return (MetodoEntradaDispositivo)int.Parse(cbMetodoEntradaCartao.SelectedValue.ToString());
                case 6: // Tag passivo
                    if (cbMetododEntradaTagPassivo.SelectedValue == null)
                        return null;
                    return (MetodoEntradaDispositivo)int.Parse(cbMetododEntradaTagPassivo.SelectedValue.ToString());                
            }

            return null;
#pragma warning restore CS0618 // O tipo ou membro é obsoleto
        }

        /// <summary>
        /// The capture is cancelled and given 200 ms before the readers are closed. Then every
        /// event handler added in the constructor is removed so the global controllers stop calling
        /// into a closed window.
        /// </summary>
        private void JanelaDispositivo_Closed(object sender, EventArgs e)
        {
            ucCadastroBio.CancelarCaptura();
            Thread.Sleep(200);
            ucCadastroBio.FecharLeitoresBiometria();

            if (GlobalVariables.listGuaritaController != null)
                foreach (GuaritaController guarita in GlobalVariables.listGuaritaController)
                    guarita.EventoDispositivoNaoCadastradoGuarita -= GuaritaController_EventoDispositivoNaoCadastrado;

            if (GlobalVariables.listIntelbrasMip1000Controller != null)
                foreach (var mip1000o in GlobalVariables.listIntelbrasMip1000Controller)
                    mip1000o.EventoDispositivoNaoCadastradoMip -= Mip1000Controller_EventoDispositivoNaoCadastrado;

            if (GlobalVariables.listCatracaController != null)
                foreach (var catraca in GlobalVariables.listCatracaController)
                    catraca.EventoDispositivoNaoCadastrado -= CatracaController_EventoDispositivoNaoCadastrado;
        }

        /// <summary>
        /// validaFacial asks the photo dialog for an image usable as a face credential. ShowDialog
        /// blocks until it closes.
        /// </summary>
        private void NovaFoto_Click(object sender, RoutedEventArgs e)
        {
            novaFoto = new NovaFoto(validaFacial: true);
            novaFoto.FotoCapturada += NovaFoto_FotoCapturada;
            novaFoto.Owner = this;
            novaFoto.ShowDialog();
        }

        /// <summary>
        /// The preview is set on the UI thread. The path is kept for BtSalvar_Click, which reads
        /// the file bytes on save.
        /// </summary>
        private void NovaFoto_FotoCapturada(string caminhoImagem)
        {
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                imFoto.ImageSource = new BitmapImage(new Uri(caminhoImagem));
            }));

            caminhoNovaFoto = caminhoImagem;
        }

        /// <summary>
        /// A chosen method is saved as the default together with the remembered type; clearing the
        /// combo saves nothing.
        /// </summary>
        private void CbMetododEntradaTagPassivo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
#pragma warning disable CS0618 // O tipo ou membro é obsoleto
            if (cbMetododEntradaTagPassivo.SelectedValue != null)
                SetUpController.SalvarPadraoInputs(cbMetododEntradaTagPassivo.SelectedValue == null ? null : (MetodoEntradaDispositivo?)int.Parse(cbMetododEntradaTagPassivo.SelectedValue.ToString()), GlobalVariables.DispositivoTipo);
#pragma warning restore CS0618 // O tipo ou membro é obsoleto
        }

        private void CbMetodoEntradaCartao_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
#pragma warning disable CS0618 // O tipo ou membro é obsoleto
            if (cbMetodoEntradaCartao.SelectedValue != null)
                SetUpController.SalvarPadraoInputs(cbMetodoEntradaCartao.SelectedValue == null ? null : (MetodoEntradaDispositivo?)int.Parse(cbMetodoEntradaCartao.SelectedValue.ToString()), GlobalVariables.DispositivoTipo);
#pragma warning restore CS0618 // O tipo ou membro é obsoleto
            // Lifts the 8 or 10 character limit that TbSerialCartao_KeyDown may have set for
            // reader input.
            tbSerialCartao.MaxLength = 32767;
        }

        /// <summary>
        /// Reads a remote control's serial and counter from a module. It requires a group, and it
        /// runs only when the group's equipment manufacturer matches the value tested below; other
        /// groups do nothing.
        /// </summary>
        private async void LerControle_Click(object sender, RoutedEventArgs e)
        {
            using (var dbContext = new IntegradorDbContext())
            {
                if (cbGrupo.SelectedValue == null)
                {
                    MessageBoxPersonalizada.Show(this, "Selecione o grupo", "Erro", "error", "OK");
                    return;
                }
                var grupoFabricante = dbContext.Grupo.Where(x => x.grupo == (int)cbGrupo.SelectedValue).Select(x => x.equipamento_fabricante).FirstOrDefault();



                //boolean para saber se o grupo selecionado esta com o equipamento conectado
                if (grupoFabricante == (short)EquipamentoFabricante.INTELBRAS)
                {
                    // When this station talks to the equipment, it finds the condominium's module
                    // of that type and the controller with the same IP and port.
                    if (GlobalVariables.Conectar_equipamentos == true)
                    {
                        var mip1000 = dbContext.Modulo.FirstOrDefault(x => x.condominio_id == GlobalVariables.ID_CONDOMINIO && x.modulo_tipo_id == (short)ModuloTipo.MIP1000);
                        if (mip1000 != null)
                        {


                            //Passa ip e porta para o mip em questão ler o controle e carregar no campo serial e contador
                            var mip1000o = GlobalVariables.listIntelbrasMip1000Controller.FirstOrDefault(x => mip1000.ip == x.GetMip1000().Ip && mip1000.porta.ToString() == x.GetMip1000().Porta);
                            if (mip1000o == null)
                            {
                                CarregarMsgTela(true, "Não foi possivel ler o controle, tente novamente");
                                return;
                            }
                            {
                                // The read runs on a worker task. The continuation uses the UI
                                // context, so it can fill the boxes directly; a fault or a null
                                // result shows the retry message.
                                await Task.Factory.StartNew<string>(() =>
                                {
                                    return mip1000o.LerControleRf();
                                }).ContinueWith(x =>
                                {
                                    if (x.IsFaulted || x.Result == null)
                                    {
                                        this.CarregarMsgTela(true, "Não foi possivel ler o controle, tente novamente");
                                        return;
                                    }

                                    this.tbSerialControle.Text = x.Result;
                                    this.tbContador.Text = mip1000o.contadorMip;
                                    this.tbContador.IsEnabled = false;

                                    // The controller's counter is cleared after being copied so
                                    // the next read does not reuse it.
                                    mip1000o.contadorMip = "";// voltando valor
                                    this.CarregarMsgTela(false, "", true);



                                }, TaskScheduler.FromCurrentSynchronizationContext());
                            }
                            return;
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        // Without a local connection, the hub performs the read. Its reply is
                        // "serial;counter": "A;B" puts A in the serial box and B in the counter.
                        CarregarMsgTela(false, "Iniciando leitura do controle, pressione e segure a tecla 'B'", mostrarAguarde: true);
                        Task.Factory.StartNew(async () =>
                        {
                            var serialEContador = HubClientController.LerControleMip1000IP();
                            if (!string.IsNullOrWhiteSpace(serialEContador))
                            {
                                Application.Current.Dispatcher.Invoke((Action)(() =>
                                {
                                    tbSerialControle.Text = serialEContador.Split(';')[0];
                                    tbContador.Text = serialEContador.Split(';')[1];
                                    this.tbContador.IsEnabled = false;
                                }));
                            }
                            else
                            {
                                MessageBoxPersonalizada.Show(this, "Erro ao ler controle com o mip 1000 ip", "Erro", "error", "OK");
                            }
                        }).DoNotAwait();
                    }
                }
            }
        }

        /// <summary>
        /// A guard reported an unknown device. Only the two remote-control types fill the serial
        /// and counter boxes, and the counter box is locked.
        /// </summary>
        public void GuaritaController_EventoDispositivoNaoCadastrado(TipoDispositivo tipoDispositivo, string serial, string contador)
        {
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                string serialFormatado = serial;

                if (string.IsNullOrWhiteSpace(tipoDispositivo.ToString()))
                    return;

                if (tipoDispositivo.ToString() == "TX_TAG" || tipoDispositivo.ToString() == "TX_STD")
                {
                    tbSerialControle.Text = serialFormatado;
                    tbContador.Text = contador;
                    tbContador.IsEnabled = false;
                }
            }));
        }


        /// <summary>
        /// Fills the control serial only when the box is still empty and no active credential
        /// already uses that serial.
        /// </summary>
        public void Mip1000Controller_EventoDispositivoNaoCadastrado(string serial)
        {
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                if (!string.IsNullOrWhiteSpace(tbSerialControle.Text))
                    return;

                using (var bd = new IntegradorDbContext())
                {
                    if (bd.Dispositivo.Any(x => x.ativo && x.serial == serial))
                        return;

                    tbSerialControle.Text = serial;
                }
            }));
        }


        /// <summary>
        /// Tells a reader from typing by timing: 300 ms between keys. The first key, or a key after
        /// an idle gap with an empty queue, starts a burst and clears the box. A later slow key
        /// marks manual entry and drops the stopwatch so the next key starts over. Fast keys are
        /// queued; at 13 keys two are discarded, seven form the serial and four the counter.
        /// </summary>
        private void tbSerialControle_KeyDown(object sender, KeyEventArgs e)
        {
            int tempoEntreCaracteres = 300;

            // Botões não uteis
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift || cadastradoraFabricante == EquipamentoFabricante.TOPDATA)
                return;

            //inicio do programa, serial = null
            if (swKeyDispositivo == null || (filaKeyDispositivo.Count == 0 && swKeyDispositivo.ElapsedMilliseconds > tempoEntreCaracteres)) // tempo entre letras
            {
                tbSerialControle.Text = "";
                swKeyDispositivo = new Stopwatch();
                swKeyDispositivo.Start();
                filaKeyDispositivo = new Queue<Key>();
                filaKeyDispositivo.Enqueue(e.Key);
            }
            // entrada manual
            else if (swKeyDispositivo.ElapsedMilliseconds > tempoEntreCaracteres)
            {
                swKeyDispositivo = null;
                EntradaSerialManual = true;
            }
            else // pode ser entrada do leitor com 10 digitos ou entrada manual com 3 digitos a mais
            {
                // The stopwatch is restarted on each queued key, so every key in one burst is
                // measured against the key before it.
                if (swKeyDispositivo.ElapsedMilliseconds < tempoEntreCaracteres)
                {
                    EntradaSerialManual = false;

                    string textoSerial = tbContador.Text; // tentativa de fazer a mascara de 13 digitos para o contador
                    // faz a validação somente para entrada do leitor
                    if (filaKeyDispositivo.Count == 0 && textoSerial.Length == 3)
                    {
                        tbContador.Text += GetCharFromKey(e.Key).ToString();
                        return;
                    }
                }

                // preenche o queue para quando for definido que é entrada do leitor usar essa fila
                filaKeyDispositivo.Enqueue(e.Key);
                swKeyDispositivo.Restart();

                // Monta serial e contador, usando fila
                if (filaKeyDispositivo.Count == 13)
                {
                    tbSerialControle.MaxLength = 7;
                    filaKeyDispositivo.Dequeue(); //CarriageReturn
                    filaKeyDispositivo.Dequeue(); //Return

                    // Exemplo: EEEE-FFFC // serial
                    tbSerialControle.Text = "";
                    tbSerialControle.Text += GetCharFromKey(filaKeyDispositivo.Dequeue()).ToString(); //C1
                    tbSerialControle.Text += GetCharFromKey(filaKeyDispositivo.Dequeue()).ToString(); //C2 
                    tbSerialControle.Text += GetCharFromKey(filaKeyDispositivo.Dequeue()).ToString(); //C3
                    tbSerialControle.Text += GetCharFromKey(filaKeyDispositivo.Dequeue()).ToString(); //C4
                    tbSerialControle.Text += GetCharFromKey(filaKeyDispositivo.Dequeue()).ToString(); //-
                    tbSerialControle.Text += GetCharFromKey(filaKeyDispositivo.Dequeue()).ToString(); //F1
                    tbSerialControle.Text += GetCharFromKey(filaKeyDispositivo.Dequeue()).ToString(); //F2

                    // Mostrar só o "Contador"
                    tbContador.Text = "";
                    tbContador.Text += GetCharFromKey(filaKeyDispositivo.Dequeue()).ToString(); //F3 Já colocando na tela (13 / 3) dígitos
                    tbContador.Text += GetCharFromKey(filaKeyDispositivo.Dequeue()).ToString(); //F4
                    tbContador.Text += GetCharFromKey(filaKeyDispositivo.Dequeue()).ToString(); //F5
                    tbContador.Text += GetCharFromKey(filaKeyDispositivo.Dequeue()).ToString(); //F6                    
                }
            }
        }

        /// <summary>
        /// Translates a WPF key to its character using the current keyboard layout and the keyboard
        /// state at the time of the call. It returns a space when the key produces nothing (result
        /// 0, or -1 for a dead key). When several characters come back, only the first is kept.
        /// </summary>
        public static char GetCharFromKey(Key key)
        {
            char ch = ' ';

            int virtualKey = KeyInterop.VirtualKeyFromKey(key);
            byte[] keyboardState = new byte[256];
            GetKeyboardState(keyboardState);

            uint scanCode = MapVirtualKey((uint)virtualKey, MapType.MAPVK_VK_TO_VSC);
            StringBuilder stringBuilder = new StringBuilder(2);

            int result = ToUnicode((uint)virtualKey, scanCode, keyboardState, stringBuilder, stringBuilder.Capacity, 0);
            switch (result)
            {
                case -1:
                    break;
                case 0:
                    break;
                case 1:
                    {
                        ch = stringBuilder[0];
                        break;
                    }
                default:
                    {
                        ch = stringBuilder[0];
                        break;
                    }
            }
            return ch;
        }

        /// <summary>
        /// Writes the characters for a virtual key and scan code into pwszBuff, up to cchBuff
        /// characters, and returns how many were written, or -1 for a dead key.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int ToUnicode
        (
            uint wVirtKey,
            uint wScanCode,
            byte[] lpKeyState,
            [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwszBuff,
            int cchBuff,
            uint wFlags
        );

        /// <summary>
        /// Fills the 256-byte array with the up and down state of every virtual key.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool GetKeyboardState(byte[] lpKeyState);

        /// <summary>
        /// Converts between virtual keys, scan codes and characters, as selected by uMapType.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern uint MapVirtualKey(uint uCode, MapType uMapType);

        /// <summary>
        /// The translation modes for MapVirtualKey; GetCharFromKey uses only the virtual-key to
        /// scan-code mode.
        /// </summary>
        public enum MapType : uint
        {
            MAPVK_VK_TO_VSC = 0x0,
            MAPVK_VSC_TO_VK = 0x1,
            MAPVK_VK_TO_CHAR = 0x2,
            MAPVK_VSC_TO_VK_EX = 0x3,
        }




        /// <summary>
        /// Splits reader input from typing for cards, using a 200 ms threshold. It is skipped for
        /// the listed condominium ids and for one registering manufacturer, and it acts only when
        /// the entry method is the reader (index 2).
        /// </summary>
        private void TbSerialCartao_KeyDown(object sender, KeyEventArgs e)
        {
            // CODIGO PARA LIMITE DE 10 DIGITOS ENTRADA MANUAL E 8 DO LEITOR

            // para estes condomínios, nao fazer bloqueio de 8 digitos para entrada do leitor
            if (GlobalVariables.ID_CONDOMINIO == 1516 || GlobalVariables.ID_CONDOMINIO == 41 || cadastradoraFabricante == EquipamentoFabricante.TOPDATA)
                return;


            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                // Enter is marked handled so it never reaches the card box.
                e.Handled = true;
                return;
            }

            int tempoEntreCaracteres = 200;

            if (cbMetodoEntradaCartao.SelectedIndex != 2)
                return;

            // Botões não uteis
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
                return;

            //verificando se é setup 10 digitos pois precisa ser maior que setup 8 digitos

            bool setup = false;
            // When the group's registering device is SUPREMA, the card field is held to 8
            // characters, except for condominium 349. This query runs on every key press and casts
            // cbGrupo.SelectedValue, so it is skipped while no group is selected.
            using (var bd = new IntegradorDbContext())
            {
                setup = cbGrupo.SelectedValue != null && bd.Grupo.Where(x => x.ativo && x.grupo == (int)cbGrupo.SelectedValue).Any(y => y.cadastradora_fabricante == (int)EquipamentoFabricante.SUPREMA);
                if (setup == true && GlobalVariables.ID_CONDOMINIO != 349)
                {
                    tbSerialCartao.MaxLength = 8;
                }
            }



            //inicio do programa, serial = null
            if (swKeyDispositivo == null || (filaKeyDispositivo.Count == 0 && swKeyDispositivo.ElapsedMilliseconds > tempoEntreCaracteres)) // tempo entre letras
            {
                tbSerialCartao.Text = "";
                swKeyDispositivo = new Stopwatch();
                swKeyDispositivo.Start();
                filaKeyDispositivo = new Queue<Key>();
                filaKeyDispositivo.Enqueue(e.Key);
            }
            // entrada manual
            else if (swKeyDispositivo.ElapsedMilliseconds > tempoEntreCaracteres)
            {
                swKeyDispositivo = null;
                EntradaSerialManual = true;
                tbSerialCartao.MaxLength = 32767;

            }
            else // pode ser entrada do leitor com 8 digitos ou entrada manual com 2 digitos a mais
            {
                if (swKeyDispositivo.ElapsedMilliseconds < tempoEntreCaracteres)
                {
                    EntradaSerialManual = false;

                    string textoSerial = tbContador.Text; // tentativa de fazer a mascara de 13 digitos para o contador
                    // faz a validação somente para entrada do leitor
                    if (filaKeyDispositivo.Count == 0 && textoSerial.Length == 3)
                    {
                        tbContador.Text += GetCharFromKey(e.Key).ToString();
                        return;
                    }
                }

                // preenche o queue para quando for definido que é entrada do leitor usar essa fila
                filaKeyDispositivo.Enqueue(e.Key);
                swKeyDispositivo.Restart();

                // Monta serial e contador, usando fila
                if (filaKeyDispositivo.Count == 13 & setup == true)
                {
                    filaKeyDispositivo.Dequeue(); //CarriageReturn

                    // Exemplo: FFFFF.E
                    tbSerialCartao.Text = "";
                    tbSerialCartao.Text += GetCharFromKey(filaKeyDispositivo.Dequeue()).ToString(); //F1 16
                    tbSerialCartao.Text += GetCharFromKey(filaKeyDispositivo.Dequeue()).ToString(); //F2 
                    tbSerialCartao.Text += GetCharFromKey(filaKeyDispositivo.Dequeue()).ToString(); //F3 (de hexadecimal para decimal [0-F -> 0-15])
                    tbSerialCartao.Text += GetCharFromKey(filaKeyDispositivo.Dequeue()).ToString(); //F4

                    tbSerialCartao.Text += GetCharFromKey(filaKeyDispositivo.Dequeue()).ToString(); //F5
                    tbSerialCartao.Text += GetCharFromKey(filaKeyDispositivo.Dequeue()).ToString(); //F6

                    tbSerialCartao.Text += GetCharFromKey(filaKeyDispositivo.Dequeue()).ToString(); //.
                    tbSerialCartao.Text += GetCharFromKey(filaKeyDispositivo.Dequeue()).ToString(); //E
                }
                else if (filaKeyDispositivo.Count == 10 && setup == false)
                {
                    tbSerialCartao.Text = "";
                    tbSerialCartao.MaxLength = 10;

                    tbSerialCartao.Text += GetCharFromKey(filaKeyDispositivo.Dequeue()).ToString();
                    tbSerialCartao.Text += GetCharFromKey(filaKeyDispositivo.Dequeue()).ToString();
                    tbSerialCartao.Text += GetCharFromKey(filaKeyDispositivo.Dequeue()).ToString();
                    tbSerialCartao.Text += GetCharFromKey(filaKeyDispositivo.Dequeue()).ToString();

                    tbSerialCartao.Text += GetCharFromKey(filaKeyDispositivo.Dequeue()).ToString();
                    tbSerialCartao.Text += GetCharFromKey(filaKeyDispositivo.Dequeue()).ToString();

                    tbSerialCartao.Text += GetCharFromKey(filaKeyDispositivo.Dequeue()).ToString();
                    tbSerialCartao.Text += GetCharFromKey(filaKeyDispositivo.Dequeue()).ToString();

                    tbSerialCartao.Text += GetCharFromKey(filaKeyDispositivo.Dequeue()).ToString();
                    tbSerialCartao.Text += GetCharFromKey(filaKeyDispositivo.Dequeue()).ToString();
                }
            }
        }



        /// <summary>
        /// A turnstile reported an unknown device. The two card-like types fill the card box, the
        /// passive tag fills the tag box, and other types are ignored.
        /// </summary>
        private void CatracaController_EventoDispositivoNaoCadastrado(MiveMexLibrary.EventoCatraca evento)
        {
            this.Dispatcher.Invoke(() =>
            {
                switch ((TipoDispositivo)evento.TipoDispositivo)
                {
                    case TipoDispositivo.TX_TAG:
                        tbSerialCartao.Text = evento.Serial;
                        break;
                    case TipoDispositivo.CARTAO:
                        tbSerialCartao.Text = evento.Serial;
                        break;
                    case TipoDispositivo.TAG_PASSIVO:
                        tbSerialTagPassivo.Text = evento.Serial;
                        break;
                }
            });
        }

        /// <summary>
        /// Builds a bitmap from a path taken as a relative URI.
        /// </summary>
        internal static BitmapImage CarregarBitmap(string filename)
        {
            return new BitmapImage(new Uri(filename, UriKind.Relative));
        }
    }

}
