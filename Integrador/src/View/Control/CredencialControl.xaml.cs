/*
 * Lets an operator list, add, delete and print the access credentials bound to one visitor or one
 * access authorization, using a view grid for the list and an insert grid for a new credential.
 * SetOrigem stores the visitor or authorization, and CarregarCredenciais reloads the list from the
 * database, switching to view mode whenever an active device is found. A save runs through
 * ValidarCamposCadastroNovoDisp, the serial conversion in Utility.Dispositivo and
 * VisitanteHelper.SalvarDispositivo, and then GerenciarEscritaEquipamento pushes the device to the
 * equipment and may open a status or QR window. The two manufacturer fields must be set through
 * their setters before a save. Each combo selection change is written back as an input default
 * through SetUpController.
 */
#pragma warning disable CS8618, CS0169, CS8632, CS8625, CS8602, CS0219
#nullable enable
using ControliD;
using Integrador.Connectivity.SignalR.Client;
using Integrador.Controller;
using Integrador.Controller.Impressora;
using Integrador.Controller.Nice;
using Integrador.Model;
using Integrador.Utility;
using MiveMex.Controller;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Repository;
using MiveMex.DB.Utility;
using MiveMex.Enumeration;
using MiveMex.Support;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;

using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using ComboBox = System.Windows.Controls.ComboBox;
using Padding = System.Windows.Thickness;
using Path = System.IO.Path;
using Combo = Integrador.Utility.Combo;
using DispositivoController = Integrador.Controller.DispositivoController;
using EventoController = Integrador.Controller.EventoController;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;
using OcorrenciaController = Integrador.Controller.OcorrenciaController;
using VisitanteController = Integrador.Controller.VisitanteController;

namespace Integrador.View.Control
{
    public partial class CredencialControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Plate text supplied from outside. When the plate type is chosen, it fills the disabled
        /// serial box. When it is empty, the host NovoVisitante's tbPlaca text is used instead.
        /// </summary>
        public string PlacaText
        {
            get => (string)GetValue(PlacaTextProperty);
            set => SetValue(PlacaTextProperty, value);
        }

        /// <summary>
        /// Registered with an empty-string default, so PlacaText reads as empty rather than null
        /// until a binding or a caller sets it.
        /// </summary>
        public static readonly DependencyProperty PlacaTextProperty =
            DependencyProperty.Register(
                nameof(PlacaText),
                typeof(string),
                typeof(CredencialControl),
                new PropertyMetadata(string.Empty));

        /// <summary>
        /// Watches GridInsert's Visibility so the device-type layout is reapplied each time the
        /// insert grid appears. It is kept as a field so Cleanup can detach the same callback.
        /// </summary>
        private DependencyPropertyDescriptor _gridVisibilityDescriptor;
        /// <summary>
        /// Manufacturer of the access equipment. It drives serial conversion and is handed to every
        /// biometric capture window. It is null until SetEquipamentoFabricante is called.
        /// </summary>
        private EquipamentoFabricante? equipamentoFabricante = null;
        /// <summary>
        /// Manufacturer of the enrollment reader. It is passed together with the equipment
        /// manufacturer to the serial and Wiegand conversions. Validation skips its serial checks
        /// while it is null.
        /// </summary>
        private EquipamentoFabricante? cadastradoraFabricante = null;
        /// <summary>
        /// Visitor whose credentials are listed. When it is set, it wins over _aut in
        /// GetDispositivosDb, and its name is printed and logged.
        /// </summary>
        private Visitante _vis { get; set; }
        /// <summary>
        /// Access authorization used as the origin when no visitor is set. GerenciarDispositivos
        /// copies its devices onto the visitor when both are present.
        /// </summary>
        private AutorizacaoAcesso _aut { get; set; }

        /// <summary>
        /// Biometric data passed along when GerenciarDispositivos copies authorization devices onto
        /// the visitor. Cleanup clears it.
        /// </summary>
        private VisitanteHelper.BiometriaCadastro biometria;
        /// <summary>
        /// Starts in Insert. SetMode changes it, and GerenciarDispositivos and
        /// ValidarCamposCadastroNovoDisp branch on it.
        /// </summary>
        private ModeScreen _mode = ModeScreen.Insert;
        /// <summary>
        /// Set by Cleanup before the ItemsSource values are cleared, because clearing them can
        /// raise SelectionChanged. The handlers would then store blank input defaults.
        /// </summary>
        private bool _isCleaningUp = false;
        /// <summary>
        /// True only while the constructor runs. SetMode then switches grids but leaves the button
        /// visibilities as the markup defines them.
        /// </summary>
        private bool _loading = false;
        /// <summary>
        /// Capture window whose data GetBiometria reads. SalvarDispositivoNovo replaces it when a
        /// biometric save finds no existing biometric device, and Cleanup closes it.
        /// </summary>
        private NovaBioJanela novaBioJanela = new NovaBioJanela();

        /// <summary>
        /// Raised by the device-type handler with the parsed type id, which is 0 for the blank
        /// entry or a non-numeric value, before the type-specific layout is applied.
        /// </summary>
        public event DispositivoSelecionado? OnDispositivoSelecionado;
        public delegate void DispositivoSelecionado(int tipo_id);

        /// <summary>
        /// The combos are filled before the saved defaults are applied, so their SelectedValue
        /// assignments can find matching items. No origin is set yet, so CarregarCredenciais finds
        /// no devices here and only shows the empty message.
        /// </summary>
        public CredencialControl()
        {
            _loading = true;
            InitializeComponent();
            CarregarCredenciais();
            CarregarTipoEntradaDispositivo();
            CarregarComboTipoDispositivos();
            // A DependencyPropertyDescriptor provides a change callback for the grid's Visibility
            // property. The callback must be removed in Cleanup, or the descriptor keeps a
            // reference to this control.
            _gridVisibilityDescriptor = DependencyPropertyDescriptor.FromProperty(
                UIElement.VisibilityProperty,
                typeof(System.Windows.Controls.Grid));
            _gridVisibilityDescriptor.AddValueChanged(GridInsert, CbTipoDispositivo_VisibilityChanged);

            // Restores the last device type. Setting SelectedValue fires
            // CbTipoDispositivo_SelectionChanged, which saves the defaults again and lays out the
            // fields for that type. Because the control is not loaded yet, a biometric default
            // does not open the capture dialog.
            if (GlobalVariables.DispositivoTipo != null)
            {
                this.cbTipoDispositivo.SelectedValue = GlobalVariables.DispositivoTipo;
            }
            if (GlobalVariables.MetodoEntradaDispositivo != null)
            {
                // The stored entry method is applied as the string form of its int value, to
                // match the combo values.
                this.cbTipoEntrada.SelectedValue =
                    GlobalVariables.MetodoEntradaDispositivo == null
                    ? null
                    : ((int?)GlobalVariables.MetodoEntradaDispositivo).ToString();
            }
            _loading = false;
        }

        /// <summary>
        /// Detaches the visibility callback, drops the event subscribers, item sources, origin
        /// objects and biometric data, and closes the owned capture window. This lets the control
        /// be released when its host closes. _isCleaningUp is set first so that clearing the combos
        /// does not run the selection handlers.
        /// </summary>
        public void Cleanup()
        {
            _isCleaningUp = true;
            if (_gridVisibilityDescriptor != null && GridInsert != null)
            {
                _gridVisibilityDescriptor.RemoveValueChanged(GridInsert, CbTipoDispositivo_VisibilityChanged);
                _gridVisibilityDescriptor = null;
            }
            OnDispositivoSelecionado = null;
            lvCredenciais.ItemsSource = null;
            cbTipoEntrada.ItemsSource = null;
            cbTipoDispositivo.ItemsSource = null;
            _vis = null;
            _aut = null;
            biometria = null;
            if (novaBioJanela != null)
            {
                novaBioJanela.Close();
                novaBioJanela = null;
            }
            DataContext = null;
        }

        /// <summary>
        /// The mode is stored before the UI work. Dispatcher.Invoke runs the body synchronously on
        /// the UI thread, so callers on other threads wait for it to finish.
        /// </summary>
        public void SetMode(ModeScreen newMode)
        {
            _mode = newMode;
            Dispatcher.Invoke(() =>
            {
                // Both grids are collapsed and the insert fields cleared first, so only the grid
                // for the new mode ends up visible. A mode other than these two leaves both grids
                // hidden.
                GridDispositivos.Visibility = Visibility.Collapsed;
                GridInsert.Visibility = Visibility.Collapsed;
                LimparInsercao();

                if (newMode == ModeScreen.Visualizacao)
                {
                    GridDispositivos.Visibility = Visibility.Visible;
                    if (!_loading)
                    {
                        btAdicionarDispositivo.Visibility = Visibility.Visible;
                        btSalvar.Visibility = Visibility.Collapsed;
                        btCancelar.Visibility = Visibility.Collapsed;
                    }
                }
                // Showing GridInsert fires CbTipoDispositivo_VisibilityChanged, which reapplies
                // the layout for the currently selected type.
                if (newMode == ModeScreen.Insert)
                {
                    GridInsert.Visibility = Visibility.Visible;
                    if (!_loading)
                    {
                        btSalvar.Visibility = Visibility.Visible;
                        btCancelar.Visibility = Visibility.Visible;
                        btAdicionarDispositivo.Visibility = Visibility.Collapsed;
                    }
                }
            });
        }

        private void BtAdicionarDispositivo_Click(object sender, RoutedEventArgs e)
        {
            SetMode(ModeScreen.Insert);
        }

        /// <summary>
        /// Cancelling goes back to the list. SetMode's call to LimparInsercao discards the typed
        /// serial, shortcut and counter.
        /// </summary>
        private void btCancelar_click(object sender, RoutedEventArgs e)
        {
            SetMode(ModeScreen.Visualizacao);
        }

        /// <summary>
        /// The values are numeric strings, so they compare with the stringified stored entry method
        /// that the constructor applies. The blank first row has a null value, so choosing it makes
        /// SelectedValue null. The shortcut row exists only when GlobalVariables.ATALHO_EXISTENTE
        /// is true.
        /// </summary>
        private void CarregarTipoEntradaDispositivo()
        {
            var valores = new List<Tuple<string, string>>();
            valores.Add(new Tuple<string, string>("", null));

            valores.Add(new Tuple<string, string>("Entrada manual", "1"));
            valores.Add(new Tuple<string, string>("Leitora", "2"));
            if (GlobalVariables.ATALHO_EXISTENTE)
                valores.Add(new Tuple<string, string>("Atalho", "3"));

            cbTipoEntrada.ItemsSource = valores;
            cbTipoEntrada.DisplayMemberPath = "Item1";
            cbTipoEntrada.SelectedValuePath = "Item2";
        }


        /// <summary>
        /// The values are type ids as strings, which the selection handler, GetSerial and the save
        /// parse back with int.TryParse. The blank row's "" parses to 0 and matches no type case.
        /// </summary>
        public void CarregarComboTipoDispositivos()
        {
            using (IntegradorDbContext dbContext = new IntegradorDbContext())
            {
                List<Tuple<string?, string?>> valores = new()
                {
                new Tuple<string?, string?>("", ""),
                new Tuple<string?,string?>("Cartão", "3"),
                new Tuple<string?, string?>("Biometria", "5"),
                new Tuple<string?, string?>("Tag passivo", "6"),
                new Tuple<string?, string?>("QR Code", "8"),
                new Tuple<string?, string?>("Facial", "11"),
                new Tuple<string?, string?>("Placa", "9")
                };

                // The current selection is kept across the ItemsSource swap and reapplied, so
                // calling this again does not lose the chosen type.
                var selectedTipo = cbTipoDispositivo.SelectedValue;
                cbTipoDispositivo.ItemsSource = valores;
                cbTipoDispositivo.DisplayMemberPath = "Item1";
                cbTipoDispositivo.SelectedValuePath = "Item2";
                cbTipoDispositivo.SelectedValue = selectedTipo;
            }
        }


        /// <summary>
        /// Maps a device type id to the label shown in the list. A null id or an unlisted type
        /// gives the generic "Credencial", and the two card-like types share the "Cartão" label.
        /// </summary>
        private string GetNomeCredencial(int? tipo)
        {
            if (!tipo.HasValue) return "Credencial";
            switch ((TipoDispositivo)tipo)
            {
                case TipoDispositivo.SECURPASS:
                case TipoDispositivo.CARTAO:
                    return "Cartão";
                case TipoDispositivo.BIOMETRIA: return "Biometria";
                case TipoDispositivo.CONTROLE: return "Controle TX";
                case TipoDispositivo.FACIAL: return "Facial";
                case TipoDispositivo.SENHA: return "Senha";
                case TipoDispositivo.TAG_PASSIVA: return "Tag Passiva";
                case TipoDispositivo.TAG_ATIVO: return "Tag Ativo";
                case TipoDispositivo.QR_CODE: return "QR code";
                case TipoDispositivo.PLACA: return "Placa";
                case TipoDispositivo.ATALHO: return "Atalho";
                default: return "Credencial";
            }
        }

        /// <summary>
        /// Gives the icon name shown in the list row. A null id or an unknown type falls back to
        /// the card icon, the shortcut type also uses it, and the passive tag, active tag and plate
        /// types share the car icon.
        /// </summary>
        private string GetIconeCredencial(int? tipo)
        {
            if (!tipo.HasValue) return "credit_card";
            switch ((TipoDispositivo)tipo)
            {
                case TipoDispositivo.CARTAO:
                case TipoDispositivo.SECURPASS:
                case TipoDispositivo.ATALHO:
                    return "credit_card";
                case TipoDispositivo.BIOMETRIA: return "fingerprint";
                case TipoDispositivo.CONTROLE: return "settings_remote";
                case TipoDispositivo.FACIAL: return "face";
                case TipoDispositivo.SENHA: return "vpn_key";
                case TipoDispositivo.TAG_PASSIVA:
                case TipoDispositivo.TAG_ATIVO:
                case TipoDispositivo.PLACA:
                    return "directions_car";
                case TipoDispositivo.QR_CODE: return "qr_code";
                default: return "credit_card";
            }
        }

        /// <summary>
        /// Either argument may be null, and passing both as null empties the list. The list is
        /// reloaded immediately, so it always reflects the latest origin.
        /// </summary>
        public void SetOrigem(Visitante vis = null, AutorizacaoAcesso aut = null)
        {
            _vis = vis;
            _aut = aut;
            CarregarCredenciais();
        }

        /// <summary>
        /// Returns only active devices, matched by local id. With both origin objects set, only the
        /// visitor's devices are returned. With neither set, the result is an empty list and the
        /// database is not queried.
        /// </summary>
        public List<MiveMex.DB.Model.Dispositivo> GetDispositivosDb(IntegradorDbContext dbContext)
        {
            List<MiveMex.DB.Model.Dispositivo> dispositivos = new List<MiveMex.DB.Model.Dispositivo>();
            if (_vis != null)
                dispositivos = dbContext.Dispositivo.Where(disp =>
                    disp.visitante_id_local != null && disp.visitante_id_local == _vis.id_local &&
                    disp.ativo).ToList();
            else if (_aut != null)
                dispositivos = dbContext.Dispositivo.Where(disp =>
                    disp.autorizacao_acesso_id_local != null && disp.autorizacao_acesso_id_local == _aut.id_local &&
                    disp.ativo).ToList();
            return dispositivos;
        }

        /// <summary>
        /// Builds one display row per active device, ordered by type id. Each row shows the display
        /// serial when present and the raw serial otherwise.
        /// </summary>
        public void CarregarCredenciais()
        {
            using (var _dbContext = new IntegradorDbContext())
            {
                var dispoVinculados = GetDispositivosDb(_dbContext).Select(x => new DispositivoVinculado
                {
                    Nome = GetNomeCredencial(x.tipo_id),
                    Icone = GetIconeCredencial(x.tipo_id),
                    Serial = x.serial_exibicao ?? x.serial,
                    Tipo = x.tipo_id,
                    IdLocal = x.id_local
                }).OrderBy(x => x.Tipo).ToList();


                // A non-empty list hides the empty message and switches to view mode. An empty
                // list only shows the message and leaves the current mode as it is.
                if (dispoVinculados.Count > 0)
                {
                    List<int> listTipoComSerial = new()
                    {
                        (int)TipoDispositivo.CARTAO,
                        (int)TipoDispositivo.TAG_PASSIVA,
                        (int)TipoDispositivo.ATALHO,
                        (int)TipoDispositivo.CONTROLE,
                        (int)TipoDispositivo.PLACA
                    };

                    // The serial is shown in parentheses only for card, passive tag, shortcut,
                    // remote control and plate, and is blanked for every other type. For example,
                    // a card with serial "123" and no display serial shows "(123)", while a facial
                    // device shows "".
                    dispoVinculados.ForEach(x =>
                    {
                        if (!listTipoComSerial.Contains(x.Tipo))
                            x.Serial = "";
                        else
                            x.Serial = $"({x.Serial})";
                    });

                    tbMensagemVazia.Visibility = Visibility.Collapsed;
                    SetMode(ModeScreen.Visualizacao);
                }
                else
                {
                    tbMensagemVazia.Visibility = Visibility.Visible;
                }

                lvCredenciais.ItemsSource = dispoVinculados;
            }
        }

        /// <summary>
        /// Also read by the biometric paths as the reader manufacturer. BtAssociarBiometria refuses
        /// to open a capture while it is null.
        /// </summary>
        public void SetEquipamentoFabricante(EquipamentoFabricante? fabricante)
        {
            equipamentoFabricante = fabricante;
        }

        /// <summary>
        /// Read only by the serial conversions in validation and saving. Validation skips its
        /// converted-serial checks while this is null.
        /// </summary>
        public void SetCadastradoraFabricante(EquipamentoFabricante? fabricante)
        {
            cadastradoraFabricante = fabricante;
        }

        /// <summary>
        /// A null validity resets the picker to the current time instead of clearing it, so
        /// GetDtValidade returns a value afterwards. The call is marshalled to the UI thread.
        /// </summary>
        public void SetDtValidade(DateTime? Validade)
        {
            Dispatcher.Invoke(() =>
            {
                if (Validade.HasValue)
                {
                    dtValidade.SelectedDate = Validade.Value;
                }
                else dtValidade.SelectedDate = DateTime.Now;
            });
        }

        /// <summary>
        /// Returns the picker's date, or null when nothing is picked. This value is the validity
        /// stored with every saved or copied device.
        /// </summary>
        public DateTime? GetDtValidade()
        {
            return dtValidade.SelectedDate.HasValue ? dtValidade.SelectedDate.Value : null;
        }


        /// <summary>
        /// Resets the serial border from the red error style that validation applies back to a
        /// one-unit border with no brush.
        /// </summary>
        public void LimparInsercao()
        {
            tbSerial.Text = string.Empty;
            tbAtalho.Text = string.Empty;
            bdSerial.BorderThickness = new Thickness(1);
            bdSerial.BorderBrush = null;
            tbContador.Text = string.Empty;
        }

        /// <summary>
        /// Each selection saves the new entry method together with the stored device type as
        /// defaults, then shows or hides the shortcut box.
        /// </summary>
        private void CbTipoEntrada_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isCleaningUp)
                return;

            // The TryParse result is ignored, so a blank row or a missing value saves 0 as the
            // method. For example, picking "Leitora" parses "2".
            int.TryParse(Combo.GetNewSelectedValue<string, string>(e.AddedItems), out int tipoEntrada);
            SetUpController.SalvarPadraoInputs((MetodoEntradaDispositivo?)tipoEntrada,
                GlobalVariables.DispositivoTipo);
            // Choosing the shortcut method forces the device type to the second row, the card
            // entry. That change runs the device-type handler. The widths and visibilities are
            // also set here because no SelectionChanged fires when the card row is already
            // selected.
            if (e.AddedItems.Count > 0 && int.TryParse(Combo.GetNewSelectedValue<string, string>(e.AddedItems), out int tipo) && tipo == (int)MetodoEntradaDispositivo.ATALHO)
            {
                cbTipoDispositivo.SelectedIndex = 1;
                bdAtalho.Width = 70;
                bdSerial.Width = 140;
                bdAtalho.Margin = new Thickness(0, 0, 20, 0);
                bdAtalho.Visibility = Visibility.Visible;
                bdSerial.Visibility = Visibility.Visible;
            }
            else
            {
                bdAtalho.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Also called with null arguments from the visibility callback. In that case the type is
        /// read from the combo's current value instead of the event's added items.
        /// </summary>
        private void CbTipoDispositivo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isCleaningUp)
                return;

            int tipo = 0;
            if (e?.AddedItems != null && e.AddedItems.Count > 0)
                int.TryParse(Combo.GetNewSelectedValue<string, string>(e.AddedItems), out tipo);
            else
                int.TryParse(cbTipoDispositivo.SelectedValue?.ToString(), out tipo);

            // The stored entry method is kept, and only the device type is replaced in the saved
            // defaults.
            SetUpController.SalvarPadraoInputs(GlobalVariables.MetodoEntradaDispositivo, tipo);
            tbContador.Visibility = Visibility.Collapsed;
            bdSerial.Visibility = Visibility.Collapsed;
            bdAtalho.Visibility = Visibility.Collapsed;
            spAssociarBiometria.Visibility = Visibility.Collapsed;
            tbContador.Visibility = Visibility.Collapsed;
            bdSerial.Visibility = Visibility.Collapsed;
            // Every serial-related box is collapsed above, so types without a case below (QR code,
            // facial or blank) end up with no input boxes. Subscribers hear the type before the
            // layout is set.
            OnDispositivoSelecionado?.Invoke(tipo);
            switch (tipo)
            {
                // With the shortcut method, the shortcut box appears beside the serial. Otherwise
                // the serial box gets its standalone width and is enabled. int.Parse relies on
                // non-null entry values being the numeric strings from the entry combo.
                case (int)TipoDispositivo.CARTAO:
                    bdSerial.Visibility = Visibility.Visible;
                    if (cbTipoEntrada.SelectedValue != null &&
                        int.Parse(cbTipoEntrada.SelectedValue.ToString()) == (int)MetodoEntradaDispositivo.ATALHO)
                    {
                        bdAtalho.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        bdSerial.Width = 160;
                        bdSerial.IsEnabled = true;
                    }
                    break;
                // The associate button always appears. The capture dialog opens only once the
                // control is loaded, so restoring a biometric default in the constructor does not
                // pop it up. Each selection creates a new modal window for the equipment
                // manufacturer.
                case (int)TipoDispositivo.BIOMETRIA:
                    spAssociarBiometria.Visibility = Visibility.Visible;
                    if (!this.IsLoaded)
                        return;
                    var bioJanela = new NovaBioJanela();
                    bioJanela.ucCadastroBio.BiometriaFabricante = equipamentoFabricante;
                    bioJanela.Owner = Window.GetWindow(this);
                    bioJanela.ShowDialog();
                    break;
                case (int)TipoDispositivo.TAG_PASSIVA:
                    bdSerial.Visibility = Visibility.Visible;
                    bdSerial.Width = 160;
                    bdSerial.IsEnabled = true;
                    break;
                // The serial box is shown but disabled and filled from PlacaText. When PlacaText
                // is empty and the host is a NovoVisitante, the host's plate field is copied
                // instead. Otherwise the empty PlacaText is used.
                case (int)TipoDispositivo.PLACA:
                    var win = Window.GetWindow(this) as NovoVisitante;
                    bdSerial.Visibility = Visibility.Visible;
                    bdSerial.IsEnabled = false;
                    if (string.IsNullOrEmpty(PlacaText) && win != null)
                    {
                        tbSerial.Text = win.tbPlaca.Text;
                        break;
                    }
                    tbSerial.Text = PlacaText;
                    break;
            }
        }

        /// <summary>
        /// Only the change to visible matters: it reruns the type handler so the insert layout
        /// matches the selected type. With biometrics selected and the control loaded, this opens
        /// the capture dialog each time insert mode is entered.
        /// </summary>
        private void CbTipoDispositivo_VisibilityChanged(object sender, EventArgs e)
        {
            if (GridInsert.Visibility == Visibility.Visible)
            {
                CbTipoDispositivo_SelectionChanged(null, null);
            }
        }

        /// <summary>
        /// Acts only under the shortcut entry method. It fills the serial from a stored shortcut
        /// once the operator leaves the name field.
        /// </summary>
        private void TbAtalho_LostFocus(object sender, RoutedEventArgs e)
        {
            if (cbTipoEntrada.SelectedValue != null &&
                int.Parse(cbTipoEntrada.SelectedValue.ToString()) == (int)MetodoEntradaDispositivo.ATALHO)
            {
                using (IntegradorDbContext dbContext = new IntegradorDbContext())
                {
                    if (!string.IsNullOrEmpty(tbAtalho.Text))
                    {
                        // Looks up a shortcut device filtered by WhereCondominioId with the
                        // condominium and parent ids, matching the name case-insensitively. For
                        // example, "portaria" matches a stored "PORTARIA". The display serial is
                        // copied when it is not blank, otherwise the raw serial. An unknown name
                        // or an empty field leaves the serial as typed.
                        var atalho = dbContext.Dispositivo.WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI)
                            .Where(x => x.tipo_id == (int)TipoDispositivo.ATALHO && x.atalho_nome.ToLower() == tbAtalho.Text.ToLower()).FirstOrDefault();

                        if (atalho != null)
                        {
                            tbSerial.Text = !string.IsNullOrWhiteSpace(atalho.serial_exibicao) ? atalho.serial_exibicao : atalho.serial;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens a manual biometric capture. An unloaded control does nothing, and a missing
        /// equipment manufacturer shows an error instead of opening the capture window.
        /// </summary>
        private void BtAssociarBiometria_Click(object sender, RoutedEventArgs e)
        {
            if (!this.IsLoaded)
                return;

            if (equipamentoFabricante == null)
            {
                MessageBoxPersonalizada.Show(Window.GetWindow(this), "Selecione o tipo do visitante.", "Erro", "error", "OK");
                return;
            }

            // The log names the visitor. When the origin is an authorization, the name part is
            // empty.
            LogManager.Add(null, LogTipo.INFO, $"Abrindo captura de biometria para o visitante {_vis?.nome}", null);

            var bioJanela = new NovaBioJanela();
            bioJanela.ucCadastroBio.BiometriaFabricante = equipamentoFabricante;
            bioJanela.Owner = Window.GetWindow(this);
            bioJanela.ShowDialog();
        }

        public void BiometriaCapturada()
        {

        }

        /// <summary>
        /// Validates the capture held by the novaBioJanela field and converts it into a
        /// BiometriaCadastro. The checks run in order: readings present, quality, the two readings
        /// match, finger number chosen. Then the record is built for the manufacturer. Any failure
        /// shows a message and returns null.
        /// </summary>
        private VisitanteHelper.BiometriaCadastro GetBiometria(IntegradorDbContext dbContext)
        {
            // The first two manufacturers need both readings. The manufacturer checked on
            // fingerBase64 needs that string to be non-blank. Because && binds tighter than ||,
            // this reads as (two-reading manufacturer and a reading missing) or (base64
            // manufacturer and blank text).
            if ((novaBioJanela.ucCadastroBio.BiometriaFabricante == EquipamentoFabricante.SMARTI || novaBioJanela.ucCadastroBio.BiometriaFabricante == EquipamentoFabricante.CONTROLID) &&
                (novaBioJanela.ucCadastroBio.biometria1 == null || novaBioJanela.ucCadastroBio.biometria2 == null) ||
                novaBioJanela.ucCadastroBio.BiometriaFabricante == EquipamentoFabricante.INTELBRAS && string.IsNullOrWhiteSpace(novaBioJanela.ucCadastroBio.intelbrassCM351.fingerBase64))
            {
                MessageBoxPersonalizada.Show(Window.GetWindow(this), "Informe as digitais.", "Erro", "error", "OK");
                return null;
            }

            // Quality and match checks always run for the first manufacturer. For the second, they
            // run only when the selected reading device is not of MODULO type, so module captures
            // skip them.
            if (novaBioJanela.ucCadastroBio.BiometriaFabricante == EquipamentoFabricante.SMARTI || (novaBioJanela.ucCadastroBio.BiometriaFabricante == EquipamentoFabricante.CONTROLID && novaBioJanela.ucCadastroBio.BiometriaLeituraDeviceSelecionado?.tipo != NovaBiometria.BiometriaLeituraDeviceTipo.MODULO))
            {
                if (novaBioJanela.ucCadastroBio.BiometriaFabricante == EquipamentoFabricante.SMARTI || novaBioJanela.ucCadastroBio.BiometriaFabricante == EquipamentoFabricante.CONTROLID)
                {
                    // Fails when any present reading is below BIOMETRIA_QUALIDADE_MINIMA, and a
                    // missing quality counts as 0. For example, with a minimum of 50, readings of
                    // 70 and 40 fail on the second.
                    if (novaBioJanela.ucCadastroBio.biometria1 != null &&
                        novaBioJanela.ucCadastroBio.biometria1.Qualidade.GetValueOrDefault() < novaBioJanela.ucCadastroBio.BIOMETRIA_QUALIDADE_MINIMA || novaBioJanela.ucCadastroBio.biometria2 != null &&
                        novaBioJanela.ucCadastroBio.biometria2.Qualidade.GetValueOrDefault() < novaBioJanela.ucCadastroBio.BIOMETRIA_QUALIDADE_MINIMA)
                    {
                        MessageBoxPersonalizada.Show(Window.GetWindow(this), $"Qualidade da digital muito baixa, favor informar digital com qualidade mínima de {novaBioJanela.ucCadastroBio.BIOMETRIA_QUALIDADE_MINIMA}.", "Erro", "error", "OK");
                        return null;
                    }
                }
                if (novaBioJanela.ucCadastroBio.biometria1 != null &&
                    novaBioJanela.ucCadastroBio.biometria2 != null)
                {
                    // Starts as false, so a manufacturer without a branch below passes the match
                    // check.
                    bool digitaisIncompativeis = false;
                    if (novaBioJanela.ucCadastroBio.BiometriaFabricante == EquipamentoFabricante.SMARTI)
                    {
                        // The first manufacturer compares the raw reading bytes through its own
                        // controller, and a false result marks the readings incompatible.
                        digitaisIncompativeis = !novaBioJanela.ucCadastroBio.biometriaController.CompararDigitais(novaBioJanela.ucCadastroBio.biometria1.DigitalBytes,
                            novaBioJanela.ucCadastroBio.biometria2.DigitalBytes);
                    }
                    else if (novaBioJanela.ucCadastroBio.BiometriaFabricante == EquipamentoFabricante.CONTROLID)
                    {
                        // The casts expect the manufacturer's own reading model type. These checks
                        // run before the try block below, so an exception here reaches the
                        // caller's handler in SalvarDispositivoNovo.
                        var template1 = (novaBioJanela.ucCadastroBio.biometria1 as MiveMex.Model.BiometriaControlId).Template;
                        var template2 = (novaBioJanela.ucCadastroBio.biometria2 as MiveMex.Model.BiometriaControlId).Template;

                        // Templates are matched online, either locally through the Fenlaza kit
                        // when equipment connection is on, or through the SignalR hub otherwise.
                        // In that path a score below 150 counts as a mismatch.
                        if (GlobalVariables.Conectar_equipamentos && GlobalVariables.ControlIdBiometriaOnline() ||
                            dbContext.Modulo.Any(x => x.ativo && x.condominio_id == GlobalVariables.ID_CONDOMINIO && x.modulo_tipo_id == (int)ModuloTipo.CONTROLADORA_CONTROLID && x.validacao_online == true))
                        {
                            // The hub call is sent a description naming the logged operator and
                            // the visitor.
                            var pontuacao = GlobalVariables.Conectar_equipamentos
                                ? FenlazaIDKitController.MatchTemplates(template1, template2)
                                : HubClientController.MatchTemplates(template1, template2, $"Operador {GlobalVariables.PessoaLogada?.nome}, visitante {_vis.nome}");
                            digitaisIncompativeis = pontuacao < 150;
                        }
                        else if (novaBioJanela.ucCadastroBio.idbio.MatchTemplates(Convert.ToBase64String(template1), Convert.ToBase64String(template2), out int score) != RetCode.SUCCESS || score < 10000)
                        {
                            digitaisIncompativeis = novaBioJanela.ucCadastroBio.biometria1.DigitalBytes != novaBioJanela.ucCadastroBio.biometria2.DigitalBytes;
                        }
                    }

                    if (digitaisIncompativeis)
                    {
                        MessageBoxPersonalizada.Show(Window.GetWindow(this), "Digitais incompatíveis, tente novamente.", "Erro", "error", "OK");
                        return null;
                    }
                }
            }

            // From here on, any exception is logged and turned into a generic error message. The
            // caller sees null, just as for a validation failure.
            try
            {
                VisitanteHelper.BiometriaCadastro biometria = null;
                // A finger number of null or 0 means none was chosen, and the save is refused.
                if (novaBioJanela.ucCadastroBio.DigitalNum.GetValueOrDefault() == 0)
                {
                    MessageBoxPersonalizada.Show(Window.GetWindow(this), "Selecione o número da digital.", "Erro", "error", "OK");
                    return null;
                }

                // For the first manufacturer, the feature is generated and a 338-byte template is
                // filled through PackTemplate_360_To_338 from the controller's array. Finger 1
                // goes to Fingerprint1 with the first reading's quality, and finger 2 goes to
                // Fingerprint2 with the second's.
                if (novaBioJanela.ucCadastroBio.BiometriaFabricante == EquipamentoFabricante.SMARTI)
                {
                    novaBioJanela.ucCadastroBio.biometriaController.GerarFeature();

                    byte[] template = new byte[338];
                    BiometriaController.PackTemplate_360_To_338(BiometriaController.GetAnvArray(), ref template);

                    if (novaBioJanela.ucCadastroBio.DigitalNum == 1)
                    {
                        biometria = new VisitanteHelper.BiometriaCadastro
                        {
                            Fingerprint1 = template,
                            Qualidade1 = novaBioJanela.ucCadastroBio.biometria1.Qualidade
                        };
                    }
                    else if (novaBioJanela.ucCadastroBio.DigitalNum == 2)
                    {
                        biometria = new VisitanteHelper.BiometriaCadastro
                        {
                            Fingerprint2 = template,
                            Qualidade2 = novaBioJanela.ucCadastroBio.biometria2.Qualidade
                        };
                    }
                }
                else if (novaBioJanela.ucCadastroBio.BiometriaFabricante == EquipamentoFabricante.CONTROLID)
                {
                    // The remaining manufacturers store a single template in Fingerprint1 and
                    // carry the chosen finger in FingerprintId instead of picking a slot. Two of
                    // them decode a base64 string from their capture component, and the others
                    // take the template from the first reading.
                    biometria = new VisitanteHelper.BiometriaCadastro
                    {
                        Fingerprint1 = (novaBioJanela.ucCadastroBio.biometria1 as MiveMex.Model.BiometriaControlId).Template,
                        Qualidade1 = novaBioJanela.ucCadastroBio.biometria1.Qualidade,
                        FingerprintId = novaBioJanela.ucCadastroBio.DigitalNum
                    };
                }
                else if (novaBioJanela.ucCadastroBio.BiometriaFabricante == EquipamentoFabricante.INTELBRAS)
                {
                    biometria = new VisitanteHelper.BiometriaCadastro
                    {
                        Fingerprint1 = Convert.FromBase64String(novaBioJanela.ucCadastroBio.intelbrassCM351.fingerBase64),
                        FingerprintId = novaBioJanela.ucCadastroBio.DigitalNum
                    };
                }
                else if (novaBioJanela.ucCadastroBio.BiometriaFabricante == EquipamentoFabricante.VIRDI)
                {
                    biometria = new VisitanteHelper.BiometriaCadastro
                    {
                        Fingerprint1 = Convert.FromBase64String(novaBioJanela.ucCadastroBio.VirdiFOH02S.szTextEnrolledFIR),
                        FingerprintId = novaBioJanela.ucCadastroBio.DigitalNum
                    };
                }
                else if (novaBioJanela.ucCadastroBio.BiometriaFabricante == EquipamentoFabricante.HIKVISION)
                {
                    biometria = new VisitanteHelper.BiometriaCadastro
                    {
                        Fingerprint1 = (novaBioJanela.ucCadastroBio.biometria1 as MiveMex.Model.BiometriaHikvision).Template,
                        FingerprintId = novaBioJanela.ucCadastroBio.DigitalNum
                    };
                }
                // Stamps the capture window's manufacturer on the record, which requires
                // BiometriaFabricante to hold a value.
                biometria.BiometriaFabricante = novaBioJanela.ucCadastroBio.BiometriaFabricante.Value;
                return biometria;
            }
            catch (Exception ex)
            {
                // The log carries the message and stack trace with the current time. The dialog
                // stays generic.
                LogManager.Add(null, LogTipo.EXCECAO, "Ocorreu um erro ao salvar biometria: " + ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                MessageBoxPersonalizada.Show(Window.GetWindow(this), "Ocorreu um erro ao salvar biometria", "Erro", "error", "OK");
                return null;
            }
        }

        /// <summary>
        /// Enter is marked handled so the serial box's key press does not travel further up the
        /// element tree. Every other key passes through.
        /// </summary>
        private void TbSerial_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// The row's DispositivoVinculado comes from the clicked button's DataContext. Printing
        /// needs an origin and an active printer module in the current condominium. The dialog's
        /// Imprimir event calls ImprimirVisitante with the device's local id and the chosen
        /// printer.
        /// </summary>
        private void BtImprimirQr_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var disp = btn?.DataContext as DispositivoVinculado;

            if (disp == null)
                return;

            using (var dbContext = new IntegradorDbContext())
            {
                // Without a visitor or an authorization, the operator is asked to finish the
                // registration first.
                if (_aut != null || _vis != null)
                {
                    if (dbContext.Modulo.Any(x => x.condominio_id == GlobalVariables.ID_CONDOMINIO && x.ativo && x.modulo_tipo_id == (int)ModuloTipo.IMPRESSORA))
                    {
                        if (dbContext.Modulo.Where(x => x.condominio_id == GlobalVariables.ID_CONDOMINIO && x.ativo && x.modulo_tipo_id == (int)ModuloTipo.IMPRESSORA).ToList().Count > 0)
                        {
                            var win = new NovoQrJanela(disp.IdLocal);


                            win.ucCadastroQr.Imprimir += ImprimirVisitante;

                            win.Owner = Window.GetWindow(this);
                            win.ShowDialog();
                        }
                    }
                    else
                    {
                        MessageBoxPersonalizada.Show(Window.GetWindow(this), $"Nenhuma impressora cadastrada. Entre em contato com o suporte do aplicativo para ativar a impressora.", "Erro", "error", "OK");
                        return;
                    }
                }
                else
                {
                    MessageBoxPersonalizada.Show(Window.GetWindow(this), "Complete o cadastro para realizar a impressão.", "Erro", "error", "OK");
                }
            }
        }

        /// <summary>
        /// Prints one credential on the chosen printer module, branching on the module's model. If
        /// the module has an output configured, it then fires that output so the holder can pass.
        /// </summary>
        private void ImprimirVisitante(int dispIdLocal, int impressoraSelecionada)
        {
            try
            {
                // Without an authorization, a visitor is required whose last visit is still open.
                // A null finished flag counts as open.
                if (_aut == null)
                {
                    if (_vis == null || (_vis.ult_visita_finalizada != null && _vis.ult_visita_finalizada.Value))
                    {
                        MessageBoxPersonalizada.Show(Window.GetWindow(this), $"Complete o cadastro e registre o acesso antes de imprimir o código.", "Atenção", "warning", "OK");
                        return;
                    }
                }

                using (var dbContext = new IntegradorDbContext())
                {
                    // The printer module is found by its module id. The visitor's open occurrence,
                    // if any, supplies the unit, block or condominium named on some labels.
                    MiveMex.DB.Model.Modulo modulo = dbContext.Modulo.FirstOrDefault(x => x.modulo == impressoraSelecionada);
                    Ocorrencia oco = _vis != null ? OcorrenciaController.GetOcorrenciaAbertaVisitante(_vis.id_local) : null;
                    MiveMex.DB.Model.Dispositivo disp = dbContext.Dispositivo.FirstOrDefault(x => x.id_local == dispIdLocal);
                    // The visitor type comes from the visitor, or from the authorization when
                    // there is no visitor. Its name is printed when the type is found.
                    int? visTipoId = _vis != null ? _vis.visitante_tipo_id : _aut.visitante_tipo_id;
                    VisitanteTipo visTipo = dbContext.VisitanteTipo.FirstOrDefault(x => x.visitante_tipo == visTipoId);
                    NovoVisitante win = Window.GetWindow(this) as NovoVisitante;

                    // The first model connects and waits two seconds before printing. It prints
                    // the raw serial with the unit and block when the occurrence has a unit, or
                    // with the condominium name when it has only a condominium.
                    if (modulo.modelo == (int)ImpressoraModelo.ARGOX)
                    {
                        var impressoraController = new ImpressoraController(new MiveMex.Model.Modulo.ImpressoraIp(modulo.ip, modulo.porta.ToString(), modulo.modulo, ImpressoraModelo.ARGOX));
                        impressoraController.Conectar();
                        System.Threading.Thread.Sleep(2000);
                        string unCliente = null;
                        string blCliente = null;
                        string cndCliente = null;
                        if (oco?.unidade_id != null)
                        {
                            MiveMex.DB.Model.Unidade unidade = dbContext.Unidade.FirstOrDefault(x => x.unidade == oco.unidade_id);
                            unCliente = unidade.nome;
                            blCliente = unidade.bloco.nome;
                        }
                        else if (oco?.condominio_id != null)
                        {
                            cndCliente = dbContext.Condominio.FirstOrDefault(x => x.condominio == oco.condominio_id).nome;
                        }
                        impressoraController.ImprimirTemplateVisitante(disp.serial, _vis?.nome ?? _aut.nome, unCliente, blCliente, cndCliente, DateTime.Now);
                        impressoraController.Desconectar();
                    }
                    else if (modulo.modelo == (int)ImpressoraModelo.SNBC_I9)
                    {
                        // The second model prints a QR code of the encrypted serial with the
                        // condominium short name, the holder's name, the expiry, the visitor type,
                        // the host window's selected destination, the operator, and the system
                        // version and name.
                        var impressoraController = new MiveMex.Controller.Impressora.ImpressoraElginI9Controller(new MiveMex.Model.Modulo.ImpressoraIp(modulo.ip, modulo.porta.ToString(), modulo.modulo, ImpressoraModelo.SNBC_I9));
                        impressoraController.Conectar();
                        string condNomeCurto = dbContext.Condominio.Where(x => x.condominio == GlobalVariables.ID_CONDOMINIO).Select(x => x.nome_curto).FirstOrDefault();
                        string cipher = "";
                        // The cipher follows QR_CODE_CRIPTOGRAFIA. Null and AES call Encrypt with
                        // false, GOST calls Encrypt with true, and XOR uses WeakEncrypt. Any other
                        // setting leaves the cipher empty in this branch.
                        switch (GlobalVariables.QR_CODE_CRIPTOGRAFIA)
                        {
                            case null:
                            case (int)CryptoTipo.AES:
                                cipher = MiveMex.Support.Security.Encrypt(disp.serial, false);
                                break;
                            case (int)CryptoTipo.GOST:
                                cipher = MiveMex.Support.Security.Encrypt(disp.serial, true);
                                break;
                            case (int)CryptoTipo.XOR:
                                cipher = MiveMex.Support.Security.WeakEncrypt(disp.serial);
                                break;
                        }

                        impressoraController.ImprimirTemplateVisitanteQRCode(cipher, condNomeCurto, _vis?.nome ?? _aut.nome, disp.dt_fim,
                            visTipo?.nome, win.destinoSelecionado?.Nome, GlobalVariables.PessoaLogada.nome,
                            GlobalVariables.VERSAO, GlobalVariables.SISTEMA_NOME);
                        impressoraController.Desconectar();
                    }
                    else if (modulo.modelo == (int)ImpressoraModelo.CONTROLID)
                    {
                        // The third model always prints the condominium short name. With an open
                        // occurrence, the label shows the occurrence's unit and block and the
                        // visitor's name. Without one, it shows the authorization's unit and block
                        // and the authorization's name.
                        LogManager.Add(null, LogTipo.INFO, "Imprimindo pela Control Id");

                        var impressoraController = new MiveMex.Controller.Impressora.ImpressoraControlIdController(new MiveMex.Model.Modulo.ImpressoraIp(modulo.ip, modulo.porta.ToString(), modulo.modulo, ImpressoraModelo.CONTROLID));
                        impressoraController.Conectar();
                        string unCliente = null;
                        string blCliente = null;
                        string cndCliente = null;
                        string autUn = null;

                        cndCliente = dbContext.Condominio.Where(x => x.condominio == GlobalVariables.ID_CONDOMINIO).Select(x => x.nome_curto).FirstOrDefault();
                        if (oco != null)
                        {
                            if (oco.unidade_id != null)
                            {
                                MiveMex.DB.Model.Unidade unidade = dbContext.Unidade.FirstOrDefault(x => x.unidade == oco.unidade_id);
                                unCliente = unidade.nome;
                                blCliente = unidade.bloco.nome;
                            }
                            autUn =_vis.nome;
                        }
                        else if(_aut != null)
                        {
                            var unidade = dbContext.Unidade.FirstOrDefault(x => x.unidade == _aut.unidade_id);
                            unCliente = unidade.nome;
                            blCliente = unidade.bloco.nome;
                            autUn = _aut.nome;
                        }

                        string cipher = "";
                        switch (GlobalVariables.QR_CODE_CRIPTOGRAFIA)
                        {
                            case null:
                            case (int)CryptoTipo.AES:
                                cipher = MiveMex.Support.Security.Encrypt(disp.serial, false);
                                break;
                            case (int)CryptoTipo.GOST:
                                cipher = MiveMex.Support.Security.Encrypt(disp.serial, true);
                                break;
                            case (int)CryptoTipo.XOR:
                                cipher = MiveMex.Support.Security.WeakEncrypt(disp.serial);
                                break;
                            // Unlike the other QR branches, an unknown encryption setting here
                            // prints the plain serial. The following call casts dt_fim to
                            // DateTime, so this device needs an end date.
                            default:
                                cipher = disp.serial;
                                break;
                        }

                        impressoraController.ImprimirTemplateVisitante(cipher, autUn, unCliente, blCliente, cndCliente, DateTime.Now, (DateTime)disp.dt_fim,
                            visTipo?.nome, GlobalVariables.PessoaLogada.nome, GlobalVariables.VERSAO,
                            GlobalVariables.SISTEMA_NOME);
                        impressoraController.Desconectar();
                        LogManager.Add(null, LogTipo.INFO, "Finalizada impressão pela Control Id");
                    }
                    else if (modulo.modelo == (int)ImpressoraModelo.EPSON)
                    {
                        // The fourth model builds the cipher the same way as the second. It prints
                        // only when Conectar returns true, and otherwise shows a checklist about
                        // power and cabling.
                        var printerController = new Integrador.Controller.Impressora.ImpressoraEpsonController(new MiveMex.Model.Modulo.ImpressoraIp(modulo.ip, modulo.porta.ToString(), modulo.modulo, ImpressoraModelo.EPSON));
                        string condNomeCurto = dbContext.Condominio.Where(x => x.condominio == GlobalVariables.ID_CONDOMINIO).Select(x => x.nome_curto).FirstOrDefault();

                        string cipher = "";
                        switch (GlobalVariables.QR_CODE_CRIPTOGRAFIA)
                        {
                            case null:
                            case (int)CryptoTipo.AES:
                                cipher = MiveMex.Support.Security.Encrypt(disp.serial, false);
                                break;
                            case (int)CryptoTipo.GOST:
                                cipher = MiveMex.Support.Security.Encrypt(disp.serial, true);
                                break;
                            case (int)CryptoTipo.XOR:
                                cipher = MiveMex.Support.Security.WeakEncrypt(disp.serial);
                                break;
                        }

                        if (printerController.Conectar())
                        {
                            printerController.ImprimirTemplateVisitanteQRCode(cipher, condNomeCurto, _vis?.nome ?? _aut.nome, disp.dt_fim,
                                visTipo?.nome, win.destinoSelecionado?.Nome, GlobalVariables.PessoaLogada.nome,
                                GlobalVariables.VERSAO, GlobalVariables.SISTEMA_NOME);

                            printerController.Desconectar();
                        }
                        else
                        {
                            string msg = "Por favor, verifique os seguintes itens antes de tentar de novo:\r\n1 - A impressora está com a luz verde/azul acessa? \r\n2 - O cabo USB ou de rede está bem encaixado?";
                            MessageBoxPersonalizada.Show(Window.GetWindow(this), msg, "Não foi possível conectar à impressora", "warning", "YesNo");
                        }
                    }

                    // After printing, an output is fired only when the printer module has an
                    // output receptor configured. The receptor's module type picks the path.
                    if (modulo.receptor_saida_impressao_id != null)
                    {
                        ReceptorSaida rSaida = dbContext.ReceptorSaida.FirstOrDefault(x => x.receptor_saida == modulo.receptor_saida_impressao_id);

                        if (rSaida.receptor.modulo.modulo_tipo_id == (int)ModuloTipo.ALMOXARIFADO_NICE)
                        {
                            MiveMex.DB.Model.Modulo moduloAcionamento = rSaida.receptor.modulo;
                            // The running guard controller is matched by the module's IP and its
                            // port as a string. If none matches, the guard is not active and only
                            // an error is logged.
                            var guarita = GlobalVariables.listGuaritaController.FirstOrDefault(x => x.GetGuarita().Ip == moduloAcionamento.ip && x.GetGuarita().Porta == moduloAcionamento.porta.ToString());
                            if (guarita == null)
                            {
                                LogManager.Add(null, LogTipo.ERRO,
                                    $"Não foi possível acionar a saída configurada - Guarita não está ativa no sistema");
                            }
                            else
                            {
                                // The receptor type string selects the device type used for
                                // firing: "TP" gives passive tag, "TX" gives remote control, and
                                // anything else, including "CTW", gives card.
                                TipoDispositivo tipoDispositivoSaida = TipoDispositivo.CARTAO;
                                if (rSaida.receptor.receptor_tipo == "TP")
                                {
                                    tipoDispositivoSaida = TipoDispositivo.TAG_PASSIVA;
                                }
                                else if (rSaida.receptor.receptor_tipo == "CTW")
                                {
                                    tipoDispositivoSaida = TipoDispositivo.CARTAO;
                                }
                                else if (rSaida.receptor.receptor_tipo == "TX")
                                {
                                    tipoDispositivoSaida = TipoDispositivo.CONTROLE;
                                }
                                LogManager.Add(guarita.GetGuarita(), LogTipo.INFO,
                                    $"Ativando rele {rSaida.rele} do receptor {(rSaida.receptor.receptor_numero - 1)} do tipo {tipoDispositivoSaida}");

                                // The receptor number is passed minus one to AcionarSaida and
                                // logged that way, while the event below stores the number
                                // unchanged.
                                guarita.AcionarSaida(tipoDispositivoSaida,
                                    rSaida.receptor.receptor_numero - 1, rSaida.rele, true);
                                EventoController.Add(
                                    null,
                                    (int)TipoAcesso.CREDENCIAL,
                                    (int)EventoCodigo.ENTRADA_LIBERADA_SAIDA_CREDENCIAL,
                                    disp.serial,
                                    moduloAcionamento.modulo,
                                    rSaida.receptor.receptor_numero,
                                    rSaida.receptor.receptor_tipo,
                                    rSaida.numero,
                                    DateTime.Now,
                                    true,
                                    guarita.GetGuarita()
                                );

                                // Only a monitoring view that is currently shown is refreshed, so
                                // the new event appears there.
                                if (GlobalVariables.MainWindow != null)
                                    GlobalVariables.MainWindow.nvControl.GetCurrentView<Monitoramento>()?.CarregarEventos(false);

                                // The device is reloaded by its local id in this context so that
                                // the presence flags are saved to the database.
                                var dispositivo = dbContext.Dispositivo.FirstOrDefault(x => x.id_local == disp.id_local);
                                if (dispositivo != null)
                                {
                                    dispositivo.dentro_condominio = true;
                                    dispositivo.dt_ultima_entrada = DateTime.Now;
                                    dbContext.SaveChanges();
                                }
                            }
                        }
                        else if (rSaida.receptor.modulo.modulo_tipo_id == (int)ModuloTipo.CATRACA_RUBI)
                        {
                            // The turnstile path also matches its controller by IP and port, and
                            // logs an error when none is running.
                            MiveMex.DB.Model.Modulo moduloAcionamento = rSaida.receptor.modulo;
                            var catracaController = GlobalVariables.listCatracaController.FirstOrDefault(x => x.GetCatraca().Ip == moduloAcionamento.ip && x.GetCatraca().Porta == moduloAcionamento.porta.ToString());
                            if (catracaController == null)
                            {
                                LogManager.Add(null, LogTipo.ERRO,
                                    $"Não foi possível acionar a saída configurada - Controladora não está ativa no sistema");
                            }
                            else
                            {
                                // In mode "c", compared case-insensitively, passage with
                                // identification fires only when the turnstile has an entry output
                                // and the device's group is linked to that output. Otherwise a
                                // denied passage is logged.
                                if (catracaController.GetCatraca().ModoCatraca.ToLower() == "c")
                                {
                                    if (catracaController.GetCatraca().ReceptorSaidaEntrada != null)
                                    {
                                        if (dbContext.ReceptorSaidaGrupo.Any(x => x.grupo_id == disp.grupo_id && x.receptor_saida_id == catracaController.GetCatraca().ReceptorSaidaEntrada.receptor_saida))
                                        {
                                            catracaController.AcionarSaidaComIdentificacao(disp, (byte)moduloAcionamento.indice, (byte)catracaController.GetCatraca().ReceptorSaidaEntrada.rele);
                                        }
                                        else
                                        {
                                            LogManager.AddErroPassagem(catracaController.GetCatraca(), LogTipo.ERRO, $"Negada passagem para dispositivo com código de barras {disp.serial}: saída ou grupo não configurados");
                                        }
                                    }
                                    else
                                    {
                                        LogManager.AddErroPassagem(catracaController.GetCatraca(), LogTipo.ERRO, $"Negada passagem para dispositivo com código de barras {disp.serial}: saída ou grupo não configurados");
                                    }
                                }
                                else
                                {
                                    // This test reads the mode from the database module, while the
                                    // one above reads it from the running controller. Only mode
                                    // "p" fires the output directly.
                                    if (moduloAcionamento.modo_catraca.ToLower() == "p")
                                    {
                                        catracaController.AcionarSaida((byte)moduloAcionamento.indice, (byte)rSaida.rele, 0);
                                        // This event records the printer module id with fixed
                                        // receptor number, type and output values, whereas the
                                        // guard branch records the receptor's own values.
                                        EventoController.Add(
                                            null,
                                            (int)TipoAcesso.CREDENCIAL,
                                            (int)EventoCodigo.ENTRADA_LIBERADA_SAIDA_CREDENCIAL,
                                            disp.serial,
                                            impressoraSelecionada,
                                            1,
                                            "QR",
                                            1,
                                            DateTime.Now,
                                            true,
                                            catracaController.GetCatraca());
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Lookup, print and firing failures all end here. A label may already have been
                // printed when the error comes from the output step.
                LogManager.Add(null, LogTipo.EXCECAO,
                   $"Erro ao imprimir código de barras: {ex.Message} ----- {ex.StackTrace}");
                MessageBoxPersonalizada.Show(Window.GetWindow(this), "Não foi possível imprimir o código.", "Erro", "error", "OK");
            }
        }

        /// <summary>
        /// Opens the row's device status window modally. The true flag differs from
        /// AbrirTelaStatus, which passes false and opens it non-modally.
        /// </summary>
        private void btStatus_click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var disp = btn?.DataContext as DispositivoVinculado;

            if (disp == null)
                return;

            var win = new DetalheErroDispositivo(disp.IdLocal, true);
            win.Owner = Window.GetWindow(this);
            win.ShowDialog();
        }

        private void btDelete_click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var disp = btn?.DataContext as DispositivoVinculado;

            if (disp == null)
                return;

            // The local id is read before the confirmation dialog. Deletion and the list reload
            // happen only on Yes, and the reload can bring back the empty message.
            var id = disp.IdLocal;
            if (MessageBoxPersonalizada.Show(Window.GetWindow(this), "Excluir credencial?", "Atenção",
                    "warning",
                    "YesNo") == MessageBoxResult.Yes)
            {
                DispositivoController.ExcluirDispositivo(id);
                CarregarCredenciais();
            }
        }

        private void bt_SalvarDispositivo(object sender, RoutedEventArgs e)
        {
            SalvarDispositivoNovo();
        }

        /// <summary>
        /// Saves the typed credential and returns the saved device, or null after any refusal or
        /// error. Blank or non-numeric combo values parse to 0.
        /// </summary>
        private MiveMex.DB.Model.Dispositivo SalvarDispositivoNovo()
        {
            MiveMex.DB.Model.Dispositivo dispositivo = null;
            try
            {
                int.TryParse(cbTipoEntrada.SelectedValue?.ToString(), out int tipoEntrada);
                int.TryParse(cbTipoDispositivo.SelectedValue?.ToString(), out int tipo);

                if (!ValidarCamposCadastroNovoDisp())
                    return null;
                // Both combos blank, or an entry method with no device type, ends the save
                // silently. Validation lets these cases through.
                if (cbTipoEntrada?.SelectedValue == null && cbTipoDispositivo?.SelectedValue == null)
                    return null;
                if (cbTipoEntrada?.SelectedValue != null && (cbTipoDispositivo?.SelectedValue == null || tipo == 0))
                    return null;

                // The host is expected to be a NovoVisitante. The facial branch and the visit
                // check after saving read from it.
                var win = Window.GetWindow(this) as NovoVisitante;

                using (IntegradorDbContext dbContext = new IntegradorDbContext())
                {
                    // Utility.Dispositivo.GetSerial converts the typed serial according to the device type, both
                    // equipment manufacturers and the entry method. It dereferences both
                    // manufacturer values, so they must be set through SetEquipamentoFabricante
                    // and SetCadastradoraFabricante before a save.
                    var serial = Utility.Dispositivo.GetSerial((TipoDispositivo)(byte)tipo, GetSerial(),
                        equipamentoFabricante.Value, cadastradoraFabricante.Value, (MetodoEntradaDispositivo)tipoEntrada);

                    string serialWiegand = null;
                    string serialExibicao = null;
                    string contador = null;
                    VisitanteHelper.BiometriaCadastro biometria = null;
                    // A biometric save needs a visitor that already has an active biometric
                    // device. Without one, a new capture window replaces novaBioJanela and the
                    // save stops, so the operator saves again after capturing. With no visitor at
                    // all, biometrics falls into the serial branch below.
                    if (tipo == (int)TipoDispositivo.BIOMETRIA && _vis != null)
                    {
                        dispositivo = dbContext.Dispositivo.FirstOrDefault(x => x.ativo && x.visitante_id_local == _vis.id_local && x.tipo_id == (int)TipoDispositivo.BIOMETRIA);
                        if (dispositivo == null)
                        {
                            MessageBoxPersonalizada.Show(Window.GetWindow(this), "Informe a biometria.", "Erro", "error", "OK");
                            novaBioJanela?.Close();
                            novaBioJanela = new NovaBioJanela();
                            novaBioJanela.ucCadastroBio.BiometriaFabricante = equipamentoFabricante;
                            novaBioJanela.Owner = Window.GetWindow(this);
                            novaBioJanela.ShowDialog();
                            return null;
                        }
                        // A new device object is created and the capture is validated by
                        // GetBiometria. A null result ends the save.
                        dispositivo = new MiveMex.DB.Model.Dispositivo();
                        biometria = GetBiometria(dbContext);
                        if (biometria == null)
                            return null;
                    }
                    else if (tipo == (int)TipoDispositivo.FACIAL)
                    {
                        // When the visitor has no stored photo but the host holds a new photo
                        // path, the host's SalvarRegistroVisitante(true) runs before the facial
                        // device is saved. No serial values are set for facial devices.
                        if (string.IsNullOrEmpty(_vis?.foto) && !string.IsNullOrWhiteSpace(win.caminhoNovaFoto))
                        {
                            win.SalvarRegistroVisitante(true);
                        }
                    }
                    else
                    {
                        if (tipo != (int)TipoDispositivo.QR_CODE)
                        {
                            if (tipoEntrada == (int)MetodoEntradaDispositivo.ATALHO)
                            {
                                // The shortcut name and its displayed serial (or raw serial when
                                // none is displayed) must both match an existing shortcut record,
                                // so a serial typed by hand under a known name is rejected.
                                var dispositivoAtivo = dbContext.Dispositivo.WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI).FirstOrDefault(x => x.tipo_id == (int)TipoDispositivo.ATALHO && x.atalho_nome.ToLower() == tbAtalho.Text.ToLower() && (x.serial_exibicao == tbSerial.Text || ((x.serial_exibicao == null || x.serial_exibicao.Trim() == "") && x.serial == tbSerial.Text)));

                                if (dispositivoAtivo == null)
                                {
                                    MessageBoxPersonalizada.Show(Window.GetWindow(this), "Atalho inválido", "Erro", "error", "OK");
                                    return null;
                                }

                                // Next, the converted serial must not be held by another visitor's
                                // active, non-shortcut device whose last visit is still open.
                                // Finished visits are filtered in memory after ToList, through the
                                // visitor navigation.
                                dispositivoAtivo = dbContext.Dispositivo.WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI).Where(x => x.ativo && x.serial == serial && x.tipo_id != (int)TipoDispositivo.ATALHO && x.visitante_id_local != _vis.id_local).ToList().FirstOrDefault(x => x.visitante != null && !x.visitante.ult_visita_finalizada.GetValueOrDefault());
                                if (dispositivoAtivo != null)
                                {
                                    string nomeVisEmUso = "";

                                    // A visitor holder can be released by confirming that
                                    // visitor's exit, and the save then continues. A resident
                                    // holder, or any other kind of holder, stops the save.
                                    if (dispositivoAtivo.visitante_id_local != null || dispositivoAtivo.visitante_id != null)
                                    {
                                        nomeVisEmUso = dbContext.Visitante.Where(x => x.id_local == dispositivoAtivo.visitante_id_local || x.visitante == dispositivoAtivo.visitante_id && x.visitante != (int?)null).Select(y => y.nome).FirstOrDefault();

                                        if (MessageBoxPersonalizada.Show(Window.GetWindow(this), $"Esta credencial já esta cadastrada para \"{nomeVisEmUso}\".\n Confirmar saída do visitante: \"{nomeVisEmUso}", "Atenção", "warning", "YesNo") == MessageBoxResult.Yes)
                                        {
                                            // The exit is registered under the logged person's id,
                                            // or 0 when nobody is logged in.
                                            VisitanteController.RegistrarSaida((int)dispositivoAtivo.visitante_id_local, GlobalVariables.PessoaLogada?.pessoa ?? 0);
                                        }
                                        else
                                            return null;
                                    }
                                    else if (dispositivoAtivo.morador_id_local != null)
                                    {
                                        nomeVisEmUso = dbContext.Morador.Where(x => x.id_local == dispositivoAtivo.morador_id_local).Select(y => y.pessoa.nome).FirstOrDefault();
                                        MessageBoxPersonalizada.Show(Window.GetWindow(this), $"Credencial já esta cadastrada para {nomeVisEmUso}", "Erro", "error", "OK");
                                        return null;
                                    }
                                    else
                                        return null;
                                }
                                // A valid shortcut is saved as a card device.
                                tipo = (int)TipoDispositivo.CARTAO;
                            }
                            else if (string.IsNullOrWhiteSpace(serial))
                            {
                                // Outside the shortcut method, an empty converted serial marks the
                                // box red and stops the save. GetSerial returns "" for card or tag
                                // text that Util.ValidarSerial rejects, so such input ends here.
                                bdSerial.BorderThickness = new Thickness(2);
                                bdSerial.BorderBrush = Brushes.Red;
                                MessageBoxPersonalizada.Show(Window.GetWindow(this), "Informe o serial da credencial", "Erro", "error", "OK");
                                return null;
                            }
                        }

                        if (dispositivo != null && dispositivo.morador_id_local != null && dispositivo.ativo)
                        {
                            MessageBoxPersonalizada.Show(Window.GetWindow(this), "Dispositivo já cadastrado para um morador", "Erro", "error", "OK");
                            return null;
                        }

                        if (tipo != (int)TipoDispositivo.QR_CODE)
                        {
                            // Non-QR types also get the Wiegand form of the typed text, the typed
                            // text as the display serial, and a counter derived from tbContador.
                            // QR codes keep all three null.
                            serialWiegand = Integrador.Utility.Dispositivo.GetSerialWiegand((TipoDispositivo)(byte)tipo,
                                tbSerial.Text, equipamentoFabricante.Value, cadastradoraFabricante.Value,
                                (MetodoEntradaDispositivo)tipoEntrada);
                            serialExibicao = tbSerial.Text;
                            contador = Integrador.Utility.Dispositivo.GetContador((TipoDispositivo)(byte)tipo,
                                tbContador.Text);
                        }
                    }

                    // The type here may already have been switched to card by the shortcut path.
                    // The picker's validity, the shortcut text, the biometric record and the
                    // logged person's id are saved with it.
                    dispositivo = VisitanteHelper.SalvarDispositivo(_vis, null, GetDtValidade(), tipo, serial,
                        serialExibicao,
                        serialWiegand, contador, tbAtalho.Text, false, biometria, GlobalVariables.PessoaLogada?.pessoa);

                    // Registers the saved device's resident and visitor ids with the condominium
                    // and parent ids in DispositivoControlIdRepository.
                    DispositivoControlIdRepository.Add(dispositivo.morador_id_local, dispositivo.morador_id,
                        dispositivo.visitante_id_local, dispositivo.visitante_id, GlobalVariables.ID_CONDOMINIO,
                        GlobalVariables.COND_PAI);
                }
                CarregarCredenciais();
                // After the list reloads, the new device is written to equipment only when the
                // host's visitor has a last visit that is explicitly not finished. A null flag
                // skips writing.
                if (win.Visitante.ult_visita_finalizada != null)
                {
                    if (!win.Visitante.ult_visita_finalizada.Value)
                    {
                        GerenciarEscritaEquipamento(dispositivo.id_local);
                    }
                }
                // The form returns to view mode, which also clears the insert fields.
                SetMode(ModeScreen.Visualizacao);
                return dispositivo;
            }
            catch (Exception err)
            {
                // The device, which may still be null, is attached to the log, and the exception
                // is handed to the message box.
                LogManager.AddLogExcecao(null, "Erro ao salvar dispositivo", err, DateTime.Now, loge: false, param: dispositivo);
                MessageBoxPersonalizada.Show(Window.GetWindow(this), "Não foi possível salvar o dispositivo. Tente novamente ou entre em contato com o suporte.", "Erro", "error", "OK", err);
                return null;
            }
        }

        /// <summary>
        /// Save entry point for the host. Insert mode saves the typed credential. View mode updates
        /// the credential of an open visit, first copying the authorization's devices when there is
        /// one.
        /// </summary>
        public MiveMex.DB.Model.Dispositivo GerenciarDispositivos()
        {
            if (_mode == ModeScreen.Visualizacao)
            {
                var win = Window.GetWindow(this) as NovoVisitante;

                // A visitor with an open visit and no authorization only gets
                // AtzCredencialVisitante, with the host's extra module ids and the picker's
                // validity.
                if (_vis != null && _vis.VisitaEmAberto() && _aut == null)
                {
                    return VisitanteController.AtzCredencialVisitante(_vis.id_local, win.listModulosIdsExtras, GetDtValidade());
                }
                if (_vis != null && _aut != null)
                {
                    using (var dbc = new IntegradorDbContext())
                    {
                        var dispositivos = GetDispositivosDb(dbc);
                        // Facial and biometric devices count by type alone, and the other types
                        // count by type and serial. An authorization device is copied only when
                        // the visitor lacks that match. For example, if the visitor holds card
                        // "A1" and the authorization holds cards "A1" and "B2", only "B2" is
                        // copied.
                        var tiposSemSerial = new int[] { (int)TipoDispositivo.FACIAL, (int)TipoDispositivo.BIOMETRIA };
                        var tiposExistentesSemSerial = dispositivos.Where(d => tiposSemSerial.Contains(d.tipo_id)).Select(d => d.tipo_id).Distinct().ToList();
                        var seriaisExistentesComTipo = dispositivos.Where(d => !tiposSemSerial.Contains(d.tipo_id)).Select(d => new { d.tipo_id, d.serial }).Distinct().ToList();

                        // QR and shortcut devices are never copied. The type-and-serial comparison
                        // runs in memory after ToList.
                        foreach (var disp in dbc.Dispositivo.Where(disp => disp.tipo_id != (int)TipoDispositivo.QR_CODE && disp.tipo_id != (int)TipoDispositivo.ATALHO && disp.ativo && _aut.id_local == disp.autorizacao_acesso_id_local && !tiposExistentesSemSerial.Contains(disp.tipo_id)).ToList()
                            .Where(disp => !seriaisExistentesComTipo.Any(s => s.tipo_id == disp.tipo_id && s.serial == disp.serial)).ToList())
                        {
                            VisitanteHelper.SalvarDispositivo(_vis, null, GetDtValidade(), disp.tipo_id, disp.serial, disp.serial_exibicao,
                                disp.serial_wiegand, disp.contador, tbAtalho.Text, false, biometria, GlobalVariables.PessoaLogada?.pessoa);
                        }

                        var dispositivo = VisitanteController.AtzCredencialVisitante(_vis.id_local,
                            win.listModulosIdsExtras, GetDtValidade());
                        return dispositivo;
                    }
                }
                // Any other view-mode combination returns null without saving.
                return null;
            }
            else
            {
                return SalvarDispositivoNovo();
            }
        }

        /// <summary>
        /// For a visitor whose last visit is open or unknown, pre-registered facial devices are
        /// marked not pre-registered and unsynchronized, with changes saved after each device. The
        /// device list comes from the control's origin through the caller's context, not from vis.
        /// </summary>
        public void GerenciarPreCadastro(IntegradorDbContext dbContext, Visitante vis)
        {
            var dispositivos = GetDispositivosDb(dbContext);
            if (vis.ult_visita_finalizada == null || !(bool)vis.ult_visita_finalizada)
            {
                dispositivos.Where(x => x.tipo_id == (int)TipoDispositivo.FACIAL && x.pre_cadastrado == true).ToList().ForEach(x =>
                {
                    x.pre_cadastrado = false;
                    x.sincronizado = false;
                    x.dt_update = DateTime.Now;
                    dbContext.SaveChanges();
                });
            }
        }

        /// <summary>
        /// Pushes the visitor's devices to equipment and opens the follow-up windows. Without a
        /// visitor it does nothing.
        /// </summary>
        public void GerenciarEscritaEquipamento(int dispIdLocalEspecifico = 0, bool mostraTelaEscrita = true)
        {
            if (_vis == null)
                return;
            using (var dbContext = new IntegradorDbContext())
            {
                var dispositivos = dbContext.Dispositivo.Where(x => x.visitante_id_local == _vis.id_local && x.ativo)
                    .ToList();

                NovoVisitante win = Window.GetWindow(this) as NovoVisitante;
                // With a specific id, only that device is handled. It is linked to modules with
                // the host's extra module ids and written in the background. Without an id,
                // nothing is written, but the status and QR windows still follow.
                if (dispIdLocalEspecifico > 0)
                {
                    dispositivos = dispositivos.Where(x => x.id_local == dispIdLocalEspecifico).ToList();
                    dispositivos.ForEach(x =>
                    {
                        DispositivoController.GerenciarDispositivoModulo(x.id_local, false, null,
                            win.listModulosIdsExtras);
                        // The task writes directly to the equipment when Conectar_equipamentos is
                        // set, and otherwise sends the device through the hub. The hub path opens
                        // its own context because the outer one may already be disposed when the
                        // task runs.
                        Task.Factory.StartNew(async () =>
                        {
                            if (GlobalVariables.Conectar_equipamentos)
                            {
                                DispositivoController.EscreverDispositivos(x.id_local, false);
                            }
                            else
                            {
                                using (IntegradorDbContext dbcontext = new IntegradorDbContext())
                                {
                                    HubClientController.CadastrarDispositivo(dbcontext.Dispositivo.FirstOrDefault(y => y.id_local == x.id_local));
                                }
                            }
                        });
                    });
                }

                if (dispositivos.Any() && mostraTelaEscrita)
                {
                    // The status window is for the most recently inserted or updated device,
                    // ranked by the later of its two dates. Max skips nulls, so a device inserted
                    // at t1 and updated at t3 ranks by t3.
                    var d = dispositivos.OrderByDescending(x => new DateTime?[] { x.dt_insert, x.dt_update }.Max()).FirstOrDefault();
                    AbrirTelaStatus(d.id_local);
                }

                // If any loaded device is a QR code, the print dialog opens modally for the first
                // one, wired to ImprimirVisitante.
                if (dispositivos.Any(x => x.tipo_id == (int)TipoDispositivo.QR_CODE))
                {
                    var winQr = new NovoQrJanela(dispositivos.FirstOrDefault(x => x.tipo_id == (int)TipoDispositivo.QR_CODE)
                        .id_local);
                    winQr.ucCadastroQr.Imprimir += ImprimirVisitante;
                    winQr.Owner = Window.GetWindow(this);
                    winQr.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Shows the status window, non-modally, only when the repository returns status rows for
        /// this device. Errors are only logged.
        /// </summary>
        public async void AbrirTelaStatus(int dispositivoIdLocal)
        {
            try
            {
                Console.WriteLine("Passou aqui");
                using (IntegradorDbContext dbContext = new IntegradorDbContext())
                {
                    var dispositivoModuloRepository = new DispositivoModuloRepository(dbContext);
                    var verificar = dispositivoModuloRepository.BuscarStatusDispositivoModulo(dispositivoIdLocal, dbContext, GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI, null);
                    if (verificar.Any())
                    {
                        var winStatus = new DetalheErroDispositivo(dispositivoIdLocal, false);
                        winStatus.Owner = Window.GetWindow(this);
                        winStatus.Show();
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.AddLogExcecao(null, "Erro ao abrir tela de status do visitante", e, DateTime.Now, loge: false);
            }
        }

        public bool ValidarCamposCadastroNovoDisp()
        {
            // A validity on a day before today is rejected in every mode, not only when inserting.
            if (GetDtValidade() != null && GetDtValidade().Value < DateTime.Today)
            {
                MessageBoxPersonalizada.Show(Window.GetWindow(this), "Validade anterior ao horário atual. Por favor, selecione uma data valida.", "Erro", "error", "OK");
                return false;
            }

            // Outside insert mode, only the date check applies.
            if (_mode != ModeScreen.Insert)
                return true;

            int.TryParse(cbTipoEntrada.SelectedValue?.ToString(), out int metodoEntrada);
            int.TryParse(cbTipoDispositivo.SelectedValue?.ToString(), out int tipo);

            // Both combos blank, or only an entry method chosen, pass validation.
            // SalvarDispositivoNovo then stops on these cases without a message.
            if (cbTipoEntrada?.SelectedValue == null && cbTipoDispositivo?.SelectedValue == null)
                return true;

            if (cbTipoEntrada?.SelectedValue != null && cbTipoDispositivo?.SelectedValue == null)
                return true;

            // A blank serial stops card and tag saves by painting a reddish border, without a
            // message box.
            if (string.IsNullOrWhiteSpace(tbSerial.Text))
            {
                if (tipo == (int)TipoDispositivo.CARTAO || tipo == (int)TipoDispositivo.TAG_PASSIVA)
                {
                    bdSerial.BorderThickness = new Thickness(2);
                    bdSerial.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FC6868"));
                    return false;
                }
            }

            // A plate made only of spaces and dashes fails, and the host shows its plate error.
            // The cast expects the host to be a NovoVisitante.
            if (tipo == (int)TipoDispositivo.PLACA &&
                string.IsNullOrEmpty(tbSerial.Text.Replace(" ", "").Replace("-", "")))
            {
                (Window.GetWindow(this) as NovoVisitante).MostrarMensagemErroPlaca();
                return false;
            }

            if (tipo == (int)TipoDispositivo.FACIAL &&
                GlobalVariables.FACIAL_ATIVO == false)
            {
                MessageBoxPersonalizada.Show(Window.GetWindow(this),
                    $"Não existe nenhum leitor de facial cadastrado em seu condomínio, cadastre um outro tipo de credencial",
                    "Credencial não disponível", "error", "OK");
                return false;
            }

            // The converted serial is computed only when both manufacturers and an entry method
            // are known and the type is not QR. Otherwise the checks below are skipped and
            // validation passes.
            string serialFinal = null;

            if (equipamentoFabricante != null && cadastradoraFabricante != null && metodoEntrada != 0 && tipo != (int)TipoDispositivo.QR_CODE)
                serialFinal = Integrador.Utility.Dispositivo.GetSerial((TipoDispositivo)(byte)tipo, GetSerial(),
                        equipamentoFabricante.Value, cadastradoraFabricante.Value,
                        (MetodoEntradaDispositivo)metodoEntrada);

            if (!string.IsNullOrWhiteSpace(serialFinal))
            {
                if (tipo == 0)
                {
                    MessageBoxPersonalizada.Show(Window.GetWindow(this),
                        "Selecione o tipo do dispositivo", "Não foi possível salvar", "error", "OK");
                    return false;
                }
                if (serialFinal == null || string.IsNullOrWhiteSpace(serialFinal))
                {
                    MessageBoxPersonalizada.Show(Window.GetWindow(this),
                        "Informe o serial (número) do dispositivo", "Não foi possível salvar", "error", "OK");
                    return false;
                }

                // A remote control also needs its counter filled in.
                if (tipo == (int)TipoDispositivo.CONTROLE &&
                    string.IsNullOrWhiteSpace(tbContador.Text))
                {
                    MessageBoxPersonalizada.Show(Window.GetWindow(this),
                        "Informe o contador do dispositivo", "Não foi possível salvar", "error", "OK");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the serial text used for conversion, uppercased. Card and tag text is returned
        /// only when Util.ValidarSerial accepts it, and ValidarSerial receives the text box by ref.
        /// Remote control and plate text is returned as is. Every other type gets "". For example,
        /// a card typed "ab12" that passes validation returns "AB12".
        /// </summary>
        private string GetSerial()
        {
            // The device-type combo must have a selected value here, because ToString is called on
            // it directly.
            int.TryParse(cbTipoDispositivo.SelectedValue.ToString(), out int tipo);
            switch (tipo)
            {
                case (int)TipoDispositivo.CONTROLE:
                    return tbSerial.Text.ToUpper();
                case (int)TipoDispositivo.CARTAO:
                    if (Util.ValidarSerial(tbSerial.Text.ToUpper(), ref tbSerial))
                        return tbSerial.Text.ToUpper();
                    else
                        return "";
                case (int)TipoDispositivo.TAG_PASSIVA:
                    if (Util.ValidarSerial(tbSerial.Text.ToUpper(), ref tbSerial))
                        return tbSerial.Text.ToUpper();
                    else
                        return "";
                case (int)TipoDispositivo.PLACA:
                    return tbSerial.Text.ToUpper();
                default:
                    return "";
            }
        }
    }
}
