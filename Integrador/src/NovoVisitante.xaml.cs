/*
 * A form window for creating or editing a visitor record. The constructor opens one database
 * context and fills the picker lists. It reads the required and disabled field settings from the
 * database. It then loads either a visitor or an access authorization, chosen by the ids and type
 * it is given, and ends with the shared interface setup. Fields that are not required have their
 * text-box bindings rebuilt without validation, and fields listed as disabled are greyed out. The
 * constructor must read the field settings before the disabled-field pass, because that pass reads
 * the list the settings step fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Threading;
using Integrador.Model;
using Integrador.Properties;
using Integrador.Utility;
using Integrador.View;
using Integrador.View.Control;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Enumeration;
using Dispositivo = MiveMex.DB.Model.Dispositivo;
using MessageBox = System.Windows.MessageBox;
using Visitante = MiveMex.DB.Model.Visitante;

namespace Integrador
{
    /// <summary>
    /// Interação lógica para NovoVisitante.xaml
    /// </summary>
    public partial class NovoVisitante : Window
    {
        /// <summary>
        /// The constructor fills at most one of these two, by which local id it receives; the other
        /// stays null.
        /// </summary>
        public Visitante Visitante { get; set; }
        public VisitanteTipo TipoVisitante { get; set; }
        public AutorizacaoAcesso Autorizacao { get; set; }
        public Ocorrencia Ocorrencia { get; set; }
        public Dispositivo Dispositivo { get; set; }
        public List<Dispositivo> ListDispositivo { get; set; }
        private IEnumerable<EventoForm> listEventos { get; set; }
        private NovaBioJanela novaBioJanela = new NovaBioJanela();
        private string serialAntigo = "";

        private Control[] controlsValidation;

        private EquipamentoFabricante? equipamentoFabricante;

        private EquipamentoFabricante? cadastradoraFabricante;

        private List<VisitanteHelper.BuscaDestinoItem> listaBuscaDestino;

        public VisitanteHelper.BuscaDestinoItem destinoSelecionado;

        private NovaFoto novaFoto;

        private FotoGrande fotoGrande;

        public List<int> listModulosIdsExtras = new List<int>();

        private ContextMenu cmAcoes;

        public string caminhoNovaFoto;

        /// <summary>
        /// Raw pipe-separated field settings for the first condominium row, kept as an empty string
        /// when the column is null, so the splits below never see null.
        /// </summary>
        private string campos;

        /// <summary>
        /// Entries from the settings string that contain '*', meaning required.
        /// </summary>
        private IEnumerable<string> camposObrigatorios;

        /// <summary>
        /// Entries that contain the character '0' anywhere. One entry such as "email*0" lands in
        /// both this list and the required list.
        /// </summary>
        private IEnumerable<string> camposDesabilitados;

        private bool edicaoBiometria;

        private bool documentoAlterado;

        private List<Tuple<string?, string?>> listaTipoDocumento = new List<Tuple<string?, string?>>();

        /// <summary>
        /// True only when neither a visitor id nor an authorization id was passed, meaning a blank
        /// new record.
        /// </summary>
        private bool novoGeral = false;

        private int tipoVisitante;

        private string listaDocumentosPermitidos;

        private DispatcherTimer timerPopUp;

        private List<Tuple<string, string, string>> estadoOriginalFormulario;

        private string fotoRegistradaNoLog;

        public event VisitanteCadastrado VisitanteCadastrado;

        /// <summary>
        /// With no ids, the form opens empty. The tipo argument decides between the two branches
        /// when both ids are given.
        /// </summary>
        public NovoVisitante(int? visitanteIdLocal = null, int? autAcessoIdLocal = null, string nomePesquisa = null, int? tipo = null)
        {
            InitializeComponent();
            Loaded += NovoVisitante_Loaded;

            timerPopUp = new DispatcherTimer();
            timerPopUp.Tick += TimerPopUp_Tick;

            using (var dbContext = new IntegradorDbContext())
            {
                novoGeral = !visitanteIdLocal.HasValue && !autAcessoIdLocal.HasValue;

                CloseButton.Click += (s, e) => Close();

                Utility.Combo.CarregarComboCondominio(ref cbCondominio);
                // The condominium picker is shown only when the global list has at least one id.
                // It is preselected only if a condominium is already chosen globally.
                if (GlobalVariables.LISTA_CONDOMINIO_ID?.Any() == true)
                {
                    spCondominio.Visibility = Visibility.Visible;

                    if (GlobalVariables.CONDOMINIO_SELECIONADO.HasValue)
                        cbCondominio.SelectedValue = GlobalVariables.CONDOMINIO_SELECIONADO;
                }

                CarregarCbTipoDocumento();
                Utility.Combo.CarregarComboEstados(ref cbEstado);
                Utility.Combo.CarregarComboEstados(ref cbEstadoEnd);
                Utility.Combo.carregarComboPaises(ref cbPais);
                Utility.Combo.CarregarTipoVisitante(ref cbTipoVisitante);
                // This must run before VerificaDesabilitados, which enumerates camposDesabilitados
                // and would fail on the still-null field.
                CarregarCamposObrigatorios(dbContext);
                tbPlaca.Mask = "LLL-0&00";
                VerificaDesabilitados();

                // The schedule area stays hidden unless the logged user's level grants "CON" on
                // "VDS.ITG_GRADEHORARIO".
                if (Integrador.Utility.Util.VerificarPermissao(GlobalVariables.PessoaLogada?.nivel, "VDS.ITG_GRADEHORARIO", "CON"))
                    fundoHorariosH.Visibility = Visibility.Visible;

                // Example: visitanteIdLocal = 5 and tipo = null takes this branch. If both ids are
                // given and tipo equals TIPO_AUTORIZACAO, this test fails and the authorization
                // branch below runs.
                if ((!tipo.HasValue || tipo != GlobalVariables.TIPO_AUTORIZACAO) && visitanteIdLocal.HasValue)
                {
                    titulo.Text = "Visitante";
                    Visitante = dbContext.Visitante.FirstOrDefault(x => x.id_local == visitanteIdLocal);

                    if (Visitante != null)
                        credencialControl.SetOrigem(Visitante, Autorizacao);

                    // A visitor with no document state gets the configured default state before
                    // the form is loaded from it.
                    if (Visitante.documento_uf_id == null && !string.IsNullOrWhiteSpace(GlobalVariables.UF_PADRAO))
                    {
                        Visitante.documento_uf_id = GlobalVariables.UF_PADRAO;
                    }

                    Utility.Combo.CarregarTipoVisitante(ref cbTipoVisitante, selecionado: Visitante.visitante_tipo_id);
                    CarregarVisitante();
                }
                else if ((!tipo.HasValue || tipo == GlobalVariables.TIPO_AUTORIZACAO) && autAcessoIdLocal.HasValue)
                {
                    Autorizacao = dbContext.AutorizacaoAcesso.FirstOrDefault(x => x.id_local == autAcessoIdLocal);

                    if (Autorizacao != null)
                        credencialControl.SetOrigem(Visitante, Autorizacao);

                    Utility.Combo.CarregarTipoVisitante(ref cbTipoVisitante, selecionado: Autorizacao.visitante_tipo_id);
                    CarregarAutorizacaoAcesso();
                }
                else if (GlobalVariables.DocumentoTipo != null)
                    cbTipoDocumento.SelectedValue = GlobalVariables.DocumentoTipo.ToLower();

                // Runs on every path, with the search name passed through unchanged, possibly
                // null.
                GerenciarInteracoesNaInterfaceDoUsuario(nomePesquisa);
            }
        }

        /// <summary>
        /// The timer's Tick handler is removed so the timer stops calling back into this closed
        /// window. The popup is forced shut so it does not stay on screen.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            credencialControl?.Cleanup();
            timerPopUp.Stop();
            timerPopUp.Tick -= TimerPopUp_Tick;
            PopInfo.IsOpen = false;

            base.OnClosed(e);
        }

        private void CarregarCamposObrigatorios(IntegradorDbContext dbContext)
        {
            // Only the first condominium row is read, whichever the query returns first.
            campos = dbContext.Condominio.FirstOrDefault().campos_obrigatorios_visitante;

            if (campos == null)
                campos = "";

            // Example: "nome*|empresa0|anotacao*" gives required {"nome*", "anotacao*"} and
            // disabled {"empresa0"}. Field keys are matched later by substring.
            camposObrigatorios = campos.Split('|').Where(x => x.Contains("*"));
            camposDesabilitados = campos.Split('|').Where(x => x.Contains("0"));

            // For each of these three fields, a required field gets an asterisk added to its
            // label. An optional one has its binding replaced so its validation no longer applies.
            if (camposObrigatorios.Any(x => x.Contains("anotacao")))
                labelAnotacaoPortaria.Text = $"Anotações *";
            else
                RemoverValidationAnotacoes();

            if (camposObrigatorios.Any(x => x.Contains("observacao")))
                labelObservacaoMorador.Text = $"Observações *";
            else
                RemoverValidationObservacoes();

            if (camposObrigatorios.Any(x => x.Contains("autorizado_por")))
                labelAutorizadoPor.Text = $"Autorizado por *";
            else
                RemoverValidacaoAutorizadoPor();

        }

        /// <summary>
        /// Returns a single placement at the target's top-left corner (0,0), with no preferred axis
        /// for the popup to shift along.
        /// </summary>
        CustomPopupPlacement[] OnCustomPopupPlacementCallback(Size popupSize, Size targetSize, Point offset)
        {
            var p1 = new CustomPopupPlacement(new Point(0, 0), PopupPrimaryAxis.None);
            return new CustomPopupPlacement[] { p1 };
        }

        /// <summary>
        /// Sets the credential expiry date with a fixed priority: the authorization end date first,
        /// then the newest stored device's end date, then the default from VisitanteHelper.
        /// </summary>
        private void TratarTipoSelecionado(int tipo_id)
        {
            // The message is shown, but the method does not return, so the expiry date is still
            // set below.
            if (!GlobalVariables.FACIAL_ATIVO && tipo_id == 11)
            {
                TratarMensagemCadastro(new VisitanteHelper.MensagemFormularioVisitante()
                {
                    Mensagem = "Credencial facial não configurada para cadastro"
                });
            }

            // Once an authorization end date exists, the database is never queried.
            if (Autorizacao?.dt_fim != null) {
                credencialControl.SetDtValidade(Autorizacao.dt_fim.Value);
                return;
            }

            
            using (var dbContext = new IntegradorDbContext())
            {
                var dispositivos = credencialControl.GetDispositivosDb(dbContext);

                // Device dates are reused only while the visitor's last visit is not marked
                // finished. A null visitor also passes this test.
                if (dispositivos.Any() && Visitante?.ult_visita_finalizada != true)
                {
                    // Each device is ranked by the later of its insert and update dates. For
                    // example, A (insert 1, update 10) beats B (insert 5, update 6), so A's dt_fim
                    // is used.
                    credencialControl.SetDtValidade(dispositivos.OrderByDescending(x => new[] {x.dt_insert, x.dt_update}.Max()).FirstOrDefault().dt_fim);
                    return;
                }
                VisitanteHelper.DefinirValidade((Style)FindResource("tbStyleDisable"), ref credencialControl.dtValidade, TipoVisitante);
            }

        }

        /// <summary>
        /// Rebuilds the Text binding by copying only the listed properties. ValidationRules and any
        /// unlisted setting return to Binding defaults, which removes validation declared on the
        /// original. The text box must already have a Binding on Text, or oldBinding is null.
        /// </summary>
        private void RemoverValidationAnotacoes()
        {
            var oldBinding = BindingOperations.GetBinding(tbAnotacaoPortaria, TextBox.TextProperty);
            var newBinding = new Binding()
            {
                Path = oldBinding.Path,
                Source = oldBinding.Source,
                Converter = oldBinding.Converter,
                ConverterParameter = oldBinding.ConverterParameter,
                Mode = oldBinding.Mode,
                NotifyOnSourceUpdated = oldBinding.NotifyOnSourceUpdated,
                NotifyOnTargetUpdated = oldBinding.NotifyOnTargetUpdated,
                NotifyOnValidationError = oldBinding.NotifyOnValidationError,
                StringFormat = oldBinding.StringFormat,
                ValidatesOnDataErrors = oldBinding.ValidatesOnDataErrors,
                ValidatesOnExceptions = oldBinding.ValidatesOnExceptions,
            };
            tbAnotacaoPortaria.SetBinding(TextBox.TextProperty, newBinding);
        }

        /// <summary>
        /// Same rebuild as above, applied to the observations text box.
        /// </summary>
        private void RemoverValidationObservacoes()
        {
            var oldBinding = BindingOperations.GetBinding(tbObservacaoMorador, TextBox.TextProperty);
            var newBinding = new Binding()
            {
                Path = oldBinding.Path,
                Source = oldBinding.Source,
                Converter = oldBinding.Converter,
                ConverterParameter = oldBinding.ConverterParameter,
                Mode = oldBinding.Mode,
                NotifyOnSourceUpdated = oldBinding.NotifyOnSourceUpdated,
                NotifyOnTargetUpdated = oldBinding.NotifyOnTargetUpdated,
                NotifyOnValidationError = oldBinding.NotifyOnValidationError,
                StringFormat = oldBinding.StringFormat,
                ValidatesOnDataErrors = oldBinding.ValidatesOnDataErrors,
                ValidatesOnExceptions = oldBinding.ValidatesOnExceptions,
            };
            tbObservacaoMorador.SetBinding(TextBox.TextProperty, newBinding);
        }

        /// <summary>
        /// Same rebuild as above, applied to the "authorized by" text box.
        /// </summary>
        private void RemoverValidacaoAutorizadoPor()
        {
            var oldBinding = BindingOperations.GetBinding(tbAutorizadoPor, TextBox.TextProperty);
            var newBinding = new Binding()
            {
                Path = oldBinding.Path,
                Source = oldBinding.Source,
                Converter = oldBinding.Converter,
                ConverterParameter = oldBinding.ConverterParameter,
                Mode = oldBinding.Mode,
                NotifyOnSourceUpdated = oldBinding.NotifyOnSourceUpdated,
                NotifyOnTargetUpdated = oldBinding.NotifyOnTargetUpdated,
                NotifyOnValidationError = oldBinding.NotifyOnValidationError,
                StringFormat = oldBinding.StringFormat,
                ValidatesOnDataErrors = oldBinding.ValidatesOnDataErrors,
                ValidatesOnExceptions = oldBinding.ValidatesOnExceptions,
            };
            tbAutorizadoPor.SetBinding(TextBox.TextProperty, newBinding);
        }

        /// <summary>
        /// Disables and restyles each field whose key appears as a substring of any disabled entry;
        /// for example, "placa0" disables tbPlaca. It never re-enables a field, and
        /// camposDesabilitados must be loaded first.
        /// </summary>
        public void VerificaDesabilitados()
        {
            if (camposDesabilitados.Any(x => x.Contains("empresa")))
            {
                tbEmpresa.IsEnabled = false;
                tbEmpresa.Style = (Style)FindResource("tbStyleDisable");
            }
            if (camposDesabilitados.Any(x => x.Contains("telefone")))
            {
                tbTelefone.IsEnabled = false;
                tbTelefone.Style = (Style)FindResource("tbStyleDisable");
            }
            if (camposDesabilitados.Any(x => x.Contains("email")))
            {
                tbEmail.IsEnabled = false;
                tbEmail.Style = (Style)FindResource("tbStyleDisable");
            }
            if (camposDesabilitados.Any(x => x.Contains("anotacao")))
            {
                tbAnotacaoPortaria.IsEnabled = false;
                tbAnotacaoPortaria.Style = (Style)FindResource("tbStyleDisable");
            }
            if (camposDesabilitados.Any(x => x.Contains("marca")))
            {
                tbMarcaModelo.IsEnabled = false;
                tbMarcaModelo.Style = (Style)FindResource("tbStyleDisable");
            }
            if (camposDesabilitados.Any(x => x.Contains("placa")))
            {
                tbPlaca.IsEnabled = false;
                tbPlaca.Style = (Style)FindResource("tbStyleDisable");
            }
            if (camposDesabilitados.Any(x => x.Contains("cor")))
            {
                tbVeiculoCor.IsEnabled = false;
                tbVeiculoCor.Style = (Style)FindResource("tbStyleDisable");
            }
        }
    }
}
