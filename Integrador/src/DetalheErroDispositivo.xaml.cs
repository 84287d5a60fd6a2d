/*
 * Shows, per module, how a credential (Dispositivo) was written to the equipment, or lists a
 * group's modules when only a group is given, and lets the operator resend a write or add and
 * remove extra module access. With a credential id, the constructor loads the header fields and
 * starts a background loop that rereads DispositivoModulo status every 500 ms, turns each row into
 * an ItemDispositivoModulo and maps error ids to messages. With a group id, it loads the group's
 * active modules once. listaItemDispositivoModulo is the shared row list bound to the ListView,
 * and consultaAtiva is the flag that ends the polling loop. Redimencionar recomputes height and
 * centring whenever the row count changes.
 */
using MiveMex.DB;
using MiveMex.DB.Extension;
using MiveMex.DB.Model;
using MiveMex.DB.Repository;
using MiveMex.Enumeration;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Integrador
{
    /// <summary>
    /// Interação lógica para DetalheErroDispositivo.xam
    /// </summary>
    public partial class DetalheErroDispositivo : Window
    {



        /// <summary>
        /// One row of the ListView, built either from a DispositivoModulo status record (credential
        /// mode) or from a module with placeholder values (group mode and extra access).
        /// CarregarMensagem later fills ErroMensagem and CorStatus on rows from the polling loop.
        /// </summary>
        public class ItemDispositivoModulo
        {
            public bool PreCadastrado { get; set; }
            public string UserId { get; set; }
            public int? visitanteId { get; set; }
            public int ModuloId { get; set; }
            public int ModuloIdLocal { get; set; }
            public string ModuloNome { get; set; }
            public string PessoaNome { get; set; }
            public int IdLocalDispositivo { get; set; }

            /// <summary>
            /// Set only by CarregarMensagem for error id 3, to the id_local of the credential that
            /// already owns the face. VisualizarCredencialButtonClick reads it to open that
            /// credential.
            /// </summary>
            public int IdLocalDispositivoDuplicado { get; set; }
            public int TipoDispositivo { get; set; }
            public string UltimaOperacao { get; set; }
            public string TipoDispositivoLabel { get; set; }
            public string OperacaoLabel { get; set; }
            /// <summary>
            /// Raw DispositivoStatusEscrita value. Group and extra rows use 1 as a placeholder, and
            /// the blank row from btAcessoExtra_Click uses 0.
            /// </summary>
            public int StatusDispositivoModulo { get; set; }
            public int DispositivoModuloID { get; set; }
            public int? StatusModulo { get; set; }
            public string StatusLabel { get; set; }
            public int Tentativas { get; set; }
            public DateTime? Envio { get; set; }
            public string Alteracao { get; set; }
            public int? ModuloTipo { get; set; }
            public int? ErroId { get; set; }
            public string ErroMensagem { get; set; }
            public string CorStatus { get; set; }
            /// <summary>
            /// True for rows that come from the polling loop. Every group, extra and blank row gets
            /// false.
            /// </summary>
            public bool Reenviar { get; set; }
            public bool ModuloValidacaoOnline { get; set; }
            /// <summary>
            /// A status of 2 selects the second colour and any other status selects the first, so
            /// placeholder rows always get the first.
            /// </summary>
            public string CorPrincipal => StatusDispositivoModulo != 2 ? "#386362" : "#ccccb3";
            /// <summary>
            /// Switched to Visible only when CarregarMensagem finds the other credential for an
            /// error id 3 row.
            /// </summary>
            public Visibility VisualizarOutraCredencial { get; set; } = Visibility.Collapsed;
            /// <summary>
            /// True only for the blank row added by btAcessoExtra_Click until SalvarNovoModulo
            /// saves it. btAcessoExtra_Click refuses to add a second row while one is editable.
            /// </summary>
            public bool IsEditavel { get; set; }
            /// <summary>
            /// Marks extra-access rows. From polling it comes from the record's extra flag.
            /// CarregarModulosGrupo carries these rows over when it rebuilds the list, and
            /// ExcluirModuloExtraClick acts only on rows where it is true.
            /// </summary>
            public bool IsNovoRegistro { get; set; }
        }

        /// <summary>
        /// Choice offered to the blank extra-access row. It is public, like
        /// ListaModulosDisponiveis, so the XAML can bind to it through DataContext = this.
        /// </summary>
        public class ModuloItem
        {
            public int ModuloId { get; set; }
            public int ModuloIdLocal { get; set; }
            public string ModuloNome { get; set; }
        }

        /// <summary>
        /// Null in group mode. When it is not null, CarregarListView, ExcluirModuloExtraClick and
        /// SalvarNovoModulo take the credential path, and a resident credential adds 50 to the
        /// height in Redimencionar.
        /// </summary>
        private Dispositivo dispositivo;
        private int? grupoId { get; set; }
        /// <summary>
        /// Raw status records from the latest polling pass. The stop test, the auto-close choice
        /// and TrataMensagem all read this list, not the display rows.
        /// </summary>
        private List<DispositivoModulo> listaDispositivosModulos = new List<DispositivoModulo>();
        /// <summary>
        /// Display rows. Each polling pass replaces the whole list, and group mode rebuilds it
        /// while keeping IsNovoRegistro rows.
        /// </summary>
        List<ItemDispositivoModulo> listaItemDispositivoModulo = new List<ItemDispositivoModulo>();
        public List<ModuloItem> ListaModulosDisponiveis { get; set; } = new List<ModuloItem>();
        /// <summary>
        /// Stays null until the first polling pass fills it, then is reused by later passes, so
        /// modules added afterwards never count as pre-registered.
        /// </summary>
        private List<(int moduloId, bool permiteExtra)> ModuloPreCadastro;
        /// <summary>
        /// The polling loop checks this at the top of each pass. Close handlers and the stop test
        /// set it false; resend, save and delete set it true.
        /// </summary>
        public bool consultaAtiva = true;
        /// <summary>
        /// When true, the next Redimencionar call centres the window and then resets it to false,
        /// so later passes keep the window where it is.
        /// </summary>
        public bool centralizar = true;
        public delegate void AcionaMensagem(string mensagem);
        /// <summary>
        /// Raised once after polling ends without a fault, carrying the summary text from
        /// TrataMensagem. It is raised from a thread-pool thread.
        /// </summary>
        public event AcionaMensagem acionaMensagem;
        public delegate void AcessoExtraAdicionado(List<int> listModuloId);
        /// <summary>
        /// Raised in group mode only, with the ModuloId of every remaining extra-access row, so the
        /// caller can keep its own list.
        /// </summary>
        public event AcessoExtraAdicionado acessoExtraAdicionado;
        private Stopwatch timerClose;
        /// <summary>
        /// When true, the window stays open after polling ends instead of auto-closing. The resend,
        /// save and delete handlers set it.
        /// </summary>
        public bool visivelSempre;
        public string nomeGrupoDoDispositivo;
        public int? grupoVisitaExtraId; //grupo visita extra
        /// <summary>
        /// Text colours used for CorStatus: processing, success and error.
        /// </summary>
        private const string COR_PROCESSANDO = "#666666";
        private const string COR_SUCESSO = "#25B04C";
        private const string COR_ERRO = "#fc6868";


        /// <summary>
        /// Controls whether btAcessoExtra is shown once loading ends. It stays false unless the
        /// constructor copies the argument.
        /// </summary>
        private bool permitePersonalizacao; //global

        /// <param name="grupo">Se informado, exibe a aba de módulos do grupo (para consulta). Se null e dispositivoIdLocal tiver valor, mostra credenciais do dispositivo (comportamento atual).</param>
        /// <param name="modulosExtras">Lista de IDs de módulos que devem aparecer mesmo que o dispositivo não tenha relação (acesso extra).</param>
        /// <param name="permitePersonalizacao">Se true, exibe botão para adicionar acesso extra a outros módulos.</param>
        public DetalheErroDispositivo(int? dispositivoIdLocal, bool visivelSempre = false, int? grupoVisitaExtraId = null,
            int? grupo = null, List<int> modulosExtras = null, bool permitePersonalizacao = false)
        {

            InitializeComponent();
            this.CloseButton.Click += (s, e) => this.Close();
            // Binding to the window itself lets the XAML reach ListaModulosDisponiveis and the row
            // properties.
            this.DataContext = this;
            this.visivelSempre = visivelSempre;
            this.grupoVisitaExtraId = grupoVisitaExtraId;

            // The argument is copied for every condominium id except one fixed value. For that
            // value the field stays false and the extra-access button never appears.
            if (GlobalVariables.ID_CONDOMINIO != 948)
            {
                this.permitePersonalizacao = permitePersonalizacao;
            }
            // A credential id takes priority: if both a credential and a group are given, the
            // group and its extra modules are ignored.
            if (dispositivoIdLocal.HasValue)
            {
                CarregarInfoDispositivo(dispositivoIdLocal);
                // This starts the polling loop and returns at its first await, so the constructor
                // does not wait for status results.
                CarregarDispositivoModulo();

            }
            else if (grupo.HasValue)
            {
                this.grupoId = grupo.Value;
                CarregarModulosGrupo(grupo.Value);
                // Extra modules are appended only in group mode, after the group rows, so their
                // IsNovoRegistro flag keeps them across later group reloads.
                if (modulosExtras != null && modulosExtras.Any())
                    CarregarModulosExtras(modulosExtras);
            }

        }

        /// <summary>
        /// Reloads whichever mode the window is in. In credential mode this starts another polling
        /// loop through CarregarDispositivoModulo.
        /// </summary>
        private void CarregarListView()
        {
            if (dispositivo != null)
            {
                CarregarInfoDispositivo(dispositivo.id_local);
                CarregarDispositivoModulo();

            }
            else if (grupoId.HasValue)
            {
                CarregarModulosGrupo(grupoId.Value);

            }

        }

        /// <summary>
        /// Builds one row per distinct module reached through the group's active receptor outputs.
        /// Grouping on the module's fields collapses several outputs or receptors of the same
        /// module into one row. For example, modules A and B reached through three outputs, plus an
        /// extra row C kept from before, give the rows A, B, C.
        /// </summary>
        private void CarregarModulosGrupo(int grupo)
        {
            using (var dbContext = new IntegradorDbContext())
            {
                // Saves extra-access rows before the list is replaced so they can be appended
                // again after the query. Without this, a reload would drop access added in this
                // session.
                var listaNova = listaItemDispositivoModulo.Where(x => x.IsNovoRegistro == true).ToList();

                // The first Select runs in the database. After ToList, the projection to
                // ItemDispositivoModulo runs in memory, because OperacaoLabel is a C# method that
                // Entity Framework cannot translate. The result is ordered by module name, and
                // each row gets placeholder status 1 and operation "I".
                listaItemDispositivoModulo = dbContext.ReceptorSaidaGrupo
                    .Where(x => x.grupo_id == grupo && x.receptor_saida.receptor.modulo.ativo
                    && x.receptor_saida.ativo && x.receptor_saida.receptor.ativo)
                    .GroupBy(x => new
                    {
                        modulo = x.receptor_saida.receptor.modulo.modulo,
                        id_local = x.receptor_saida.receptor.modulo.id_local,
                        nome = x.receptor_saida.receptor.modulo.nome,
                        status = x.receptor_saida.receptor.modulo.status,
                        modulo_tipo_id = x.receptor_saida.receptor.modulo.modulo_tipo_id,
                        validacao_online = x.receptor_saida.receptor.modulo.validacao_online
                    }) 
                    .OrderBy(x => x.Key.nome)
                    .Select(x => new
                    {
                        ModuloId = x.Key.modulo,
                        ModuloIdLocal = x.Key.id_local,
                        ModuloNome = x.Key.nome,
                        StatusModulo = x.Key.status,
                        ModuloTipo = x.Key.modulo_tipo_id,
                        ModuloValidacaoOnline = x.Key.validacao_online
                    })
                    .ToList()
                    .Select(x => new ItemDispositivoModulo
                    {
                        ModuloId = x.ModuloId,
                        ModuloIdLocal = x.ModuloIdLocal,
                        PessoaNome = "",
                        ModuloNome = x.ModuloNome,
                        IdLocalDispositivo = 0,
                        StatusDispositivoModulo = 1,
                        StatusModulo = x.StatusModulo,
                        Tentativas = 0,
                        UltimaOperacao = "I",
                        Envio = null,
                        Alteracao = null,
                        ModuloTipo = x.ModuloTipo,
                        ErroId = null,
                        TipoDispositivo = 0,
                        DispositivoModuloID = 0,
                        ModuloValidacaoOnline = x.ModuloValidacaoOnline ?? false,
                        StatusLabel = "",
                        OperacaoLabel = OperacaoLabel("I"),
                        TipoDispositivoLabel = "",
                        ErroMensagem = null,
                        Reenviar = false,
                        PreCadastrado = false,
                        IsEditavel = false,
                        IsNovoRegistro = false
                    })
             .ToList();
                listaItemDispositivoModulo.AddRange(listaNova);
                lvEventosCadastro.ItemsSource = listaItemDispositivoModulo;

                // Sizes the window from the current row count, including the extra rows appended
                // just before.
                Redimencionar(listaItemDispositivoModulo.Where(x => true).ToList().Count());
                // Group mode has no polling loop, so the close button, the optional extra-access
                // button and the hidden wait indicator are set right away instead of in the
                // polling continuation.
                btClose.Visibility = Visibility.Visible;
                if(permitePersonalizacao)
                {
                    btAcessoExtra.Visibility = Visibility.Visible;
                }
                gifAguarde.Visibility = Visibility.Collapsed;
                tbMensagem.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>Adiciona à lista módulos que ainda não estão cadastrados (para exibir e permitir extra).</summary>
        private void CarregarModulosExtras(List<int> modulosExtrasIds)
        {
            // Ids that match no active module are skipped. Matches are added in name order after
            // the existing rows, flagged IsNovoRegistro, with the text "Acesso extra" and the
            // processing colour.
            using (var dbContext = new IntegradorDbContext())
            {
                var listaExtras = dbContext.Modulo
                    .Where(m => m.ativo && modulosExtrasIds.Contains(m.modulo))
                    .OrderBy(m => m.nome)
                    .ToList();
                var novosItens = listaExtras
                    .Select(m => new DetalheErroDispositivo.ItemDispositivoModulo
                    {
                        ModuloId = m.modulo,
                        ModuloIdLocal = m.id_local,
                        PessoaNome = "",
                        ModuloNome = m.nome,
                        IdLocalDispositivo = 0,
                        StatusDispositivoModulo = 1,
                        StatusModulo = m.status,
                        Tentativas = 0,
                        UltimaOperacao = "I",
                        Envio = null,
                        Alteracao = null,
                        ModuloTipo = m.modulo_tipo_id,
                        ErroId = null,
                        TipoDispositivo = 0,
                        DispositivoModuloID = 0,
                        ModuloValidacaoOnline = m.validacao_online ?? false,
                        StatusLabel = StatusLabel(1),
                        OperacaoLabel = OperacaoLabel("I"),
                        TipoDispositivoLabel = "",
                        ErroMensagem = "Acesso extra",
                        CorStatus = COR_PROCESSANDO,
                        Reenviar = false,
                        PreCadastrado = false,
                        IsEditavel = false,
                        IsNovoRegistro = true
                    })
                    .ToList();
                listaItemDispositivoModulo.AddRange(novosItens);
                // ItemsSource is cleared before being set to the same List instance. A plain List
                // raises no change notifications, so reassigning the same reference would not
                // refresh the view.
                lvEventosCadastro.ItemsSource = null;
                lvEventosCadastro.ItemsSource = listaItemDispositivoModulo;
                // Requests centring again, because the height changes with the added rows.
                centralizar = true;
                Redimencionar(listaItemDispositivoModulo.Count);
            }
        }

        /// <summary>
        /// Changes consultaAtiva only when it is currently false. While polling is active the call
        /// does nothing, so passing false cannot stop a running loop.
        /// </summary>
        public void StatusConsulta(bool value)
        {
            if (!consultaAtiva)
            {
                consultaAtiva = value;
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Loads the credential into the dispositivo field, sets the title from the credential's
        /// owner, and shows the detail fields that fit that owner kind. If no credential has the
        /// id, it returns with the field null and the header untouched.
        /// </summary>
        private void CarregarInfoDispositivo(int? dispositivoId)
        {
            if (!dispositivoId.HasValue)
            {
                return;
            }

            using (var dbContext = new IntegradorDbContext())
            {
                dispositivo = dbContext.Dispositivo.FirstOrDefault(x => x.id_local == dispositivoId);
                if (dispositivo == null)
                    return;
                // Kept for the empty-state text shown when polling finds no modules.
                nomeGrupoDoDispositivo = dispositivo.grupo?.nome;

                // Joins Dispositivo to MoradorModulo on the owner triple (resident, visitor,
                // access authorization) and keeps the user ids for this credential. The result is
                // every user id registered on any module for the same owner; several ids are later
                // shown joined with " | ".
                var listUserId = dbContext.Dispositivo
                    .Join(dbContext.MoradorModulo,
                          dispositivo => new
                          {
                              dispositivo.morador_id_local,
                              dispositivo.visitante_id_local,
                              dispositivo.autorizacao_acesso_id_local,
                          },
                          moradorModulo => new
                          {
                              moradorModulo.morador_id_local,
                              moradorModulo.visitante_id_local,
                              moradorModulo.autorizacao_acesso_id_local,
                          },
                          (dispositivo, moradorModulo) => new
                          {
                              dispositivo = dispositivo,
                              moradorModulo = moradorModulo
                          })
                    .Where(h => h.dispositivo.id_local == dispositivo.id_local)
                    .Select(h => h.moradorModulo.userid).ToList();

                // Title priority: the resident's person name, then the resident's vehicle as brand
                // - model - colour - plate, then the visitor name, then the access authorization
                // name, and the bare identifier last.
                if (dispositivo.morador?.pessoa_id_local != null)
                {
                    tbTitle.Text = $"Status de credencial para: {dispositivo.morador.pessoa.nome}";
                }
                else if (dispositivo.morador?.veiculo_id_local != null)
                {
                    tbTitle.Text = $"Status de credencial para: {dispositivo.morador?.veiculo.marca.nome} - {dispositivo.morador?.veiculo.modelo.nome}" +
                        $" - {dispositivo.morador?.veiculo.cor.nome} - {dispositivo.morador?.veiculo.placa}";
                }
                else if (dispositivo.visitante_id_local.HasValue)
                {
                    tbTitle.Text = $"Status de credencial para: {dispositivo.visitante.nome}";
                }
                else if (dispositivo.autorizacao_acesso_id_local.HasValue)
                {
                    tbTitle.Text = $"Status de credencial para: {dispositivo.autorizacao_acesso.nome}";
                }
                else
                {
                    tbTitle.Text = $"Status de credencial para: {dispositivo.identificador}";
                }
                // Resident credentials show the full detail block. The grid positions set by the
                // XAML are used unless the exclusion date is hidden.
                if (dispositivo.morador_id_local.HasValue)
                {
                    tbSerial.Visibility = Visibility.Visible;
                    tbTipo.Visibility = Visibility.Visible;
                    tbIdentificador.Visibility = Visibility.Visible;
                    tbStatus.Visibility = Visibility.Visible;
                    tbCadEm.Visibility = Visibility.Visible;
                    lbCadEm.Visibility = Visibility.Visible;
                    lbSerial.Visibility = Visibility.Visible;
                    lbTipo.Visibility = Visibility.Visible;
                    lbIdentificador.Visibility = Visibility.Visible;
                    labelStatus.Visibility = Visibility.Visible;


                    tbSerial.Text = dispositivo.serial;
                    tbTipo.Text = dispositivo.tipo.nome;
                    tbStatus.Text = dispositivo.ativo ? "Ativo" : "Inativo";
                    // Appends device_id in parentheses when present. For example, identifier "ABC"
                    // with device_id 12 shows "ABC(12)".
                    tbIdentificador.Text = dispositivo.device_id.HasValue
                        ? dispositivo.identificador + $"({dispositivo.device_id})"
                        : dispositivo.identificador;
                    // "G" is the general short-date plus long-time format of the current culture.
                    tbCadEm.Text = dispositivo.dt_insert.ToString("G");
                    if (dispositivo.dt_fim.HasValue)
                    {
                        tbExcEm.Text = dispositivo.dt_fim.Value.ToString("G");
                    }
                    if (listUserId != null && listUserId.Any())
                    {
                        tbIdUsuario.Visibility = Visibility.Visible;
                        labelIdUsuario.Visibility = Visibility.Visible;
                        tbIdUsuario.Text = string.Join(" | ", listUserId);
                    }

                    // The exclusion date is shown only when it is set and the credential is
                    // inactive. Otherwise the user id label and text move to grid row 3.
                    if (!string.IsNullOrEmpty(tbExcEm.Text) && !dispositivo.ativo)
                    {
                        lbExcEm.Visibility = Visibility.Visible;
                        tbExcEm.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        if (listUserId != null)
                        {
                            tbIdUsuario.SetValue(Grid.RowProperty, 3);
                            labelIdUsuario.SetValue(Grid.RowProperty, 3);
                        }

                    }
                    // Fills the user id text if the earlier branch left it empty, for example when
                    // no user id was found and the join gives an empty string.
                    if (string.IsNullOrWhiteSpace(tbIdUsuario.Text))
                        tbIdUsuario.Text = string.Join(" | ", listUserId);
                }
                else if (dispositivo.visitante_id_local.HasValue || dispositivo.autorizacao_acesso_id_local.HasValue)
                {

                    if (listUserId != null)
                    {
                        tbIdUsuario.Visibility = Visibility.Visible;
                        labelIdUsuario.Visibility = Visibility.Visible;
                        tbCadEm.Visibility = Visibility.Visible;
                        lbCadEm.Visibility = Visibility.Visible;

                        tbIdUsuario.Text = string.Join(" | ", listUserId);
                        tbIdUsuario.SetValue(Grid.RowProperty, 1);
                        tbIdUsuario.SetValue(Grid.ColumnProperty, 3);
                        labelIdUsuario.SetValue(Grid.RowProperty, 1);
                        labelIdUsuario.SetValue(Grid.ColumnProperty, 1);

                        tbCadEm.SetValue(Grid.RowProperty, 1);
                        lbCadEm.SetValue(Grid.RowProperty, 1);
                        tbCadEm.Text = dispositivo.dt_insert.ToString("G");
                    }
                }
            }
        }

        /// <summary>
        /// Fills the choices for the blank extra-access row with the active modules not yet listed,
        /// ordered by name. The blank row's ModuloId of 0 is also in the exclusion list. Entity
        /// Framework turns Contains over the in-memory ids into a SQL IN list.
        /// </summary>
        private void CarregarModulosDisponiveis()
        {
            using (var dbContext = new IntegradorDbContext())
            {
                var listModuloId = listaItemDispositivoModulo.Select(x => x.ModuloId);
                ListaModulosDisponiveis = dbContext.Modulo
                    .Where(m => m.ativo == true && !listModuloId.Contains(m.modulo))
                    .OrderBy(m => m.nome)
                    .Select(m => new DetalheErroDispositivo.ModuloItem
                    {
                        ModuloId = m.modulo,
                        ModuloIdLocal = m.id_local,
                        ModuloNome = m.nome
                    })
                    .ToList();
            }
        }

        /// <summary>
        /// Polling loop for credential mode. One DbContext and repository serve every pass on a
        /// background task, and the using block disposes them only after the loop and its
        /// continuation finish. Each pass queries the status records, builds the display rows, maps
        /// their messages and binds them on the UI thread. The loop ends when consultaAtiva turns
        /// false. UI objects are touched only inside Dispatcher.Invoke.
        /// </summary>
        private async void CarregarDispositivoModulo()
        {
            using (IntegradorDbContext dbContext = new IntegradorDbContext())
            {
                MiveMex.DB.Repository.DispositivoModuloRepository dispositivoModuloRepository = new MiveMex.DB.Repository.DispositivoModuloRepository(dbContext);
                await Task.Factory.StartNew(() =>
                {
                    while (consultaAtiva)
                    {
                        dbContext.CleanAllEntitys();
                        // Status records for this credential, filtered by the current condominium,
                        // its parent and the global module list.
                        listaDispositivosModulos = dispositivoModuloRepository.BuscarStatusDispositivoModulo(dispositivo.id_local,
                            dbContext, GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI, GlobalVariables.Modulos.ToList());
                        // On the first pass only, and only when visitor pre-registration is on
                        // globally, this collects the modules of active receptor outputs flagged
                        // pre_cadastra_visitante that appear in this pass's records. The database
                        // filter runs first; the match against the in-memory records runs after
                        // ToList because Entity Framework cannot translate it.
                        if(ModuloPreCadastro == null)
                        {
                            ModuloPreCadastro = new List<(int moduloId, bool permiteExtra)>();
                            if (GlobalVariables.PRE_CADASTRA_VISITANTE)
                            {
                                var moduloReceptor = dbContext.ReceptorSaida.Where(saida => saida.pre_cadastra_visitante == true && saida.ativo == true&& saida.receptor.ativo == true).ToList()
                                    .Where(x => listaDispositivosModulos.Any(y => y.modulo_id_local == x.receptor.modulo_id_local))
                                    .ToList();
                                foreach (var item in moduloReceptor)
                                {
                                    // Given the filter above, the stored flag is always true.
                                    ModuloPreCadastro.Add((item.receptor.modulo_id_local, item.pre_cadastra_visitante));
                                }
                            }
                        }
                        // This runs on the background thread. Redimencionar moves the work to the
                        // UI thread itself. Only the first pass, or a pass after a row was added
                        // or removed, resizes.
                        if (centralizar == true)
                        {
                            Redimencionar(listaDispositivosModulos.Count);
                        }

                        // Rows are ordered by module name. Alteracao shows dt_update, or dt_insert
                        // when the record was never updated. The label lookup uppercases the
                        // operation, while UltimaOperacao keeps its original case because the
                        // resend handler writes it back unchanged. PreCadastrado needs both the
                        // credential's own flag and its module in ModuloPreCadastro.
                        listaItemDispositivoModulo = listaDispositivosModulos
                        .OrderBy(x => x.modulo.nome)
                        .Select(x =>
                        {
                            var item = new DetalheErroDispositivo.ItemDispositivoModulo
                            {
                                ModuloId = x.modulo.modulo,
                                ModuloIdLocal = x.modulo_id_local,
                                PessoaNome = dispositivo.identificador,
                                ModuloNome = x.modulo.nome,
                                IdLocalDispositivo = dispositivo.id_local,
                                StatusDispositivoModulo = x.status,
                                StatusModulo = x.modulo.status,
                                Tentativas = x.numero_tentativas,
                                UltimaOperacao = x.ultima_operacao,
                                Envio = x.dt_insert,
                                Alteracao = (x.dt_update ?? x.dt_insert).ToString(),
                                ModuloTipo = x.modulo.modulo_tipo_id,
                                ErroId = x.erro_id,
                                TipoDispositivo = dispositivo.tipo_id,
                                DispositivoModuloID = x.dispositivo_modulo ?? 0,
                                ModuloValidacaoOnline = x.modulo.validacao_online ?? false,
                                StatusLabel = StatusLabel(x.status),
                                OperacaoLabel = OperacaoLabel(x.ultima_operacao.ToUpper()),
                                TipoDispositivoLabel = TipoDispositoLabel(dispositivo.tipo_id),
                                ErroMensagem = x.erro_mensagem,
                                Reenviar = true,
                                PreCadastrado = dispositivo.pre_cadastrado && ModuloPreCadastro.Any(mod => mod.moduloId == x.modulo_id_local),
                                IsEditavel = false,
                                IsNovoRegistro = x.extra
                            };
                            return item;
                        }).ToList();
                        // Runs on the background thread and can open extra DbContexts for error id
                        // 3. The rows are rebuilt from erro_mensagem on every pass, so the
                        // replacements here never apply to text they already replaced.
                        CarregarMensagem(listaItemDispositivoModulo);
                        Dispatcher.Invoke(() =>
                        {
                            lvEventosCadastro.ItemsSource = listaItemDispositivoModulo;
                            // Polling continues only while at least one record is processing, has
                            // zero attempts and belongs to a connected module. Example: records
                            // [SUCESSO, PROCESSANDO with 0 attempts on a CONECTADO module] keep
                            // the loop going; once the second gets 1 attempt, every record passes
                            // the test and polling stops.
                            if (listaDispositivosModulos.All(x => x.status != (int)DispositivoStatusEscrita.PROCESSANDO
                                || x.numero_tentativas > 0
                                || !(x.modulo.status == (int)MiveMex.Enumeration.ModuloStatus.CONECTADO)))
                            {
                                consultaAtiva = false;
                            }
                            // An empty result also ends polling, and the continuation then shows
                            // the empty-state text.
                            if(listaDispositivosModulos.Count() == 0)
                            {
                                consultaAtiva = false;
                            }
                        });
                        // Pause between passes. consultaAtiva is checked at the top of the loop,
                        // so a stop requested during the pause takes effect before the next query.
                        Thread.Sleep(500);
                    }

                }).ContinueWith(_ =>
                {
                    // On an exception the loop stops, the close button appears and the wait
                    // indicator hides. acionaMensagem is not raised and no auto-close starts.
                    if (_.IsFaulted)
                    {
                        consultaAtiva = false;
                        Dispatcher.Invoke(() =>
                        {
                            btClose.Visibility = Visibility.Visible;
                            gifAguarde.Visibility = Visibility.Collapsed;
                        });
                        return;
                    }
                    // Raised from the thread pool. Handlers that touch UI must move to their own
                    // dispatcher.
                    acionaMensagem?.Invoke(TrataMensagem());

                    Dispatcher.Invoke(async () =>
                    {
                        btClose.Visibility = Visibility.Visible;
                        if (permitePersonalizacao)
                        {
                            btAcessoExtra.Visibility = Visibility.Visible;
                        }
                        gifAguarde.Visibility = Visibility.Collapsed;
                        tbMensagem.Visibility = Visibility.Collapsed;
                        // temSoSucesso is true when any record succeeded and sair is true when
                        // every record failed. The empty case is checked first and any success
                        // beats all-error. Examples: [SUCESSO, ERRO] starts the 5-second
                        // countdown; [ERRO, ERRO] closes after about 2 seconds. When visivelSempre
                        // is set, neither runs.
                        bool temSoSucesso = listaDispositivosModulos.Any(x => x.status == (int)DispositivoStatusEscrita.SUCESSO);
                        bool sair = listaDispositivosModulos.All(x => x.status == (int)DispositivoStatusEscrita.ERRO);
                        if (listaDispositivosModulos.Count == 0)
                        {
                            emptyState.Text = "O grupo " + nomeGrupoDoDispositivo?.ToUpper() + " não possui modulos ativos ou configurados";
                            emptyState.Visibility = Visibility.Visible;
                        }
                        else if (temSoSucesso && !visivelSempre)
                        {
                            // Each tick shows the current value and then decrements it. Ticks
                            // display 5, 4, 3, 2, 1, 0; on the sixth tick the value becomes -1 and
                            // the window closes, about six seconds after start.
                            int tempoRestante = 5;
                            tbTemporizador.Visibility = Visibility.Visible;
                            var timer = new DispatcherTimer
                            {
                                Interval = TimeSpan.FromSeconds(1)
                            };
                            timer.Tick += (s, e) =>
                            {
                                tbTemporizador.Text = $"Fechar automaticamente em {tempoRestante--}s";
                                if (tempoRestante < 0)
                                {
                                    timer.Stop();
                                    tbTemporizador.Text = "";
                                    JanelaStatus.Close();
                                }
                            };
                            timer.Start();
                        }
                        else if (sair && !visivelSempre)
                        {
                            // Spins on a pool thread until the whole-seconds part of Elapsed
                            // exceeds 1, which happens at 2.0 s, then closes the window on the UI
                            // thread.
                            timerClose = new Stopwatch();
                            timerClose.Start();
                            await Task.Factory.StartNew(() =>
                            {
                                TimeSpan timeSpan;
                                do
                                {
                                    timeSpan = timerClose.Elapsed;
                                }
                                while (timeSpan.Seconds <= 1);
                                timerClose.Stop();
                                Dispatcher.Invoke(() =>
                                {
                                    JanelaStatus.Close();
                                });
                            });
                        }
                    });
                });
            }
        }


        /// <summary>
        /// Sets ErroMensagem and CorStatus on each row in place through an ordered chain where the
        /// first match wins. A disconnected module beats any error id. Known error ids come next,
        /// then success, then the generic processing and error texts. The rows are the objects
        /// bound to the ListView.
        /// </summary>
        private void CarregarMensagem(List<ItemDispositivoModulo> listDispositivos)
        {
            foreach (var dispositivo in listDispositivos)
            {
                if (dispositivo.StatusModulo == (int)MiveMex.Enumeration.ModuloStatus.DESCONECTADO)
                {
                    dispositivo.ErroMensagem = "Equipamento está Offline";
                    dispositivo.CorStatus = COR_ERRO;
                }
                //Erro para face cadastrada para outro visitante
                else if (dispositivo.ErroId == 3)
                {
                    // The raw message is expected to look like "3 - Face exists, user_id 'X'".
                    // Removing the prefix and the quotes leaves X; for example, "3 - Face exists,
                    // user_id '123'" gives "123". A null message gives null and takes the generic
                    // text.
                    string userId = dispositivo.ErroMensagem?
                        .Replace("3 - Face exists, user_id ", "")
                        .Replace("'", "");
                    if (string.IsNullOrWhiteSpace(userId))
                    {
                        dispositivo.ErroMensagem = "Foto já cadastrada para outro visitante";
                        dispositivo.CorStatus = COR_ERRO;
                        continue;
                    }
                    // Finds the MoradorModulo that holds that user id, then the credential with
                    // the same resident, visitor and authorization ids, so the row can name it and
                    // offer to open it. If no MoradorModulo has the id, the row keeps the device's
                    // raw message and no colour is set.
                    using (IntegradorDbContext dbContext = new IntegradorDbContext())
                    {
                        var moradorModulo = dbContext.MoradorModulo.FirstOrDefault(x => x.userid == userId);
                        if (moradorModulo != null)
                        {
                            var dispositivoCadastrado = dbContext.Dispositivo.FirstOrDefault(x =>
                            x.morador_id_local == moradorModulo.morador_id_local &&
                            x.visitante_id_local == moradorModulo.visitante_id_local &&
                            x.autorizacao_acesso_id_local == moradorModulo.autorizacao_acesso_id_local);

                            if (dispositivoCadastrado == null)
                            {
                                dispositivo.ErroMensagem = "Foto já cadastrada para outro visitante";
                                dispositivo.CorStatus = COR_ERRO;
                                continue;
                            }

                            dispositivo.ErroMensagem = $"Já cadastrado para \"{dispositivoCadastrado.identificador}\"";
                            dispositivo.CorStatus = COR_ERRO;
                            dispositivo.IdLocalDispositivoDuplicado = dispositivoCadastrado.id_local;
                            dispositivo.VisualizarOutraCredencial = Visibility.Visible;
                        }

                    }
                }
                // Erro quando foto muito proxima
                else if (dispositivo.ErroId == 6)
                {
                    dispositivo.ErroMensagem = "Foto está muito próxima do rosto";
                    dispositivo.CorStatus = COR_ERRO;
                }
                // Erro quando rosto não esta centralizado
                else if (dispositivo.ErroId == 7)
                {
                    dispositivo.ErroMensagem = "Rosto não esta centralizado";
                    dispositivo.CorStatus = COR_ERRO;
                }
                //Erro quando baixa nitidez
                else if (dispositivo.ErroId == 8)
                {
                    dispositivo.ErroMensagem = "Foto está com baixa nitidez";
                    dispositivo.CorStatus = COR_ERRO;
                }
                //Erro quando muito perto borda
                else if (dispositivo.ErroId == 9)
                {
                    dispositivo.ErroMensagem = "Rosto está muito próximo da borda";
                    dispositivo.CorStatus = COR_ERRO;
                }
                //Erro quando a imagem é muito pequena
                else if (dispositivo.ErroId == 10)
                {
                    dispositivo.ErroMensagem = "Imagem pequena para cadastro Facial";
                    dispositivo.CorStatus = COR_ERRO;
                }
                // Erro quando não for rosto
                else if (dispositivo.ErroId == 2)
                {
                    dispositivo.ErroMensagem = "Rosto não detectado na foto";
                    dispositivo.CorStatus = COR_ERRO;
                }
                // Erro quando foto distante do rosto
                else if (dispositivo.ErroId == 5)
                {
                    dispositivo.ErroMensagem = "Foto está distante do rosto";
                    dispositivo.CorStatus = COR_ERRO;
                }
                // Erro quando  não esta centralizado
                else if (dispositivo.ErroId == 4)
                {
                    dispositivo.ErroMensagem = "Foto não esta centalizada no rosto";
                    dispositivo.CorStatus = COR_ERRO;
                }
                //erro geral (nao foi mapeado)
                else if (dispositivo.ErroId == 1 && dispositivo.ModuloTipo == (int)ModuloTipoResolverEnum.ZK_Catra)
                {
                    dispositivo.ErroMensagem = "A foto não pôde ser cadastrada.\rNecessário refazer a foto";
                    dispositivo.CorStatus = COR_ERRO;
                }
                else if (dispositivo.ErroId == 1 && dispositivo.ModuloTipo == (int)ModuloTipoResolverEnum.Face_Hikvision_
                    && dispositivo.ErroMensagem?.ToLower().Contains("too many face templates for insertion".ToLower()) == true)
                {
                    dispositivo.ErroMensagem = "O Limite de cadastro do \requipamento foi atingido!";
                    dispositivo.CorStatus = COR_ERRO;
                }
                else if(dispositivo.StatusDispositivoModulo == (int)DispositivoStatusEscrita.SUCESSO)
                {
                    if (dispositivo.PreCadastrado)
                    {
                        dispositivo.ErroMensagem = $"Pré-cadastrado";
                    }
                    else if (!string.IsNullOrEmpty(dispositivo.TipoDispositivoLabel))
                    {
                        dispositivo.ErroMensagem = $"Sucesso ao {dispositivo.OperacaoLabel} {dispositivo.TipoDispositivoLabel.ToString()}";
                    }
                    else
                    {
                        dispositivo.ErroMensagem = $"Sucesso ao {dispositivo.OperacaoLabel} credencial";
                    }
                    dispositivo.CorStatus = COR_SUCESSO;
                }
                else
                {
                    if (dispositivo.ModuloTipo == (int)ModuloTipoResolverEnum.ZK_DVR_Hikvision
                        && dispositivo.ErroId == 11 && dispositivo.Tentativas == 0)
                    {
                        dispositivo.ErroMensagem = "Escrevendo dispositivo nos leitores...";
                        dispositivo.CorStatus = COR_PROCESSANDO;
                    }
                    else if (!dispositivo.ErroId.HasValue && dispositivo.StatusDispositivoModulo == (int)DispositivoStatusEscrita.PROCESSANDO &&
                        dispositivo.StatusModulo != (int)MiveMex.Enumeration.ModuloStatus.DESCONECTADO &&
                        dispositivo.Tentativas == 0)
                    {
                        dispositivo.ErroMensagem = "Processando";
                        dispositivo.CorStatus = COR_PROCESSANDO;
                    }
                    else if (dispositivo.Tentativas > 0 && dispositivo.StatusDispositivoModulo != (int)DispositivoStatusEscrita.SUCESSO)
                    {
                        dispositivo.ErroMensagem = $"Erro ao {dispositivo.OperacaoLabel}";
                        dispositivo.CorStatus = COR_ERRO;
                    }
                    else
                    {
                        dispositivo.ErroMensagem = $"Erro ao {dispositivo.OperacaoLabel} credencial";
                        dispositivo.CorStatus = COR_ERRO;
                    }
                }
            }
        }

        /// <summary>
        /// The number is parsed as a string, so any integer parses; values outside the enum reach
        /// the default branch and return null. Null makes CarregarMensagem use the "credencial"
        /// wording on success.
        /// </summary>
        private string TipoDispositoLabel(int value)
        {
            Enum.TryParse(value.ToString(), out TipoResolverEnum tipoDispositivo);
            switch (tipoDispositivo)
            {
                case TipoResolverEnum.CARTAO:
                case TipoResolverEnum.CARTAO_HID:
                    {
                        return "Cartão";

                    }
                case TipoResolverEnum.BIOMETRIA:
                    {
                        return "Biometria";

                    }
                case TipoResolverEnum.CONTROLTX:
                    {
                        return "Controle TX";

                    }
                case TipoResolverEnum.FACE:
                    {
                        return "Facial";

                    }
                case TipoResolverEnum.PINPAD:
                    {
                        return "Senha";

                    }
                case TipoResolverEnum.TAG_PASSIVA:
                    {
                        return "Tag Passiva";

                    }
                case TipoResolverEnum.TAG_ATIVO:
                    {
                        return "Tag Ativo";

                    }
                case TipoResolverEnum.QRCODE:
                    {
                        return "QR code";

                    }
                case TipoResolverEnum.PLACA:
                    {
                        return "Placa";

                    }
                case TipoResolverEnum.ACIONAMENTO_ESPECIAL:
                    {
                        return "Atalho";

                    }
                default:
                    return null;

            }
        }

        /// <summary>
        /// Returns null for any status other than success, error and processing.
        /// </summary>
        private string StatusLabel(int status)
        {
            switch (status)
            {
                case (int)DispositivoStatusEscrita.SUCESSO:
                    {
                        return "Sucesso";

                    }
                case (int)DispositivoStatusEscrita.ERRO:
                    {
                        return "Erro";

                    }
                case (int)DispositivoStatusEscrita.PROCESSANDO:
                    {
                        return "Processando";

                    }
                default:
                    return null;

            }
        }

        /// <summary>
        /// Case-sensitive. Polling passes an uppercased letter, and any other letter gives null.
        /// </summary>
        private string OperacaoLabel(string operacao)
        {
            switch (operacao)
            {
                case "I":
                    {
                        return "Inserir";

                    }
                case "U":
                    {
                        return "Alterar";

                    }
                case "D":
                    {
                        return "Deletar";

                    }
                default:
                    return null;

            }
        }

        /// <summary>
        /// "I" and "U" map to active by remote validation, "D" to inactive, and anything else to
        /// the generic remote-validation text.
        /// </summary>
        private string ValidacaoRemotaStatus(string operacao)
        {
            switch (operacao)
            {
                case "I":
                case "U":
                    {
                        return "Ativo por validação remota";

                    }
                case "D":
                    {
                        return "Inativo por validação remota";
                    }
                default:
                    return "Validação remota";

            }
        }

        /// <summary>
        /// Resends the clicked row's last operation. It first plays a 0.3 s rotation, from 180 to 0
        /// degrees, on the button's first TextBlock and awaits its Completed event through a
        /// TaskCompletionSource, so the write starts only after the animation. The local variable
        /// dispositivo is the clicked row, while this.dispositivo is the window's credential.
        /// </summary>
        private async void reenviarButtonClick(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            ItemDispositivoModulo dispositivo = button.DataContext as ItemDispositivoModulo;

            if ((sender as Button) is Button b && this.FindVisualChild<TextBlock>(b) is TextBlock t)
            {
                t.RenderTransformOrigin = new Point(0.5, 0.5);
                var rt = new RotateTransform();
                t.RenderTransform = rt;

                var anim = new DoubleAnimation(180, 0, new Duration(TimeSpan.FromSeconds(0.3)));

                var animationCompleted = new TaskCompletionSource<bool>();

                anim.Completed += (s, _) => animationCompleted.SetResult(true);

                rt.BeginAnimation(RotateTransform.AngleProperty, anim);

                await animationCompleted.Task;
            }
            using (IntegradorDbContext dbContext = new IntegradorDbContext())
            {
                var dispositivoModuloRepository = new DispositivoModuloRepository(dbContext);
                // Requeues the last operation for this module as a non-extra write, then restarts
                // polling if it has stopped and keeps the window open so the new result can be watched.
                dispositivoModuloRepository.InsertOrUpdate(this.dispositivo.id_local, dispositivo.ModuloId, dispositivo.UltimaOperacao, null, extra: false);
                // Remembers whether a loop is already running and starts a new one only if not, so
                // two loops never poll at once. visivelSempre keeps the window open so the new
                // result stays visible.
                bool consultaEmAndamento = consultaAtiva;
                consultaAtiva = true;
                visivelSempre = true;
                if (!consultaEmAndamento)
                    _ = Task.Factory.StartNew(() =>
                    {
                        CarregarDispositivoModulo();
                    });

                // Global setting: when true, the credential is written straight to the equipment
                // through DispositivoController; otherwise it is sent through the SignalR hub
                // client. Neither task is awaited, and the polling loop reports the outcome.
                if (GlobalVariables.Conectar_equipamentos == true)
                {
                    _ = Task.Factory.StartNew(() =>
                    {
                        Controller.DispositivoController.EscreverDispositivos(dispositivo.IdLocalDispositivo);
                    });
                }
                else
                {
                    _ = Task.Factory.StartNew(() =>
                    {
                        using (IntegradorDbContext context = new IntegradorDbContext())
                        {
                            Connectivity.SignalR.Client.HubClientController.CadastrarDispositivo(context.Dispositivo.FirstOrDefault(x => x.id_local == dispositivo.IdLocalDispositivo));
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree. Each child is tested before its descendants, and
        /// the first match of type T is returned, or null when none exists.
        /// </summary>
        private T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child != null && child is T t)
                    return t;

                var result = FindVisualChild<T>(child);
                if (result != null)
                    return result;
            }
            return null;
        }

        /// <summary>
        /// Clearing consultaAtiva before closing makes the background loop exit at its next check.
        /// </summary>
        private void btClose_click(object sender, RoutedEventArgs e)
        {
            consultaAtiva = false;
            JanelaStatus.Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            consultaAtiva = false;
            JanelaStatus.Close();
        }

        /// <summary>
        /// Sets the window height from the row count and optionally centres it, always on the UI
        /// thread, so background passes can call it. Example: 3 rows on a resident credential give
        /// 280 + 50 + 2 × 42 = 414. One row gives 280 (+50), more than 10 rows a fixed 658 (+50),
        /// and none 330.
        /// </summary>
        private void Redimencionar(int numeroDeItens)
        {
            this.Dispatcher.Invoke(() =>
            {
                if (numeroDeItens > 1 && numeroDeItens <= 10)
                {
                    JanelaStatus.Height = 280 + (dispositivo?.morador_id_local != null ? 50: 0) +
                        ((numeroDeItens - 1) * 42);

                }
                else if (numeroDeItens > 10)
                {
                    JanelaStatus.Height = 658 + (dispositivo?.morador_id_local != null ? 50 : 0); 

                }
                else if (numeroDeItens == 1)
                {
                    JanelaStatus.Height = 280 + (dispositivo?.morador_id_local != null ? 50 : 0);

                }
                else
                {
                    JanelaStatus.Height = 330;
                }

                // The layout update makes ActualWidth and ActualHeight reflect the new height
                // before they are used for centring.
                this.UpdateLayout(); // força o AJUSTE DO TAMANHO
                if (centralizar)
                {
                    // Centres on the owner, or on the main window when there is no owner. The
                    // owner's declared size is used when it has no actual size yet. Example: owner
                    // Left 100 and width 1200, window width 600, gives Left = 100 + (1200 − 600) /
                    // 2 = 400.
                    var owner = this.Owner ?? Application.Current.MainWindow;
                    if (owner != null)
                    {
                        double ownerWidth = owner.ActualWidth > 0 ? owner.ActualWidth : owner.Width;
                        double ownerHeight = owner.ActualHeight > 0 ? owner.ActualHeight : owner.Height;
                        double ownerLeft = owner.Left;
                        double ownerTop = owner.Top;
                        this.Left = ownerLeft + (ownerWidth - this.ActualWidth) / 2;
                        this.Top = ownerTop + (ownerHeight - this.ActualHeight) / 2;
                    }
                    else
                    {
                        this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    centralizar = false;
                }

                // Only hides the empty-state text. Showing it is left to the polling continuation.
                if (numeroDeItens > 0)
                {
                    emptyState.Visibility = Visibility.Collapsed;
                }
            });
        }
        /// <summary>
        /// Summary text for acionaMensagem. Success means every record succeeded, which also holds
        /// for an empty list. Otherwise the failure text becomes the retake-photo text when any
        /// record has a face-quality error: ids 2 and 4–10, or 1 on ZK_Catra. These are the same
        /// ids CarregarMensagem gives photo messages, so both lists should change together.
        /// </summary>
        private string TrataMensagem()
        {
            string mensagem = "";
            if (listaDispositivosModulos.All(x => (x.status == (int)DispositivoStatusEscrita.SUCESSO)))
            {
                mensagem = "Cadastro realizado com sucesso";
            }
            else
            {
                mensagem = "Falha ao escrever credencial";
                if (listaDispositivosModulos.Any(x => (x.erro_id == 2 ||
                                                        x.erro_id == 4 ||
                                                        x.erro_id == 5 ||
                                                        x.erro_id == 6 ||
                                                        x.erro_id == 7 ||
                                                        x.erro_id == 8 ||
                                                        x.erro_id == 9 ||
                                                        x.erro_id == 10 ||
                                                        (x.erro_id == 1 && x.modulo.modulo_tipo_id == (int)ModuloTipoResolverEnum.ZK_Catra))))
                {
                    mensagem = "A foto não atente os padroes para um facial, refaça a foto";
                }
            }
            return mensagem;
        }
        /// <summary>
        /// Appends one blank, editable extra-access row and refreshes the choices of modules not
        /// yet listed. CarregarModulosDisponiveis runs before the row is bound, so modules already
        /// listed are excluded.
        /// </summary>
        private void btAcessoExtra_Click(object sender, RoutedEventArgs e)
        {
            var listaAtual = lvEventosCadastro.ItemsSource as List<ItemDispositivoModulo>;
            if (listaAtual == null)
                listaAtual = new List<ItemDispositivoModulo>();

            // Só adiciona nova linha se não existir ainda uma em modo de edição (nova ainda não salva)
            if (listaAtual.Any(x => x.IsEditavel))
                return;

            CarregarModulosDisponiveis();

            var novaLinha = new ItemDispositivoModulo
            {
                ModuloId = 0,
                ModuloIdLocal = 0,
                PessoaNome = dispositivo?.identificador,
                ModuloNome = "",
                IdLocalDispositivo = dispositivo?.id_local ?? 0,
                StatusDispositivoModulo = 0,
                Tentativas = 0,
                UltimaOperacao = "I",
                Envio = DateTime.Now,
                Alteracao = "",
                TipoDispositivo = dispositivo?.tipo_id ?? 0,
                DispositivoModuloID = 0,
                StatusLabel = "Novo",
                OperacaoLabel = "Inserir",
                TipoDispositivoLabel = "",
                ErroMensagem = "",
                CorStatus = "#666666",
                Reenviar = false,
                IsEditavel = true,
                IsNovoRegistro = true
            };

            // Inserting at Count appends the row at the end.
            listaAtual.Insert(listaAtual.Count, novaLinha);

            lvEventosCadastro.ItemsSource = null;
            lvEventosCadastro.ItemsSource = listaAtual;
            // Centring is requested again because the extra row makes the window taller.
            centralizar = true;
            Redimencionar(listaAtual.Count);
        }

        /// <summary>
        /// ModuloId stays 0 until a module is chosen in the blank row, so 0 or less means nothing
        /// is selected. A choice that is not in ListaModulosDisponiveis ends the handler without a
        /// message.
        /// </summary>
        private void SalvarNovoModuloClick(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn == null) return;
            var item = btn.DataContext as ItemDispositivoModulo;
            if (item == null) return;

            if (item.ModuloId <= 0)
            {
                MessageBoxPersonalizada.Show(this, "Selecione um módulo antes de salvar.", "Atenção", "warning");
                return;
            }

            var moduloSelecionado = ListaModulosDisponiveis.FirstOrDefault(m => m.ModuloId == item.ModuloId);
            if (moduloSelecionado == null)
                return;

            SalvarNovoModulo(item, moduloSelecionado);
        }

        /// <summary>
        /// Drops the unsaved row from the displayed list and resizes. No database write happens,
        /// because the row was never saved.
        /// </summary>
        private void CancelarNovoModuloClick(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn == null) return;
            var item = btn.DataContext as ItemDispositivoModulo;
            if (item == null) return;

            var listaAtual = lvEventosCadastro.ItemsSource as List<ItemDispositivoModulo>;
            if (listaAtual != null)
            {
                listaAtual.Remove(item);
                lvEventosCadastro.ItemsSource = null;
                lvEventosCadastro.ItemsSource = listaAtual;
            }
            centralizar = true;
            Redimencionar(listaAtual?.Count ?? 0);
        }

        /// <summary>
        /// Removes an extra-access row after confirmation. In credential mode it queues a "D" write
        /// marked extra and pushes the credential through the same two routes as the resend
        /// handler. In group mode it reports the remaining extra module ids, excluding this row,
        /// through acessoExtraAdicionado.
        /// </summary>
        private void ExcluirModuloExtraClick(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn == null) return;
            var item = btn.DataContext as ItemDispositivoModulo;
            if (item == null || !item.IsNovoRegistro) return;

            var resultado = MessageBoxPersonalizada.Show(this,
                $"Deseja realmente excluir o acesso extra ao módulo \"{item.ModuloNome}\"?",
                "Confirmar exclusão", "warning", "YesNo");
            if (resultado != MessageBoxResult.Yes)
                return;

            List<ItemDispositivoModulo> listaAtual;
            if (dispositivo != null)
            {
                using (IntegradorDbContext dbContext = new IntegradorDbContext())
                {
                    var dispositivoModuloRepository = new MiveMex.DB.Repository.DispositivoModuloRepository(dbContext);
                    dispositivoModuloRepository.InsertOrUpdate(item.IdLocalDispositivo, item.ModuloId, "D", null, extra: true);
                    consultaAtiva = true;
                    visivelSempre = true;
                    if (GlobalVariables.Conectar_equipamentos == true)
                    {
                        _ = Task.Factory.StartNew(() =>
                        {
                            Controller.DispositivoController.EscreverDispositivos(item.IdLocalDispositivo);
                        });
                    }
                    else
                    {
                        _ = Task.Factory.StartNew(() =>
                        {
                            using (IntegradorDbContext context = new IntegradorDbContext())
                            {
                                Connectivity.SignalR.Client.HubClientController.CadastrarDispositivo(context.Dispositivo.FirstOrDefault(x => x.id_local == item.IdLocalDispositivo));
                            }
                        });
                    }
                }
            }
            else
            {
                acessoExtraAdicionado?.Invoke(listaItemDispositivoModulo.Where(x => x.IsNovoRegistro && x != item).Select(x => x.ModuloId).ToList());
            }

            // The row is removed both from the bound list and from listaItemDispositivoModulo, so
            // a later group reload, which keeps IsNovoRegistro rows, does not bring it back.
            listaAtual = lvEventosCadastro.ItemsSource as List<ItemDispositivoModulo>;
            if (listaAtual != null)
            {
                listaAtual.Remove(item);
                listaItemDispositivoModulo.Remove(item);
                lvEventosCadastro.ItemsSource = null;
                lvEventosCadastro.ItemsSource = listaAtual;
            }

            centralizar = true;
            Redimencionar(listaAtual?.Count ?? 0);
        }

        /// <summary>Grava o acesso extra em DispositivoModulo e atualiza a linha.</summary>
        private void SalvarNovoModulo(ItemDispositivoModulo item, ModuloItem moduloSelecionado)
        {
            using (IntegradorDbContext dbContext = new IntegradorDbContext())
            {
                var dispositivoModuloRepository = new MiveMex.DB.Repository.DispositivoModuloRepository(dbContext);
                item.ModuloId = moduloSelecionado.ModuloId;
                item.ModuloIdLocal = moduloSelecionado.ModuloIdLocal;
                item.ModuloNome = moduloSelecionado.ModuloNome;
                item.IsNovoRegistro = true;
                item.IsEditavel = false;
                item.ErroMensagem = "";
                item.CorStatus = COR_PROCESSANDO;
                _ = Task.Factory.StartNew(() =>
                {
                    Dispatcher.Invoke(() =>
                    {
                        CarregarListView();
                    });
                });
                if (dispositivo != null)
                {
                    // Queues an "I" write marked extra and pushes the credential to the equipment
                    // directly or through SignalR, the same way the resend handler does.
                    dispositivoModuloRepository.InsertOrUpdate(item.IdLocalDispositivo, moduloSelecionado.ModuloId, "I", null, extra: true);
                    consultaAtiva = true;
                    visivelSempre = true;
                    if (GlobalVariables.Conectar_equipamentos == true)
                    {
                        _ = Task.Factory.StartNew(() =>
                        {
                            Controller.DispositivoController.EscreverDispositivos(item.IdLocalDispositivo);
                        });
                    }
                    else
                    {
                        _ = Task.Factory.StartNew(() =>
                        {
                            using (IntegradorDbContext context = new IntegradorDbContext())
                            {
                                Connectivity.SignalR.Client.HubClientController.CadastrarDispositivo(context.Dispositivo.FirstOrDefault(x => x.id_local == item.IdLocalDispositivo));
                            }
                        });
                    }
                }
                else
                {
                    // In group mode nothing is written here. The caller receives every extra
                    // module id, including the one just saved.
                    acessoExtraAdicionado?.Invoke(listaItemDispositivoModulo.Where(x => x.IsNovoRegistro).Select(x => x.ModuloId).ToList());
                }
            }
        }

        /// <summary>
        /// Opens the editor of the credential that already owns the face, taken from
        /// IdLocalDispositivoDuplicado. A resident person opens NovoMorador, a resident vehicle
        /// NovoVeiculo, and a visitor or access authorization NovoVisitante. Other owners open
        /// nothing. The editor is modeless and owned by the main window.
        /// </summary>
        private void VisualizarCredencialButtonClick(object sender, RoutedEventArgs e)
        {

            using (IntegradorDbContext dbContext = new IntegradorDbContext())
            {
                Window janela = null;
                var button = sender as Button;
                DetalheErroDispositivo.ItemDispositivoModulo dispositivoJaCadastrado = button.DataContext as DetalheErroDispositivo.ItemDispositivoModulo;
                var dispositivoJaCadwstardo = dbContext.Dispositivo.FirstOrDefault(x => x.id_local == dispositivoJaCadastrado.IdLocalDispositivoDuplicado);
                if (dispositivoJaCadwstardo == null)
                    return;
                if (dispositivoJaCadwstardo.morador_id_local != null)
                {
                    if (dispositivoJaCadwstardo.morador?.pessoa_id_local != null)
                    {
                        janela = new NovoMorador(dispositivoJaCadwstardo.morador_id_local);
                    }
                    else if (dispositivoJaCadwstardo.morador?.veiculo_id_local != null)
                    {
                        janela = new NovoVeiculo(dispositivoJaCadwstardo.morador_id_local);
                    }
                }
                else if (dispositivoJaCadwstardo.visitante_id_local != null || dispositivoJaCadwstardo.autorizacao_acesso_id_local != null)
                {
                    janela = new NovoVisitante(dispositivoJaCadwstardo.visitante_id_local, dispositivoJaCadwstardo.autorizacao_acesso_id_local);

                }

                if (janela != null)
                {
                    janela.Owner = Application.Current.MainWindow;
                    janela.Show();
                }
            }
        }
    }
}
