/*
 * Gate registration form for one visitor visit: fills its fields from a visitor, an access
 * authorization, a device or an existing visit, then saves them to the local database. Destination
 * search is debounced by a timer, and the chosen item goes in itemSelecionado. Salvar validates
 * the form, finds or creates the visitor, links a credential through SalvarDispositivo, and opens
 * a visit record through CriarOcorrenciaVisitante. Every changed row gets sincronizado = false. In
 * exit mode it first closes the open visit. The shared properties Visitante, Dispositivo and
 * Ocorrencia feed the optional QR printing, which can also fire an output relay on a gate or
 * turnstile module.
 */
using MiveMex.Controller;
using MiveMex.Controller.Impressora;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Model.Modulo;
using MiveMex.Support;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using MiveMex.Enumeration;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;
using MiveMex.Controls;
using MiveMex.Model;
using MiveMex.Model.Support;
using Timer = System.Timers.Timer;

namespace MiveMex.View
{
    /// <summary>
    /// Raised with the saved visitor, or with null after an exit or a deletion.
    /// </summary>
    public delegate void VisitanteCadastrado(Visitante visitante);

    public partial class CadastroVisitante : Form
    {
        #region Attr

        public int IdDestino { get; set; }
        public string NomeDestino { get; set; }
        public BuscaItem.BuscaTipo TipoDestino { get; set; }
        /// <summary>
        /// The visitor being edited, or null for a new registration. It decides whether
        /// carregarDados fills the fields and shows btExcluir. After a successful Salvar it holds
        /// the saved entity.
        /// </summary>
        public Visitante Visitante { get; set; }
        /// <summary>
        /// When set, Salvar writes the saved visitor's ids back into this authorization's database
        /// row.
        /// </summary>
        public AutorizacaoAcesso Autorizacao { get; set; }
        /// <summary>
        /// The visit record. The constructors and ConfigurarDadosTipoRegistro set it to an open
        /// visit so exit can be registered. Salvar replaces it with the visit it creates. Printing
        /// refuses to run while it is null.
        /// </summary>
        public Ocorrencia Ocorrencia { get; set; }
        /// <summary>
        /// The credential the form was opened with. SalvarDispositivo reloads it by id_local and
        /// updates it instead of creating a new one.
        /// </summary>
        public Dispositivo Dispositivo { get; set; }
        /// <summary>
        /// The first entry is blank, so index 0 means "no state". Because this list is cbEstado's
        /// data source, a sigla's position in it is also its combo index.
        /// </summary>
        private List<Estado> listaEstados;
        /// <summary>
        /// True while IsValid walks focus through the controls. Each Leave and selection change
        /// during that walk would otherwise run the document lookup and overwrite the fields.
        /// </summary>
        private bool isValidating;
        /// <summary>
        /// Capture returned by BiometriaCadastro. It lets SalvarDispositivo save a credential even
        /// when no serial was typed.
        /// </summary>
        private IBiometria biometria = null;
        /// <summary>
        /// Set only in Load. Device-type changes made while a constructor fills the form therefore
        /// do not open the capture dialog.
        /// </summary>
        private bool formCarregado = false;
        /// <summary>
        /// True only when an open, unfinished visit was found. Salvar then closes every open visit
        /// of that visitor before anything else.
        /// </summary>
        private bool registrarSaida = false;
        /// <summary>
        /// Static, so shared by every instance of the form. Together with the next field it
        /// suppresses a second opening for the same authorization within 30 seconds.
        /// </summary>
        private static int? ultimaAutorizacaoIdLocal = null;
        private static DateTime? ultimaAberturaAutorizacao = null;
        /// <summary>
        /// Results of the last destination search, in the same order as the rows added to
        /// lcDestino. A row index can therefore be used directly as a list index.
        /// </summary>
        private List<BuscaDestinoItem> listaBuscaDestino;
        /// <summary>
        /// Chosen destination. tbDestino_Validating requires it, and Salvar reads its unidade, tipo
        /// and id to build the visit.
        /// </summary>
        private BuscaDestinoItem itemSelecionado;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread. That is why BuscarDestino
        /// marshals itself onto the UI thread.
        /// </summary>
        private Timer timerBusca = new Timer();

        #endregion

        #region Events

        /// <summary>
        /// Subscribers run before the form closes, and before the print prompt when saving.
        /// </summary>
        public event VisitanteCadastrado VisitanteCadastrado;

        #endregion

        #region Contrutor 

        /// <summary>
        /// New registration: Visitante is null, so carregarDados only fills the combos.
        /// </summary>
        public CadastroVisitante()
        {
            InitializeComponent();
            carregarDados();
            fcFotoVisitante.CarregarCameras();
            VincularBiometria();
            CarregarTimer();
        }

        /// <summary>
        /// Visitante is copied before carregarDados so the fields are filled from it. The three
        /// destination properties are only stored.
        /// </summary>
        public CadastroVisitante(BuscaItem buscaItem)
        {
            InitializeComponent();

			IdDestino = buscaItem.Id;
			NomeDestino = buscaItem.Nome;
			TipoDestino = buscaItem.Tipo;
			Visitante = buscaItem.Visitante;

            carregarDados();
            fcFotoVisitante.CarregarCameras();
            VincularBiometria();
            CarregarTimer();
        }
        
        public CadastroVisitante(Visitante visitante)
        {
            InitializeComponent();
            Visitante = visitante;

            carregarDados();
            fcFotoVisitante.CarregarCameras();
            VincularBiometria();
            CarregarTimer();
        }

        /// <summary>
        /// The first carregarDados runs before Visitante is assigned, so it only binds the combos.
        /// When a visitor is passed, the second call fills the fields from it. Otherwise the
        /// authorization supplies name, document, note and end date, which assumes dt_fim has a
        /// value. The date format is set so the chosen date becomes visible, since " " hides it.
        /// </summary>
        public CadastroVisitante(AutorizacaoAcesso autorizacao, Visitante visitante = null)
        {
            InitializeComponent();
			carregarDados();

			Autorizacao = autorizacao;
            Visitante = visitante;
            if (visitante == null)
            {
                tbNome.Text = autorizacao.nome;
                tbDocumento.Text = autorizacao.documento;
                tbObservacaoMorador.Text = autorizacao.observacao;
                dtpValidadeData.Value = autorizacao.dt_fim.Value;
                dtpValidadeData.CustomFormat = "dd/MM/yyyy";
            }
            else
            {
                carregarDados();
            }

			// The authorization's unit overrides any destination derived from the visitor's
			// history. TextChanged is detached while the text is set so no search starts. The unit
			// is then preselected as a UNIDADE destination.
			using (IntegradorDbContext dbContext = new IntegradorDbContext())
			{
				var unidade = dbContext.Unidade.FirstOrDefault(x => x.unidade == autorizacao.unidade_id);

				if (unidade != null)
				{
					tbDestino.TextChanged -= tbDestino_TextChanged;
					tbDestino.Text = unidade.nome + " - " + unidade.bloco.nome;
					tbDestino.TextChanged += tbDestino_TextChanged;

					itemSelecionado = new BuscaDestinoItem()
					{
						id = autorizacao.unidade_id.GetValueOrDefault(),
						nome = unidade.nome + " - " + unidade.bloco.nome,
						tipo = BuscaItem.BuscaTipo.UNIDADE,
						unidade = unidade.unidade,
						unidadeStatus = unidade.status
					};
					lblUnidadeStatus.Text = EnumDescription.GetDescription(unidade.status);
				}
			}

			// Runs after Visitante is known so an open visit of that visitor can enable the exit
			// button.
			ConfigurarDadosTipoRegistro();
            fcFotoVisitante.CarregarCameras();
            VincularBiometria();
            CarregarTimer();
        }

        /// <summary>
        /// Example: the constructor opens with authorization 5, then opens again with 5 twenty
        /// seconds later; the window of 30 s has not passed, so it logs and closes before the
        /// controls are built. Thirty-one seconds after the first opening, the guard passes and the
        /// time is renewed. A null id is never blocked, because the first condition needs a stored
        /// id.
        /// </summary>
        public CadastroVisitante(int? autorizacao_id_local, int? dispositivo_id_local, int? visitante_id_local = null)
        {
            if (ultimaAutorizacaoIdLocal != null && ultimaAberturaAutorizacao != null && ultimaAutorizacaoIdLocal == autorizacao_id_local)
            {
                if (ultimaAberturaAutorizacao.Value.AddSeconds(30) > DateTime.Now)
                {
                    LogManager.Add(null, LogTipo.INFORMACAO, "Tentativa de abertura consecutiva de cadastro de visitante com autorização de acesso");
                    Close();
                    return;
                }
            }

			// Recorded before the form is built, so each opening that passes restarts the
			// 30-second window.
			ultimaAutorizacaoIdLocal = autorizacao_id_local;
            ultimaAberturaAutorizacao = DateTime.Now;
            InitializeComponent();
			carregarDados();

			AutorizacaoAcesso autorizacao;
			Dispositivo dispositivo;
			Visitante visitante;
			// All three records are read in one context. An id that matches nothing leaves that
			// variable null. A null visitor sends the form down the authorization-filled branch.
			using (IntegradorDbContext dbContext = new IntegradorDbContext())
			{
				autorizacao = dbContext.AutorizacaoAcesso.FirstOrDefault(x => x.id_local == autorizacao_id_local);
				dispositivo = dbContext.Dispositivo.FirstOrDefault(x => x.id_local == dispositivo_id_local);
				visitante = dbContext.Visitante.FirstOrDefault(x => x.id_local == visitante_id_local);
			}
            Autorizacao = autorizacao;
            Dispositivo = dispositivo;
            Visitante = visitante;
			if (visitante == null)
            {
                tbNome.Text = autorizacao.nome;
                tbDocumento.Text = autorizacao.documento;
                tbObservacaoMorador.Text = autorizacao.observacao;
                dtpValidadeData.Value = autorizacao.dt_fim.Value;
                dtpValidadeData.CustomFormat = "dd/MM/yyyy";
            }
            else
            {
				carregarDados();
            }

			using (IntegradorDbContext dbContext = new IntegradorDbContext())
			{
				var unidade = dbContext.Unidade.FirstOrDefault(x => x.unidade == autorizacao.unidade_id);

				if (unidade != null)
				{
					tbDestino.TextChanged -= tbDestino_TextChanged;
					tbDestino.Text = unidade.nome + " - " + unidade.bloco.nome;
					tbDestino.TextChanged += tbDestino_TextChanged;

					itemSelecionado = new BuscaDestinoItem()
					{
						id = autorizacao.unidade_id.GetValueOrDefault(),
						nome = unidade.nome + " - " + unidade.bloco.nome,
						tipo = BuscaItem.BuscaTipo.UNIDADE,
						unidade = unidade.unidade,
						unidadeStatus = unidade.status
					};
					lblUnidadeStatus.Text = EnumDescription.GetDescription(unidade.status);
				}
			}

			// Loaded after the destination so the validity shown depends on the device's linked
			// visitor having an open visit.
			CaregarDadosDispositivo(dispositivo);

            ConfigurarDadosTipoRegistro();
            fcFotoVisitante.CarregarCameras();
            VincularBiometria();
            CarregarTimer();
        }
        
        /// <summary>
        /// Device-driven opening. carregarDados fills the visitor, CaregarDadosDispositivo fills
        /// the credential, and focus starts on the register button.
        /// </summary>
        public CadastroVisitante(Visitante visitante, Dispositivo dispositivo)
        {
            InitializeComponent();
            Visitante = visitante;
            Dispositivo = dispositivo;

            carregarDados(dispositivo);
            CaregarDadosDispositivo(dispositivo);
            ConfigurarDadosTipoRegistro();
            btRegistrarAcesso.Select();
            fcFotoVisitante.CarregarCameras();
            VincularBiometria();
            CarregarTimer();
        }

        /// <summary>
        /// Ocorrencia is set before carregarDados, so the destination comes from this visit's unit.
        /// Passing the visit skips the database lookup in ConfigurarDadosTipoRegistro.
        /// </summary>
        public CadastroVisitante(Visitante visitante, Dispositivo dispositivo, Ocorrencia ocorrencia)
        {
            InitializeComponent();
            Visitante = visitante;
            Dispositivo = dispositivo;
            Ocorrencia = ocorrencia;

            carregarDados(dispositivo);
            CaregarDadosDispositivo(dispositivo);
            ConfigurarDadosTipoRegistro(ocorrencia);
            btRegistrarAcesso.Select();
            fcFotoVisitante.CarregarCameras();
            VincularBiometria();
            CarregarTimer();
        }

        #endregion

        #region Timer

        /// <summary>
        /// AutoReset is true, but OnTimedEvent disables the timer on its first tick. Each pause in
        /// typing therefore yields a single search 700 ms later. The timer is stopped and disposed
        /// when the form closes.
        /// </summary>
        private void CarregarTimer()
        {
            timerBusca.Interval = 700;
            timerBusca.Elapsed += OnTimedEvent;
            timerBusca.AutoReset = true;
            FormClosed += (s, args) => { timerBusca.Stop(); timerBusca.Dispose(); };
        }

        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            // Disabled first so the timer cannot tick again while the search is running.
            timerBusca.Enabled = false;
            BuscarDestino();
        }

        #endregion

        #region Events buttons

        /// <summary>
        /// Hooks the capture button that lives inside dcDispositivo, so the form opens the capture
        /// dialog itself.
        /// </summary>
        private void VincularBiometria()
        {
            dcDispositivo.btVincularBiometria.Click += btVincularBiometria_Click;
        }

        public void btVincularBiometria_Click(object sender, EventArgs e)
        {
            // The capture button always requests the FACIAL type, whatever type is selected in the
            // control.
            AbrirCadastroDispositivo((int)Enumeration.TipoDispositivo.FACIAL);
        }

        #endregion

        /// <summary>
        /// With no visit given, it looks up the visitor's open visit. Exit is enabled only for a
        /// visit that is not finalized, and that visit becomes Ocorrencia. In the disabled case
        /// Ocorrencia keeps whatever it held before.
        /// </summary>
        private void ConfigurarDadosTipoRegistro(Ocorrencia ocorrencia = null)
        {
            if(ocorrencia == null && Visitante != null)
            {
				using (IntegradorDbContext dbContext = new IntegradorDbContext())
				{
					ocorrencia = OcorrenciaController.GetOcorrenciaAbertaVisitante(Visitante.id_local);
				}
            }

            if(ocorrencia == null || ocorrencia.finalizada == true)
            {
                registrarSaida = false;
                btRegistrarSaida.Enabled = false;
            }
            else
            {
                Ocorrencia = ocorrencia;
                registrarSaida = true;
                btRegistrarSaida.Enabled = true;
            }
        }

        /// <summary>
        /// Reuses an open form for another visitor and device. Ocorrencia is cleared first so the
        /// destination is derived again from history and the open-visit lookup runs afresh.
        /// </summary>
        public void ReiniciarForm(Visitante visitante, Dispositivo dispositivo)
        {
            Visitante = visitante;
            Dispositivo = dispositivo;
            Ocorrencia = null;
            carregarDados(dispositivo);
            CaregarDadosDispositivo(dispositivo);
            ConfigurarDadosTipoRegistro();
        }

        private void carregarDados(Dispositivo dispositivo = null)
        {
            // The combos are rebound on every call, which resets their selections before the
            // visitor's values are applied.
            CarregarComboEstados();
            CarregarTipoDocumento();
            Combo.CarregarTipoVisitante(ref cbTipo);

            if (Visitante != null)
            {
				using (IntegradorDbContext dbContext = new IntegradorDbContext())
				{
					int unidadeId;

					// Destination priority: the current visit's unit, then the unit of the
					// visitor's most recent visit, then ultima_visita_unidade_id. A result of 0
					// means none was found.
					if (Ocorrencia != null)
					{
						unidadeId = Ocorrencia.unidade_id.GetValueOrDefault();
					}
					else
					{
						// Visits are ranked by the later of their arrival and exit times. A
						// missing unit on the top visit becomes 0 through GetValueOrDefault, which
						// falls through to the stored last-visit unit.
						unidadeId = dbContext.Ocorrencia
							.Where(x => x.visitante_id_local == Visitante.id_local)
							.OrderByDescending(x => new[] { x.dt_chegada, x.dt_saida }.Max())
							.Select(x => x.unidade_id)
							.FirstOrDefault().GetValueOrDefault();
					}

					if (unidadeId == 0)
					{
						unidadeId = Visitante.ultima_visita_unidade_id.GetValueOrDefault();
					}

					if (unidadeId > 0)
					{
						var unidade = dbContext.Unidade.FirstOrDefault(x => x.unidade == unidadeId);

						if (unidade != null)
						{
							tbDestino.TextChanged -= tbDestino_TextChanged;
							tbDestino.Text = unidade.nome + " - " + unidade.bloco.nome;
							tbDestino.TextChanged += tbDestino_TextChanged;

							itemSelecionado = new BuscaDestinoItem()
							{
								id = unidadeId,
								nome = unidade.nome + " - " + unidade.bloco.nome,
								tipo = BuscaItem.BuscaTipo.UNIDADE,
								unidade = unidade.unidade,
								unidadeStatus = unidade.status
							};
							lblUnidadeStatus.Text = EnumDescription.GetDescription(unidade.status);
						}
					}

					tbNome.Text = Visitante.nome;

					if (Visitante.documento_tipo != null)
					{
						// Setting the type raises SelectedIndexChanged, which resets cbEstado to
						// the default state for RG or to the blank entry otherwise. The state is
						// applied after it for that reason.
						cbTipoDocumento.SelectedValue = Visitante.documento_tipo;
					}
					else
					{
						cbTipoDocumento.SelectedIndex = -1;
					}

					tbDocumento.Text = Visitante.documento;
					// A missing or unknown sigla gives IndexOf -1, which clears the combo
					// selection.
					cbEstado.SelectedIndex = listaEstados.Select(x => x.sigla).ToList().IndexOf(Visitante.documento_uf_id);
					cbTipo.SelectedValue = Visitante.visitante_tipo_id;
					tbEmpresa.Text = Visitante.empresa;
					tbEmail.Text = Visitante.email;
					tbTelefone.Text = Visitante.telefone1;
					tbCelular.Text = Visitante.telefone2;
					// The identifier field shows only the open visit's value. It is blank when
					// there is none.
					Ocorrencia ocorrencia = OcorrenciaController.GetOcorrenciaAbertaVisitante(Visitante.id_local);
					if (ocorrencia != null)
					{
						tbIdentificador.Text = ocorrencia.identificador;
					}
					else
					{
						tbIdentificador.Text = "";
					}

					// A stored photo path that exists on disk is loaded as a file. Anything else
					// is treated as a path relative to URL_VDS.
					if (!String.IsNullOrWhiteSpace(Visitante.foto))
					{
						if (File.Exists(Visitante.foto))
						{
							fcFotoVisitante.setFoto(Visitante.foto);
						}
						else
						{
							fcFotoVisitante.setFoto(GlobalVariables.URL_VDS + Visitante.foto);
						}
					}
					tbAnotacaoPortaria.Text = Visitante.obs_portaria;
					tbObservacaoMorador.Text = Visitante.obs_morador;
					tbMarcaModelo.Text = Visitante.veiculo_marca_modelo;
					tbPlaca.Text = Visitante.veiculo_placa;
					tbVeiculoCor.Text = Visitante.veiculo_cor;
                    // Deletion is offered only for an already saved visitor.
                    btExcluir.Visible = true;
                }
                
            }
        }

        private void CaregarDadosDispositivo(Dispositivo dispositivo)
        {
            // A null device leaves the device fields untouched.
            if (dispositivo == null) return;

            dcDispositivo.TipoDispositivo = (Enumeration.TipoDispositivo)dispositivo.tipo_id;

            // FACIAL and QR_CODE credentials have no counter, so the field is blanked for them.
            if(dispositivo.tipo_id != (byte)Enumeration.TipoDispositivo.FACIAL && dispositivo.tipo_id != (byte)Enumeration.TipoDispositivo.QR_CODE)
                dcDispositivo.Contador = dispositivo.contador;
            else
                dcDispositivo.Contador = "";

            dcDispositivo.Serial = dispositivo.serial;
            // The display serial falls back to the raw serial when it is blank.
            dcDispositivo.SerialExibicao = !string.IsNullOrWhiteSpace(dispositivo.serial_exibicao) ? dispositivo.serial_exibicao : dispositivo.serial;
            dcDispositivo.Edicao = true;

            // A validity is shown only if the device has an end date and its linked visitor still
            // has a visit with no exit that is not finalized. Otherwise both pickers get the " "
            // format, which SalvarDispositivo reads as "no validity chosen".
            if (dispositivo.dt_fim != null)
            {
				using (IntegradorDbContext dbContext = new IntegradorDbContext())
				{
					if (dbContext.Ocorrencia.Any(x => x.visitante_id_local == dispositivo.visitante_id_local && x.dt_saida == null && x.finalizada == false))
					{
						// The date part and the full end time go to separate pickers. The hour
						// picker only displays HH:mm.
						dtpValidadeData.Value = dispositivo.dt_fim.Value.Date;
						dtpValidadeData.CustomFormat = "dd/MM/yyyy";
						dtpValidadeHora.Value = dispositivo.dt_fim.Value;
						dtpValidadeHora.CustomFormat = "HH:mm";
					}
					else
					{
						dtpValidadeData.CustomFormat = " ";
						dtpValidadeHora.CustomFormat = " ";
					}
				}
            }
            else
            {
                dtpValidadeData.CustomFormat = " ";
                dtpValidadeHora.CustomFormat = " ";
            }
        }

        private void CarregarComboEstados()
        {
            // The blank entry keeps index 0 free for "no state", which
            // cbTipoDocumento_SelectedIndexChanged selects for non-RG documents.
            listaEstados = new List<Estado>();
            listaEstados.Add(new Estado("", ""));

            using (IntegradorDbContext dbContext = new IntegradorDbContext())
            {
                listaEstados.AddRange(dbContext.Estado.ToList());
            }

            cbEstado.DisplayMember = "Sigla";
            cbEstado.ValueMember = "Sigla";
            cbEstado.DataSource = listaEstados;
        }

        private void CarregarTipoDocumento()
        {
            // The first element of each pair is the value stored in documento_tipo, and the second
            // is the text shown. Only "rg" requires a state.
            var tipoDocumento = new List<Tuple<string, string>>()
            {
                new Tuple<string, string>("rg", "RG"),
                new Tuple<string, string>("cpf", "CPF"),
                new Tuple<string, string>("p", "Passaporte"),
            };

            cbTipoDocumento.ValueMember = "item1";
            cbTipoDocumento.DisplayMember = "item2";
            cbTipoDocumento.DataSource = tipoDocumento;
        }

        private void btSalvar_Click(object sender, EventArgs e)
        {
            // Register-access button: may also close an open visit first when exit mode is on.
            Salvar(true);
        }

        private void btRegistrarSaida_Click(object sender, EventArgs e)
        {
            // Exit-only path: closes the open visits and then stops without saving the visitor.
            Salvar(false);
        }

        /// <summary>
        /// Exit mode closes the visitor's open visits first. In access mode it then validates,
        /// finds or creates the visitor, and closes the previous visit. Next it unlinks the
        /// previous non-facial credential, saves the fields, and links the authorization. Finally
        /// it saves the credential, opens a new visit, raises VisitanteCadastrado, offers QR
        /// printing, and closes the form. It stays open only when FACIAL was chosen but no
        /// credential was saved.
        /// </summary>
        private void Salvar(bool registrarAcesso)
        {
            if (registrarSaida)
            {
				using (IntegradorDbContext dbContext = new IntegradorDbContext())
				{
					// In exit mode with no stored visit, the whole method returns, and no access
					// is registered either.
					if (Ocorrencia == null) return;

					// Every open visit of the same visitor is closed, not only Ocorrencia. Each
					// one is stamped with the operator and the exit time.
					foreach (var item in dbContext.Ocorrencia.Where(x => x.visitante_id_local == Ocorrencia.visitante_id_local && x.dt_saida == null && x.finalizada == false).ToList())
					{
						if (item != null)
						{
							item.finalizada = true;
							item.pessoa_finalizacao = GlobalVariables.PessoaLogada?.pessoa;
							item.dt_saida = DateTime.Now;
							item.sincronizado = false;
							item.dt_update = DateTime.Now;
						}
					}

					dbContext.SaveChanges();

					// After an exit-only save, subscribers get null and the form closes. The
					// method then returns at the next check.
					if (!registrarAcesso)
					{
						VisitanteCadastrado?.Invoke(null);
						Close();
					}
				}
            }

            if (!registrarAcesso) return;

            // IsValid runs every field validator. On failure focus goes back to the register
            // button and nothing is written.
            if (!IsValid())
            {
                btRegistrarAcesso.Focus();
                MessageBox.Show("Preencha os campos obrigatórios", "Não foi possível salvar", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The credential checks apply only when a serial was typed. A CONTROLE_TX credential
            // also needs a counter. When the external access service is active, a serial that it
            // reports as INVALIDA blocks the save.
            if (!String.IsNullOrWhiteSpace(dcDispositivo.Serial))
            {
                if (dcDispositivo.TipoDispositivo == null)
                {
                    MessageBox.Show("Selecione o tipo do dispositivo", "Não foi possível salvar", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                else if (String.IsNullOrWhiteSpace(dcDispositivo.Serial))
                {
                    MessageBox.Show("Informe o serial (número) do dispositivo", "Não foi possível salvar", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                else if (dcDispositivo.TipoDispositivo == Enumeration.TipoDispositivo.CONTROLE_TX && String.IsNullOrWhiteSpace(dcDispositivo.Contador))
                {
                    MessageBox.Show("Informe o contador do dispositivo", "Não foi possível salvar", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                else if (GlobalVariables.ForAcessoAtivo() && GlobalVariables.forAcessoController.ConsultaIdentificacaoPost(dcDispositivo.Serial) == ForAcessoIdentificacaoStatus.INVALIDA)
                {
                    MessageBox.Show("Identificação inválida", "Não foi possível salvar", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }

			using (IntegradorDbContext dbContext = new IntegradorDbContext())
			{
				Visitante visitante = null;

				// A known visitor is reloaded in this context so its changes are tracked.
				// Otherwise the document lookup from CompletarDadosDocumento is repeated: type and
				// trimmed number must match, the state is compared only for "rg", and the newest
				// by dt_insert wins. No match yields a new entity with id_local 0.
				if (Visitante != null)
				{
					visitante = dbContext.Visitante.FirstOrDefault(x => x.id_local == Visitante.id_local);
				}
				else
				{
					visitante = dbContext.Visitante.Where(x => x.documento_tipo == cbTipoDocumento.SelectedValue.ToString() && x.documento == tbDocumento.Text.Trim() && (cbTipoDocumento.SelectedValue.ToString() != "rg" || x.documento_uf_id == cbEstado.SelectedValue.ToString())).OrderByDescending(x => x.dt_insert).FirstOrDefault();

					if (visitante == null)
						visitante = new Visitante();
				}

				// For an existing visitor, the open visit is finalized so the visit created below
				// replaces it. The first linked credential is detached unless it is FACIAL, so
				// facial credentials stay with the visitor.
				if (visitante.id_local > 0)
				{
					var ocorrencia = OcorrenciaController.GetOcorrenciaAbertaVisitante(visitante.id_local);

					if (ocorrencia != null)
					{
						OcorrenciaController.FinalizarOcorrencia(ocorrencia.id_local, GlobalVariables.PessoaLogada?.pessoa, null);
					}

					var dispositivoAnterior = dbContext.Dispositivo.FirstOrDefault(x => x.visitante_id_local == visitante.id_local);

					if (dispositivoAnterior != null && dispositivoAnterior.tipo_id != (byte)Enumeration.TipoDispositivo.FACIAL)
					{
						dispositivoAnterior.visitante_id_local = null;
						dispositivoAnterior.visitante_id = null;
						dispositivoAnterior.sincronizado = false;
						dispositivoAnterior.dt_update = DateTime.Now;
						dbContext.SaveChanges();
					}
				}

				visitante.nome = tbNome.Text.Trim();
				// cbTipo must hold a numeric value here, which cbTipo_Validating checks through
				// IsValid.
				visitante.visitante_tipo_id = int.Parse(cbTipo.SelectedValue.ToString());
				visitante.documento_tipo = cbTipoDocumento.SelectedValue.ToString();
				visitante.documento = tbDocumento.Text.Trim();
				// A blank state is stored as null rather than an empty string.
				visitante.documento_uf_id = cbEstado.SelectedValue != null && !String.IsNullOrWhiteSpace(cbEstado.SelectedValue.ToString()) ? cbEstado.SelectedValue.ToString() : null;
				visitante.empresa = tbEmpresa.Text;
				visitante.email = tbEmail.Text.Trim();
				visitante.telefone1 = tbTelefone.Text.Trim();
				visitante.telefone2 = tbCelular.Text.Trim();
				visitante.obs_morador = tbObservacaoMorador.Text.Trim();
				visitante.obs_portaria = tbAnotacaoPortaria.Text.Trim();
				// A new photo path is kept only when the control marks it as new. An empty path
				// clears the photo. A non-empty path that is not new leaves the stored photo as it
				// was.
				if (!string.IsNullOrWhiteSpace(fcFotoVisitante.CaminhoNovaFoto))
				{
					if (fcFotoVisitante.NovaFoto)
					{
						visitante.foto = fcFotoVisitante.CaminhoNovaFoto;
					}
				}
				else
				{
					visitante.foto = null;
				}
				visitante.veiculo_placa = tbPlaca.Text;
				visitante.veiculo_marca_modelo = tbMarcaModelo.Text;
				visitante.veiculo_cor = tbVeiculoCor.Text;
				visitante.ativo = true;
				visitante.sincronizado = false;

				// id_local 0 marks a new visitor. It gets the insert time and operator, and after
				// this save its id_local is used for every link below.
				if (visitante.id_local == 0)
				{
					visitante.dt_insert = DateTime.Now;
					visitante.pessoa = GlobalVariables.PessoaLogada?.pessoa;
					dbContext.Visitante.Add(visitante);
				}
				else
				{
					visitante.dt_update = DateTime.Now;
				}

				dbContext.SaveChanges();

				// Only for a visitor created from an authorization: the local id is linked right
				// away. The block after the visit is created links both ids for any authorization.
				if (Autorizacao != null && Visitante == null)
				{
					var autorizacao = dbContext.AutorizacaoAcesso.FirstOrDefault(x => x.id_local == Autorizacao.id_local);
					if (autorizacao != null)
					{
						autorizacao.visitante_id_local = visitante.id_local;
						autorizacao.dt_update = DateTime.Now;
						autorizacao.sincronizado = false;

						dbContext.SaveChanges();
					}
				}

				// Stored before the credential and visit are saved, because printing reads
				// Visitante.
				Visitante = visitante;
				Dispositivo dispositivo = SalvarDispositivo(visitante);
				// itemSelecionado cannot be null here, since tbDestino_Validating failed
				// otherwise. A condominium passes its id as condominio_id and a null unit. A
				// resident passes that resident's unit. A unit passes its own id.
				var ocorrenciaSalvar = CriarOcorrenciaVisitante(visitante.id_local, itemSelecionado.unidade, itemSelecionado.tipo == BuscaItem.BuscaTipo.CONDOMINIO ? (int?)itemSelecionado.id : null, dispositivo?.id_local, dispositivo?.dispositivo);

				// A null result means the visit insert failed and was logged. The last-visit unit
				// is then not updated, and Ocorrencia becomes null, which blocks printing.
				if (ocorrenciaSalvar != null)
				{
					if (ocorrenciaSalvar.unidade_id != null)
						visitante.ultima_visita_unidade_id = ocorrenciaSalvar.unidade_id.Value;

					// visitante is tracked by this context, so this save persists
					// ultima_visita_unidade_id.
					dbContext.SaveChanges();
				}
				Ocorrencia = ocorrenciaSalvar;

				if (Autorizacao != null)
				{
					var autorizacaoBanco = dbContext.AutorizacaoAcesso.FirstOrDefault(x => x.id_local == Autorizacao.id_local);
					if (autorizacaoBanco != null)
					{
						autorizacaoBanco.visitante_id = visitante.visitante;
						autorizacaoBanco.visitante_id_local = visitante.id_local;
						autorizacaoBanco.dt_update = DateTime.Now;
						autorizacaoBanco.sincronizado = false;

						dbContext.SaveChanges();
					}
				}

				VisitanteCadastrado?.Invoke(visitante);

				if (dcDispositivo.TipoDispositivo == Enumeration.TipoDispositivo.QR_CODE)
				{
					// The question is asked only when an active barcode-printer module exists.
					// With exactly one printer it prints directly; with several, a selection
					// dialog picks the module.
					if (dbContext.Modulo.Any(x => x.ativo && x.modulo_tipo_id == (byte)ModuloTipo.IMPRESSORA_CODIGO_BARRAS) && MessageBox.Show("Imprimir código de acesso agora?", "Atenção", MessageBoxButtons.YesNo) == DialogResult.Yes)
					{
						Visitante = visitante;
						Dispositivo = dispositivo;

						var listaImpressoras = dbContext.Modulo.Where(x => x.ativo && x.modulo_tipo_id == (byte)ModuloTipo.IMPRESSORA_CODIGO_BARRAS).ToList();

						if (listaImpressoras.Count == 1)
						{
							ImpressoraSelecao_Imprimir(listaImpressoras.FirstOrDefault().modulo);
						}
						else
						{
							var impressoraSelecao = new ImpressoraSelecao();
							impressoraSelecao.Imprimir += ImpressoraSelecao_Imprimir;
							impressoraSelecao.ShowDialog();
						}
					}
				}

				// FACIAL selected but nothing saved (no capture and no serial) keeps the form open
				// so the operator can capture and save again.
				if (dispositivo == null && dcDispositivo.TipoDispositivo == Enumeration.TipoDispositivo.FACIAL) return;

				Close();
			}
        }

        /// <summary>
        /// Saves the credential of dcDispositivo for the visitor, with the fingerprint captured in
        /// BiometriaCadastro if any, and returns it. With no type, or with neither a serial nor a
        /// capture, nothing is saved and null is returned. The credential is valid from now until
        /// the chosen validity, or the end of today when none is chosen.
        /// </summary>
        private Dispositivo SalvarDispositivo(Visitante visitante)
        {
            // Example of the validity: with no date shown, it is today at 23:59:59, one second
            // before tomorrow's midnight. With a date shown and no hour, it is that date at
            // 23:59:59. With both shown and the hour at 18:30, it is that date at 18:30.
            if (dcDispositivo.TipoDispositivo == null || (String.IsNullOrWhiteSpace(dcDispositivo.Serial) && biometria == null))
                return null;

            int tipo = (int)dcDispositivo.TipoDispositivo.Value;
            DateTime validade = dtpValidadeData.CustomFormat == " "
                ? DateTime.Now.Date.AddDays(1).AddSeconds(-1)
                : dtpValidadeData.Value.Date + (dtpValidadeHora.CustomFormat == " " ? new TimeSpan(23, 59, 59) : dtpValidadeHora.Value.TimeOfDay);

            using (IntegradorDbContext dbContext = new IntegradorDbContext())
            {
                // The passed credential is reused first, then any credential of the same type and
                // serial. Only when neither exists is a new row created for the current
                // condominium.
                Dispositivo dispositivo = Dispositivo == null ? null : dbContext.Dispositivo.FirstOrDefault(x => x.id_local == Dispositivo.id_local);
                if (dispositivo == null && !String.IsNullOrWhiteSpace(dcDispositivo.Serial))
                    dispositivo = dbContext.Dispositivo.FirstOrDefault(x => x.tipo_id == tipo && x.serial == dcDispositivo.Serial);
                if (dispositivo == null)
                {
                    dispositivo = new Dispositivo { dt_insert = DateTime.Now, pessoa = GlobalVariables.PessoaLogada?.pessoa, condominio_id = GlobalVariables.ID_CONDOMINIO };
                    dbContext.Dispositivo.Add(dispositivo);
                }
                else
                {
                    dispositivo.dt_update = DateTime.Now;
                }

                dispositivo.visitante_id_local = visitante.id_local;
                dispositivo.visitante_id = visitante.visitante;
                // Resident links are cleared so the credential belongs only to this visitor.
                dispositivo.morador_id_local = null;
                dispositivo.morador_id = null;
                dispositivo.tipo_id = tipo;
                // The access group comes from the visitor type. With no matching type the default
                // of the query's type is stored.
                dispositivo.grupo_id = dbContext.VisitanteTipo.Where(x => x.visitante_tipo == visitante.visitante_tipo_id).Select(x => x.grupo).FirstOrDefault();
                dispositivo.serial = dcDispositivo.Serial;
                dispositivo.serial_exibicao = dcDispositivo.SerialExibicao;
                dispositivo.serial_wiegand = dcDispositivo.SerialWiegand;
                dispositivo.contador = dcDispositivo.Contador;
                dispositivo.cartao_numero = dcDispositivo.CartaoNumero;
                // Without a capture, the fingerprint columns keep their previous values.
                if (biometria != null)
                {
                    dispositivo.fingerprint1 = biometria.DigitalBytes;
                    dispositivo.qualidade_fingerprint1 = biometria.Qualidade;
                    dispositivo.fingerprint_id = biometria.Numero;
                }
                dispositivo.dt_inicio = DateTime.Now;
                dispositivo.dt_fim = validade;
                dispositivo.ativo = true;
                dispositivo.sincronizado = false;
                dbContext.SaveChanges();

                return dispositivo;
            }
        }

        /// <summary>
        /// Uses its own context. Any exception is logged and null is returned instead of being
        /// raised to Salvar.
        /// </summary>
        private Ocorrencia CriarOcorrenciaVisitante(int visitante_id_local, int? unidade_id, int? condominio_id, int? dispositivo_id_local, int? dispositivo_id)
        {
            try
            {
                var ocorrencia = new Ocorrencia
                {
                    dt_chegada = DateTime.Now,
                    visitante_id_local = visitante_id_local,
                    dt_insert = DateTime.Now,
                    sincronizado = false,
                    unidade_id = unidade_id,
                    condominio_id = condominio_id,
                    dispositivo_id_local = dispositivo_id_local,
                    dispositivo_id = dispositivo_id,
                    pessoa = GlobalVariables.PessoaLogada?.pessoa,
                    identificador = tbIdentificador.Text
                };

                using (var db = new IntegradorDbContext())
                {
                    db.Ocorrencia.Add(ocorrencia);
                    db.SaveChanges();
                }

                return ocorrencia;
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
            }

            return null;

        }

        /// <summary>
        /// Example: visitor 42 saved at 14:05:09 gives BIOMETRIA_HISTORICO_PATH\Visitante\42\
        /// followed by the year, month and day joined by underscores and T14_05_09.
        /// </summary>
        private string GerarPath(int visitante)
        {
            return $@"{GlobalVariables.BIOMETRIA_HISTORICO_PATH}\{"Visitante"}\{visitante.ToString()}\{string.Format("{0:yyyy'_'MM'_'dd'T'HH'_'mm'_'ss}", DateTime.Now)}";
        }

        /// <summary>
        /// Copies every file under the temporary capture folder into a new timestamped folder for
        /// the visitor. The destination path is made by replacing the temp root in each file path,
        /// and existing files are overwritten.
        /// </summary>
        private void SalvarArquivos()
        {
            string pathDestino = GerarPath(Visitante.id_local);
            Directory.CreateDirectory(pathDestino);

            foreach (var arquivo in Directory.GetFiles(GlobalVariables.BIOMETRIA_TEMP_PATH, "*.*", SearchOption.AllDirectories))
            {
                File.Copy(arquivo, arquivo.Replace(GlobalVariables.BIOMETRIA_TEMP_PATH, pathDestino), true);
            }
        }

        private void cbTipoDocumento_SelectedIndexChanged(object sender, EventArgs e)
        {
            // An RG needs a state, so the state combo is enabled and the default state is selected
            // when one is configured. For other types it is reset to the blank entry and disabled.
            if (cbTipoDocumento.SelectedValue != null && cbTipoDocumento.SelectedValue.ToString() == "rg")
            {
                cbEstado.Enabled = true;

                if (!string.IsNullOrWhiteSpace(GlobalVariables.UF_PADRAO))
                {
                    cbEstado.SelectedIndex = listaEstados.Select(x => x.sigla).ToList().IndexOf(GlobalVariables.UF_PADRAO);
                }
            }
            else
            {
                cbEstado.SelectedIndex = 0;
                cbEstado.Enabled = false;
            }

            // A change of type can complete the identity of an already known visitor, so the
            // lookup runs again.
            CompletarDadosDocumento();
        }

        private void tbDocumento_Leave(object sender, EventArgs e)
        {
            CompletarDadosDocumento();
        }

        private void cbEstado_SelectedIndexChanged(object sender, EventArgs e)
        {
            CompletarDadosDocumento();
        }

        /// <summary>
        /// Fills the form from the newest visitor with the same document once type, number and
        /// state (for RG) are all known. It changes only the shown fields, not Visitante. Salvar
        /// repeats the same lookup to update that record. Destination and notes are left untouched.
        /// </summary>
        private void CompletarDadosDocumento()
        {
            if (isValidating)
                return;

            // For non-RG types the state is the blank entry at index 0, so only a missing
            // selection (-1) stops the lookup.
            if (cbTipoDocumento.SelectedIndex == -1 ||
                string.IsNullOrWhiteSpace(tbDocumento.Text) ||
                cbEstado.SelectedIndex == -1 ||
                (cbTipoDocumento.SelectedValue.ToString() == "rg" && string.IsNullOrWhiteSpace(cbEstado.SelectedValue.ToString())))
            {
                return;
            }
				using (IntegradorDbContext dbContext = new IntegradorDbContext())
				{
					var visitante = dbContext.Visitante.Where(x => x.documento_tipo == cbTipoDocumento.SelectedValue.ToString() && x.documento == tbDocumento.Text.Trim() && (cbTipoDocumento.SelectedValue.ToString() != "rg" || x.documento_uf_id == cbEstado.SelectedValue.ToString())).OrderByDescending(x => x.dt_insert).FirstOrDefault();

					if (visitante != null)
					{
						cbTipo.SelectedValue = visitante.visitante_tipo_id;
						tbNome.Text = visitante.nome;
						tbEmail.Text = visitante.email;
						tbEmpresa.Text = visitante.empresa;
						tbTelefone.Text = visitante.telefone1;
						tbCelular.Text = visitante.telefone2;

						Ocorrencia ocorrencia = OcorrenciaController.GetOcorrenciaAbertaVisitante(visitante.id_local);
						if (ocorrencia != null)
						{
							tbIdentificador.Text = ocorrencia.identificador;
						}
						else
						{
							tbIdentificador.Text = "";
						}

						tbMarcaModelo.Text = visitante.veiculo_marca_modelo;
						tbPlaca.Text = visitante.veiculo_placa;
						tbVeiculoCor.Text = visitante.veiculo_cor;

						// Same photo rule as carregarDados: a local file if it exists, else a path
						// under URL_VDS.
						if (!String.IsNullOrWhiteSpace(visitante.foto))
						{
							if (File.Exists(visitante.foto))
							{
								fcFotoVisitante.setFoto(visitante.foto);
							}
							else
							{
								fcFotoVisitante.setFoto(GlobalVariables.URL_VDS + visitante.foto);
							}
						}
					}
				}
        }

        private void dtpValidadeData_ValueChanged(object sender, EventArgs e)
        {
            // Any value change makes the date visible. A " " format hides it and means "no
            // validity".
            dtpValidadeData.CustomFormat = "dd/MM/yyyy";
        }

        private void dtpValidadeData_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            {
                // Backspace or Delete hides the date again, which SalvarDispositivo reads as "no
                // validity chosen".
                if (new[] { Keys.Back, Keys.Delete }.Contains(e.KeyCode))
                {
                    dtpValidadeData.CustomFormat = " ";
                }
            }
        }

        private void dtpValidadeHora_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (new[] { Keys.Back, Keys.Delete }.Contains(e.KeyCode))
            {
                // Backspace or Delete hides the hour, which SalvarDispositivo reads as 23:59:59.
                dtpValidadeHora.CustomFormat = " ";
            }
            else if (dtpValidadeHora.CustomFormat != "HH:mm" && Int32.TryParse(Util.KeyCodeToUnicode(e.KeyCode), out int value))
            {
                // The first digit typed into a hidden hour shows the picker and seeds the time.
                // Typing 1 gives 13:59, and typing 7 gives 23:59, because digits above 2 cannot
                // start an hour.
                dtpValidadeHora.CustomFormat = "HH:mm";
                dtpValidadeHora.Text = (value <= 2 ? Util.KeyCodeToUnicode(e.KeyCode) : "2") + "3:59";
            }
        }

        private void tbNome_Validating(object sender, CancelEventArgs e)
        {
            // Cancelling keeps the error icon on the name. With AutoValidate
            // EnableAllowFocusChange, focus may still move.
            e.Cancel = !ValidadorTextBox(tbNome);
        }

        private void tbDocumento_Validating(object sender, CancelEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(tbDocumento.Text))
            {
                // The error is shown beside cbEstado, which sits between the document type and the
                // number. ErrorProvider.Clear below removes all icons on the form, not only this
                // one.
                epValidador.SetError(cbEstado, "Campo obrigatório");
                e.Cancel = true;
            }
            else if (cbTipoDocumento.SelectedValue != null && !(cbTipoDocumento.SelectedValue.ToString() == "rg" && string.IsNullOrWhiteSpace(cbEstado.SelectedValue.ToString())))
            {
                epValidador.Clear();
            }
        }

        private void cbEstado_Validating(object sender, CancelEventArgs e)
        {
            // For RG a blank state fails. Otherwise the icons are cleared only once a document
            // number exists.
            if (cbTipoDocumento.SelectedValue.ToString() == "rg" && string.IsNullOrWhiteSpace(cbEstado.SelectedValue.ToString()))
            {
                epValidador.SetError(cbEstado, "Campo obrigatório");
                e.Cancel = true;
            }
            else if (!string.IsNullOrWhiteSpace(tbDocumento.Text))
            {
                epValidador.Clear();
            }
        }
        private void cbTipo_Validating(object sender, CancelEventArgs e)
        {
            e.Cancel = !ValidadorComboBox(cbTipo);
        }

        private bool ValidadorTextBox(TextBox textBox)
        {
            if (string.IsNullOrWhiteSpace(textBox.Text))
            {
                epValidador.SetError(textBox, "Campo obrigatório");
                return false;
            }
            else
            {
                epValidador.Clear();
                return true;
            }
        }

        private bool ValidadorComboBox(ComboBox comboBox, bool setError = true)
        {
            // setError false lets a caller test a combo and place the error icon on another
            // control.
            if (comboBox.SelectedValue == null || string.IsNullOrWhiteSpace(comboBox.SelectedValue.ToString()))
            {
                if (setError)
                {
                    epValidador.SetError(comboBox, "Campo obrigatório");
                }
                return false;
            }
            else
            {
                if (setError)
                {
                    epValidador.Clear();
                }
                return true;
            }
        }

        /// <summary>
        /// Focusing each TextBox and ComboBox and calling Validate runs their Validating handlers.
        /// Because of the AllowFocusChange setting, every control is visited even after a failure.
        /// One failure makes the result false. isValidating keeps the document lookup from firing
        /// on each Leave.
        /// </summary>
        private bool IsValid()
        {
            isValidating = true;
            bool valido = true;

            foreach (var control in GetAll(this, new Type[] { typeof(TextBox), typeof(ComboBox) }))
            {
                control.Focus();

                if (!Validate())
                    valido = false;
            }

            isValidating = false;
            return valido;
        }

        /// <summary>
        /// Recursive: the descendants of each child come first, then the children themselves. The
        /// type test uses the exact runtime type, so subclasses do not match. A null type array
        /// returns every control.
        /// </summary>
        public IEnumerable<Control> GetAll(Control control, Type[] type)
        {
            var controls = control.Controls.Cast<Control>();

            return controls.SelectMany(ctrl => GetAll(ctrl, type))
                                      .Concat(controls)
                                      .Where(c => type == null || type.Contains(c.GetType()));
        }

        private void tbDestino_Validating(object sender, CancelEventArgs e)
        {
            // Typing alone does not clear itemSelecionado. Only a list pick, a constructor or
            // carregarDados sets it.
            if (itemSelecionado == null)
            {
                e.Cancel = true;
                epValidador.SetError(tbDestino, "Campo obrigatório");
            }
            else
            {
                epValidador.Clear();
            }
        }

        private void cbTipoDocumento_Validating(object sender, CancelEventArgs e)
        {
            // A missing document type puts the icon beside cbEstado, as for the document number.
            if (!ValidadorComboBox(cbTipoDocumento, false))
            {
                epValidador.SetError(cbEstado, "Campo obrigatório");
                e.Cancel = true;
            }
            else if (!string.IsNullOrWhiteSpace(tbDocumento.Text))
            {
                epValidador.Clear();
            }
        }

        private delegate void BuscaDestino();

        private void BuscarDestino()
        {
            // Called from the timer thread, so it re-enters itself on the UI thread through
            // Invoke.
            if (lcDestino.InvokeRequired)
            {
                lcDestino.Invoke(new BuscaDestino(BuscarDestino));
            }
            else
            {
                // Texts shorter than 2 characters start no search and leave the list as it was.
                if (tbDestino.Text.Length < 2) return;

				using (IntegradorDbContext dbContext = new IntegradorDbContext())
				{
					listaBuscaDestino = new List<BuscaDestinoItem>();

					// One word matches unit names. Two words must match block name and unit name
					// in that order. Three or more words match no unit. Condominiums and residents
					// are always matched on the whole text. Example: "b 12" finds units in blocks
					// containing "b" whose name contains "12".
					var destinoArr = tbDestino.Text.ToLower().Split(' ').Where(x => !String.IsNullOrWhiteSpace(x)).ToArray();
					string destino1 = null, destino2 = null;

					if (destinoArr.Length == 1)
					{
						destino1 = destinoArr[0];
					}
					else if (destinoArr.Length == 2)
					{
						destino1 = destinoArr[0];
						destino2 = destinoArr[1];
					}

					// Active units only, excluding BLOCO_ADMINCA, with at most 50 units and 15
					// active residents. Condominiums are not limited. The result order is
					// condominiums, units, then residents, which is also the row order.
					listaBuscaDestino.AddRange(dbContext.Condominio.Where(x => x.nome.ToLower().Contains(tbDestino.Text.ToLower())).ToList().Select(x => new BuscaDestinoItem
					{
						id = x.condominio,
						nome = x.nome,
						tipo = BuscaItem.BuscaTipo.CONDOMINIO
					}).Concat(
						dbContext.Unidade.Where(x => x.ativo == true && x.bloco_id != GlobalVariables.BLOCO_ADMINCA && ((destinoArr.Count() == 2 && x.bloco.nome.ToLower().Contains(destino1) && x.nome.ToLower().Contains(destino2)) || (destinoArr.Count() == 1 && x.nome.ToLower().Contains(destino1)))).Take(50).ToList().Select(x => new BuscaDestinoItem
						{
							id = x.unidade,
							nome = x.bloco.nome + " - " + x.nome,
							tipo = BuscaItem.BuscaTipo.UNIDADE,
							unidade = x.unidade,
							unidadeStatus = x.status
						})).Concat(
						dbContext.Morador.Where(x => x.ativo == true && x.pessoa.nome.ToLower().Contains(tbDestino.Text.ToLower())).Take(15).ToList().Select(x => new BuscaDestinoItem
						{
							id = x.id_local,
							nome = x.pessoa.nome,
							tipo = BuscaItem.BuscaTipo.MORADOR,
							unidade = x.unidade_id,
							unidadeStatus = x.unidade.status
						})));

					lcDestino.Clear();

					foreach (var item in listaBuscaDestino)
					{
						lcDestino.Add(new BuscaDestinoRow(new BuscaItem(item.id, item.nome, item.tipo)));
					}

					// Rows are 24 px tall, with 1 to 9 visible plus 2 px of border. Example: 4
					// results give 98 px, 20 results give 218 px, and none gives 26 px.
					lcDestino.Height = (listaBuscaDestino.Count == 0 ? 1 : listaBuscaDestino.Count > 9 ? 9 : listaBuscaDestino.Count) * 24 + 2;
					lcDestino.Visible = true;
				}
            }
        }

        /// <summary>
        /// id is the condominium id, the unit id or the resident's id_local, depending on tipo.
        /// unidade is null for a condominium.
        /// </summary>
        public class BuscaDestinoItem
        {
            public int id { get; set; }
            public string nome { get; set; }
            public BuscaItem.BuscaTipo tipo { get; set; }
            public int? unidade { get; set; }
            public UnidadeStatus? unidadeStatus { get; set; }
        }

        private void tbDestino_TextChanged(object sender, EventArgs e)
        {
            // Turning the timer off and on restarts the 700 ms countdown. Keys typed 200 ms apart
            // therefore lead to one search 700 ms after the last key.
            timerBusca.Enabled = false;
            timerBusca.Enabled = true;
        }

        private void tbDestino_Leave(object sender, EventArgs e)
        {
            lcDestino.Visible = false;
        }

        private void lcDestino_SelectionChanged(IListControlItem sender, int index)
        {
            // The handler is detached so showing the chosen name does not start a new search.
            tbDestino.TextChanged -= tbDestino_TextChanged;
            tbDestino.Text = ((BuscaDestinoRow)sender).BuscaDestino.Nome;
            tbDestino.TextChanged += tbDestino_TextChanged;
            // The row index equals the index in listaBuscaDestino because both were built from the
            // same list in the same order.
            itemSelecionado = listaBuscaDestino.ElementAt(index);
            // A condominium has no status, so the label keeps its previous text.
            if(itemSelecionado.unidadeStatus != null)
                lblUnidadeStatus.Text = EnumDescription.GetDescription(itemSelecionado.unidadeStatus.Value);

            lcDestino.Visible = false;
        }

        private void pbDesvincularDispositivo_Click(object sender, EventArgs e)
        {
            // Only the database row is unlinked. Dispositivo and the fields in dcDispositivo keep
            // their values.
            if (Dispositivo == null) return;
			using (IntegradorDbContext dbContext = new IntegradorDbContext())
			{
				var dispositivo = dbContext.Dispositivo.FirstOrDefault(x => x.id_local == Dispositivo.id_local);
				if (dispositivo == null) return;

				dispositivo.visitante_id_local = null;
				dispositivo.visitante_id = null;
				dispositivo.sincronizado = false;
				dispositivo.dt_update = DateTime.Now;
				dbContext.SaveChanges();
				MessageBox.Show(this, "Dispositivo desvinculado com sucesso", "Sucesso");
            }
        }

        private void btExcluir_Click(object sender, EventArgs e)
        {
            // Soft delete: open visits are finalized with the operator and exit time, the visitor
            // is marked inactive, subscribers get null, and the form closes. If the row is not
            // found, the form stays open.
            if(Visitante == null) return;

            if (MessageBox.Show("Quer mesmo apagar " + Visitante.nome, "Atenção", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
				using (IntegradorDbContext dbContext = new IntegradorDbContext())
				{
					var visitante = dbContext.Visitante.FirstOrDefault(x => x.id_local == Visitante.id_local);
					if (visitante != null)
					{
						var listaOcorrencias = dbContext.Ocorrencia.Where(x => x.visitante_id_local == visitante.id_local && x.dt_saida == null && x.finalizada == false).ToList();
						if (listaOcorrencias.Any())
						{
							foreach (var item in listaOcorrencias)
							{
								item.finalizada = true;
								item.pessoa_finalizacao = GlobalVariables.PessoaLogada?.pessoa;
								item.dt_saida = DateTime.Now;
								item.dt_update = DateTime.Now;
								item.sincronizado = false;
							}
						}

						visitante.ativo = false;
						visitante.dt_update = DateTime.Now;
						visitante.sincronizado = false;

						dbContext.SaveChanges();

						VisitanteCadastrado?.Invoke(null);
						Close();
					}
				}
            }
        }

        private void cbTipo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Before binding, or with a non-numeric value, nothing changes.
            if (cbTipo.SelectedIndex < 0 || !Int32.TryParse(cbTipo.SelectedValue.ToString(), out int tipo)) return;
			using (IntegradorDbContext dbContext = new IntegradorDbContext())
			{
				// The visitor type's access group sets which equipment and enrolment makers
				// dcDispositivo works with.
				var visitanteTipo = dbContext.VisitanteTipo.FirstOrDefault(x => x.visitante_tipo == tipo);
				if (visitanteTipo != null)
				{
					var grupo = dbContext.Grupo.FirstOrDefault(x => x.grupo == visitanteTipo.grupo);
					dcDispositivo.EquipamentoFabricante = (EquipamentoFabricante)grupo.equipamento_fabricante;
					dcDispositivo.CadastradoraFabricante = (EquipamentoFabricante)grupo.cadastradora_fabricante;
				}
            }
        }

        private void dcDispositivo_SelectedTipoDispositivoChanged(int tipoDispositivo)
        {
            // Ignored until Load so that filling the form does not open the capture dialog.
            if (formCarregado)
            {
                AbrirCadastroDispositivo(tipoDispositivo);
            }
        }

        private void AbrirCadastroDispositivo(int? tipoDispositivo = null)
        {
            // Only FACIAL opens a dialog. It is modal and receives the current Dispositivo.
            if (tipoDispositivo == (int)Enumeration.TipoDispositivo.FACIAL)
            {
                var biometriaCadastro = new BiometriaCadastro(Dispositivo);
                biometriaCadastro.BiometriaCadastrada += BiometriaCadastrada;
                biometriaCadastro.ShowDialog();
            }
        }

        private void BiometriaCadastrada(IBiometria biometria)
        {
            // Kept for the life of the form. SalvarDispositivo writes it to each credential it
            // saves.
            this.biometria = biometria;
        }

        private void CadastroVisitante_Load(object sender, EventArgs e)
        {
            formCarregado = true;
        }

        /// <summary>
        /// Prints the access code on the chosen module and, if that module has an output
        /// configured, fires it as an entry. Each of the three printer models has its own
        /// controller. Any exception is only logged, with nothing shown to the operator.
        /// </summary>
        private void ImpressoraSelecao_Imprimir(int moduloId)
        {
            try
            {
                // Visitor, credential and visit must all exist, so printing works only after a
                // successful registration.
                if(Visitante == null || Dispositivo == null || Ocorrencia == null)
                {
                    MessageBox.Show("Complete o cadastro e registre o acesso antes de imprimir o código", "Atenção");
                    return;
                }

                using (IntegradorDbContext dbContext = new IntegradorDbContext())
                {
                    var modulo = dbContext.Modulo.FirstOrDefault(x => x.modulo == moduloId);

                    if (modulo.modelo == (int)ImpressoraModelo.DIEBOLD_IT402TS)
                    {
                        var impressoraDieboldController = new ImpressoraController(new MiveMex.Model.Modulo.ImpressoraIp(modulo.ip, modulo.porta.ToString(), modulo.modulo, ImpressoraModelo.DIEBOLD_IT402TS));

                        // This model waits 2 s after connecting before printing.
                        impressoraDieboldController.Conectar();
                        Thread.Sleep(2000);

                        string unidadeNome = null;
                        string blocoNome = null;
                        string condominioNome = null;

                        // The ticket carries unit and block for a unit visit, or the condominium
                        // name for a condominium visit.
                        if (Ocorrencia.unidade_id != null)
                        {
                            var unidade = dbContext.Unidade.FirstOrDefault(x => x.unidade == Ocorrencia.unidade_id);
                            unidadeNome = unidade.nome;
                            blocoNome = unidade.bloco.nome;
                        }
                        else if (Ocorrencia.condominio_id != null)
                        {
                            condominioNome = dbContext.Condominio.FirstOrDefault(x => x.condominio == Ocorrencia.condominio_id).nome;
                        }

                        impressoraDieboldController.ImprimirTemplateVisitante(Dispositivo.serial, Visitante.nome, unidadeNome, blocoNome, condominioNome, DateTime.Now);
                        impressoraDieboldController.Desconectar();
                    }
                    else if (modulo.modelo == (int)ImpressoraModelo.ELGIN_I9)
                    {
                        var impressoraElginI9 = new ImpressoraElginI9Controller(new ImpressoraIp(modulo.ip, modulo.porta.ToString(), modulo.modulo, ImpressoraModelo.ELGIN_I9));

                        impressoraElginI9.Conectar();
                        // Takes the name of the current condominium, whatever the destination.
                        var condominioNome = dbContext.Condominio.Where(x => x.condominio == GlobalVariables.ID_CONDOMINIO).Select(x => x.nome).FirstOrDefault();

                        // This model prints the encrypted serial as the QR content, plus the
                        // validity, visitor type, destination and operator.
                        var serialEncrypted = Security.Encrypt(Dispositivo.serial, false);

                        impressoraElginI9.ImprimirTemplateVisitanteQRCode(serialEncrypted, condominioNome, Visitante.nome, Dispositivo.dt_fim,
                            cbTipo.Text, itemSelecionado?.nome, GlobalVariables.PessoaLogada?.nome, GlobalVariables.VERSAO, Integrador.GlobalVariables.SISTEMA_NOME);
                        impressoraElginI9.Desconectar();
                    }
                    else if (modulo.modelo == (int)ImpressoraModelo.PRINT_ID)
                    {
                        var impressoraControlIdController = new ImpressoraControlIdController(new MiveMex.Model.Modulo.ImpressoraIp(modulo.ip, modulo.porta.ToString(), modulo.modulo, ImpressoraModelo.PRINT_ID));
                        impressoraControlIdController.Conectar();

                        string unidadeNome = null;
                        string blocoNome = null;
                        string condominioNome = null;

                        if (Ocorrencia.unidade_id != null)
                        {
                            var unidade = dbContext.Unidade.FirstOrDefault(x => x.unidade == Ocorrencia.unidade_id);
                            unidadeNome = unidade.nome;
                            blocoNome = unidade.bloco.nome;
                        }
                        else if (Ocorrencia.condominio_id != null)
                        {
                            condominioNome = dbContext.Condominio.FirstOrDefault(x => x.condominio == Ocorrencia.condominio_id).nome;
                        }

                        impressoraControlIdController.ImprimirTemplateVisitante(Dispositivo.serial, Visitante.nome, unidadeNome, blocoNome, condominioNome, DateTime.Now, DateTime.Now);
                        impressoraControlIdController.Desconectar();
                    }

                    // The printer module's configured output is fired as an entry right after
                    // printing.
                    if (modulo.receptor_saida_impressao_id != null)
                    {
                        var rs = dbContext.ReceptorSaida.FirstOrDefault(x => x.receptor_saida == modulo.receptor_saida_impressao_id);

                        if (rs.receptor.modulo.modulo_tipo_id == (byte)ModuloTipo.GUARITA)
                        {
                            var moduloAcionamento = rs.receptor.modulo;
                            // The running controller is matched by the IP and port of the module
                            // that owns the receptor. A missing controller is logged as an error.
                            var guaritaController = GlobalVariables.listGuaritaController.FirstOrDefault(x => x.GetGuarita().Ip == moduloAcionamento.ip && x.GetGuarita().Porta == moduloAcionamento.porta.ToString());

                            if (guaritaController == null)
                            {
                                LogManager.Add(null, LogTipo.ERRO, "Não foi possível acionar a saída configurada - Guarita não está ativa no sistema");
                            }
                            else
                            {
                                Enumeration.TipoDispositivo tipoDispositivo = Enumeration.TipoDispositivo.CARTAO;

                                // Each of the three receptor codes maps to a device type. Any
                                // other code keeps CARTAO.
                                if (rs.receptor.receptor_tipo == "TP")
                                    tipoDispositivo = Enumeration.TipoDispositivo.TAG_PASSIVO;
                                else if (rs.receptor.receptor_tipo == "CTW")
                                    tipoDispositivo = Enumeration.TipoDispositivo.CARTAO;
                                else if (rs.receptor.receptor_tipo == "TX")
                                    tipoDispositivo = Enumeration.TipoDispositivo.CONTROLE_TX;

                                // Receptor numbers are 1-based in the database and 0-based for the
                                // controller, so receptor 3 is sent as 2.
                                LogManager.Add(guaritaController.GetGuarita(), LogTipo.INFORMACAO, "Ativando rele " + rs.rele.ToString() + " do receptor " + (rs.receptor.receptor_numero - 1).ToString() + " do tipo " + tipoDispositivo.ToString());
                                guaritaController.AcionarSaida(tipoDispositivo, rs.receptor.receptor_numero - 1, rs.rele, true);

                                EventoController.Add(null, 1, (int)Enumeration.TipoDispositivo.QR_CODE, Dispositivo.serial, moduloAcionamento.modulo, rs.receptor.receptor_numero, rs.receptor.receptor_tipo, rs.numero, DateTime.Now, true, guaritaController.GetGuarita(), false, null, null, null, null, null, null, null, null);

                                // The credential is marked inside with this entry time, as if it
                                // had passed the gate.
                                var dispositivoBanco = dbContext.Dispositivo.FirstOrDefault(x => x.dispositivo == Dispositivo.dispositivo);
                                if (dispositivoBanco != null)
                                {
                                    dispositivoBanco.dentro_condominio = true;
                                    dispositivoBanco.dt_ultima_entrada = DateTime.Now;
                                    dbContext.SaveChanges();
                                }
                            }
                        }
                        else if (rs.receptor.modulo.modulo_tipo_id == (byte)ModuloTipo.CATRACA)
                        {
                            var moduloAcionamento = rs.receptor.modulo;
                            var catracaController = GlobalVariables.listCatracaController.FirstOrDefault(x => x.GetCatraca().Ip == moduloAcionamento.ip && x.GetCatraca().Porta == moduloAcionamento.porta.ToString());

                            if (catracaController == null)
                            {
                                LogManager.Add(null, LogTipo.ERRO, "Não foi possível acionar a saída configurada - Controladora não está ativa no sistema");
                            }
                            else if (catracaController.GetCatraca().ModoCatraca.ToLower() == "c")
                            {
                                if (catracaController.GetCatraca().ReceptorSaidaEntrada != null && dbContext.ReceptorSaidaGrupo.Any(x => x.grupo_id == Dispositivo.grupo_id && x.receptor_saida_id == catracaController.GetCatraca().ReceptorSaidaEntrada.receptor_saida))
                                {
                                    catracaController.AcionarSaidaComIdentificacao(Dispositivo, (byte)moduloAcionamento.indice, (byte)catracaController.GetCatraca().ReceptorSaidaEntrada.rele);
                                }
                                else
                                {
                                    LogManager.AddErroPassagem(catracaController.GetCatraca(), LogTipo.ERRO, "Negada passagem para dispositivo com código de barras " + Dispositivo.serial + ": saída ou grupo não configurados");
                                }
                            }
                            else if (moduloAcionamento.modo_catraca.ToLower() == "p")
                            {
                                catracaController.AcionarSaida((byte)moduloAcionamento.indice, (byte)rs.rele, 0);
                                EventoController.Add(null, 1, (int)Enumeration.TipoDispositivo.QR_CODE, Dispositivo.serial, moduloAcionamento.modulo, 1, "QR", 1, DateTime.Now, true, catracaController.GetCatraca(), false, null, null, null, null, null, null, null, null);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.EXCECAO, "Erro ao imprimir código de barras: " + ex.Message + " ----- " + ex.StackTrace);
            }
        }

        private void dcDispositivo_Imprimir(int moduloId)
        {
            // The print button inside dcDispositivo uses the same path, so it also needs a saved
            // visit.
            ImpressoraSelecao_Imprimir(moduloId);
        }
    }
}
