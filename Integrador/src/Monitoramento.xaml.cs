/*
 * Drives a WPF monitoring panel for a condominium with four parts: a live list of access events,
 * with the newest one featured next to the residents of its unit; counters for visitors inside and
 * expired visitors; a list of device modules with their status; and a list of credentials whose
 * write to a module failed. Each loader opens its own IntegradorDbContext, does most of its
 * querying off the UI thread, and pushes results back through the Dispatcher.
 * AtualizarMonitoramento runs every loader, while the constructor, navigation and the condominium
 * combo trigger all or some of them. Event loads carry a version number so only the newest load
 * reaches the screen, and the previous event list also serves as a photo cache. The double-click
 * and button handlers ask for a login when nobody is logged in, check profile permissions, then
 * open register, module, parking or correspondence windows.
 */
using MiveMex;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Repository;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using MiveMex.Support;
using Integrador.Controller;
using Integrador.Utility;
using Integrador.View;
using Integrador.View.Control;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Dispositivo = MiveMex.DB.Model.Dispositivo;
using Util = Integrador.Utility.Util;

namespace Integrador
{
    /// <summary>
    /// Lógica interna para Monitoramento.xaml
    /// </summary>
    public partial class Monitoramento : UserControl, INavigationAware
    {
        /// <summary>
        /// Event list currently bound to lvEvento. It is replaced only inside Dispatcher calls in
        /// CarregarEventos and serves as the photo cache for the next load. CarregarEventoPrincipal
        /// treats it being empty as nothing to show, whatever event it receives.
        /// </summary>
        private List<EventoRepository.EventoConsulta> listaEventos = new List<EventoRepository.EventoConsulta>();
        /// <summary>
        /// Event currently featured in the main panel. CarregarEventoPrincipal sets it and the
        /// panel's open-register button reads it. It starts as an empty EventoConsulta rather than
        /// null.
        /// </summary>
        public EventoRepository.EventoConsulta eventoPrincipal = new EventoRepository.EventoConsulta();
        /// <summary>
        /// Unit of the featured event, used by the correspondence button. CarregarEventoPrincipal
        /// sets it when events exist, and CarregarEventos sets it back to null when the list comes
        /// back empty.
        /// </summary>
        public int? unidadeEventoPrincial;
        /// <summary>
        /// Counter raised with Interlocked.Increment on each CarregarEventos call, and a background
        /// load applies its result only if the counter still equals the number it drew. Example:
        /// loads 5 and 6 start and 6 finishes first and is shown; when 5 finishes it sees 6 and
        /// discards its result.
        /// </summary>
        private int versaoCarregamento;


        private readonly BackgroundWorker bgwEventos = new BackgroundWorker();
        /// <summary>
        /// Builds the panel in a fixed order: it fills the condominium combo, starts the first
        /// event load with the visibility check bypassed, then fills the module list. When a
        /// callback is given it is subscribed to abrirCorrespondencia, so the host receives a unit
        /// id whenever a correspondence button is pressed.
        /// </summary>
        public Monitoramento(Action<int>? callBackCorrespondecia = null)
        {
            InitializeComponent();
            CarregarComboCondominios();
            CarregarEventos(carregamentoInicial: true);
            CarregarModuloErro();


            // Ao carregar aba carregar eventos depois dos demais itens carregados
            // Possibilitando melhorar a ordem de carregamento dos dados
            this.Loaded += (sender, e) =>
            {
                // Condominium id 1160 gets different captions on the counter tiles, and
                // BtDentroCond_Click returns early for the same id. The caption change is posted
                // at Render priority once the control has loaded.
                if (GlobalVariables.ID_CONDOMINIO == 1160)
                {

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        tbAtivos.Text = "Dentro \n do condomínio";
                        tbTitleVisitante.Text = "Pessoas";
                    }, System.Windows.Threading.DispatcherPriority.Render);
                }
            };


            CarregarEventos();
            CarregarDispErro();
            // carregamentoInicial true skips the parent-visibility check, which would otherwise
            // stop the load while the control has no visible parent.
            CarregarStatusVisitantes(carregamentoInicial: true);

            if (callBackCorrespondecia != null)
            {
                abrirCorrespondencia += callBackCorrespondecia;
            }
        }


        // Trabalha no lugar do usecontrol load para dar mais performance, ele pode carregar o useControl antes de ser necessário
        public void OnNavigatedTo()
        {
            // Navigation triggers a full refresh each time the view is shown, not only the first
            // time.
            AtualizarMonitoramento();
        }

        public void OnNavigatedFrom()
        {
        }



        /// <summary>
        /// Atualiza todo o formulário de monitoramento
        /// </summary>
        public void AtualizarMonitoramento()
        {
            // When called on the UI thread, the method reschedules itself on the thread pool and
            // returns, so the database work below runs off the UI thread; on that second pass
            // CheckAccess is false and execution falls through. Exceptions from that pass are only
            // logged, because nothing awaits the task.
            if (this.Dispatcher.CheckAccess())
            {
                Task.Run(() =>
                {
                    try
                    {
                        AtualizarMonitoramento();
                    } 
                    catch (Exception ex)
                    {
                        LogManager.Add(null, LogTipo.ERROR, "Erro ao atualizar o monitoramento: " + ex.Message + " ----- " + ex.StackTrace);
                    }
                });

                return;
            }

            // CarregarEventos reads this.Parent, so it is run through the Dispatcher to make that
            // check happen on the UI thread, and from there it starts its own background task. The
            // remaining loaders run on this pool thread, one after another.
            this.Dispatcher.Invoke(() => CarregarEventos());
            CarregarComboCondominios();
            CarregarStatusVisitantes();
            CarregarDispErro();
            CarregarModuloErro();
        }


        public void CarregarComboCondominios()
        {
            // The combo is filled first; the layout below depends on how many items it ends up
            // with.
            Utility.Combo.CarregarComboCondominio(ref cbCondominio, true);


            this.Dispatcher.Invoke(() =>
            {
                // The selector row is shown at height 72 only when the combo holds more than two
                // items, and it collapses to height 0 otherwise. Example: three items show the
                // row, two hide it.
                if (cbCondominio.Items.Count > 2)
                {
                    rwCondominio.Height = new GridLength(72);
                    bdCondominio.Visibility = Visibility.Visible;

                    if (GlobalVariables.CONDOMINIO_SELECIONADO != null)
                    {
                        // Setting SelectedValue can raise cbCondominio_SelectionChanged, which
                        // reloads events, modules and counters for that selection.
                        cbCondominio.SelectedValue = GlobalVariables.CONDOMINIO_SELECIONADO;
                    }

                }
                else
                {
                    rwCondominio.Height = new GridLength(0);
                    bdCondominio.Visibility = Visibility.Collapsed;
                }
            });
        }



        /// <summary>
        /// Carrega o status dos equipamenros
        /// </summary>
        public void CarregarModuloErro(int? condPai = null)
        {
            // Gathers the in-memory module instances of each module family that is switched on in
            // GlobalVariables; families that are off add nothing. Only the Conectar_equipamentos
            // branch below uses this list.
            var moduloInstancias = new List<IModulo>();


            
                if (GlobalVariables.ModuloGuaritaAtivo())
                    moduloInstancias.AddRange(GlobalVariables.listGuaritas);
                

                if (GlobalVariables.BiometriaIpAtiva())
                    moduloInstancias.AddRange(GlobalVariables.listBiometrias);


                if (GlobalVariables.ControladoraCatracaAtiva())
                    moduloInstancias.AddRange(GlobalVariables.listCatracas);


                if (GlobalVariables.ControlIdAtiva())
                    moduloInstancias.AddRange(GlobalVariables.listControladoraControlId);


                if (GlobalVariables.LeitorCodBarrasAtivo())
                    moduloInstancias.AddRange(GlobalVariables.listLeitorCodBarras);


                if (GlobalVariables.IntelbrasCameraAtiva())
                    moduloInstancias.AddRange(GlobalVariables.listIntelbrasCamera);


                if (GlobalVariables.IntelbrasBiometriaAtiva())
                    moduloInstancias.AddRange(GlobalVariables.listIntelbrasBiometria);


                if (GlobalVariables.IntelbrasMip1000Ativo())
                    moduloInstancias.AddRange(GlobalVariables.listIntelbrasMip1000);


                if (GlobalVariables.IntelbrasControladoraAtiva())
                    moduloInstancias.AddRange(GlobalVariables.listIntelbrasControladora);


                if (GlobalVariables.HikvisionFacialAtivo())
                    moduloInstancias.AddRange(GlobalVariables.listHikvisionFacial);


                if (GlobalVariables.IntelbrasFacialAtivo())
                    moduloInstancias.AddRange(GlobalVariables.listIntelbrasFacial);


                if (GlobalVariables.MotorolaCameraAtiva())
                    moduloInstancias.AddRange(GlobalVariables.listMotorolaCamera);


                if (GlobalVariables.VirdiModuloAtivo())
                    moduloInstancias.AddRange(GlobalVariables.listVirdiModulo);


                if (GlobalVariables.SonoffAtivo())
                    moduloInstancias.AddRange(GlobalVariables.listSonoffs);


                if (GlobalVariables.ArduinoAtivo())
                    moduloInstancias.AddRange(GlobalVariables.listArduinos);


                if (GlobalVariables.BravasControladoraAtivo())
                    moduloInstancias.AddRange(GlobalVariables.listBravasControladora);


                if (GlobalVariables.QrCodeAtivo())
                    moduloInstancias.AddRange(GlobalVariables.listQrCode);


                if (GlobalVariables.XpeIntelbrasAtivo())
                    moduloInstancias.AddRange(GlobalVariables.listXpeIntelbras);


                if (GlobalVariables.Mio400Ativo()) { 
                    moduloInstancias.AddRange(GlobalVariables.listMio400);
                }

                if (GlobalVariables.IntelbrasCt3000Ativo())
                    moduloInstancias.AddRange(GlobalVariables.listIntelbrasCt3000);


            if (GlobalVariables.AlphadigiAtiva())
                moduloInstancias.AddRange(GlobalVariables.listAlphadigi);


            if (GlobalVariables.ZktecoAtiva())
                moduloInstancias.AddRange(GlobalVariables.listZkteco);


            // A fresh context for each call; it is disposed when the method ends, after the
            // synchronous Dispatcher updates below have run.
            using (var dbContext = new IntegradorDbContext())
            {
                // Ids of the live instances. EF turns Contains on this list into an IN filter, so
                // only the matching Modulo rows are read.
                var listModuloId = moduloInstancias.Select(x => x.ModuloId).ToList();
                List<Modulos> listModulosExibe;

                // With Conectar_equipamentos set, the rows are the modules this process holds
                // instances for, and their status comes from the instance. Otherwise the rows come
                // only from the database table, filtered by the active condominium and the
                // whitelist.
                if (GlobalVariables.Conectar_equipamentos)
                {
                    // Retorno com base no whitelist
                    var consultaModulosDb = dbContext.Modulo.Where(x => listModuloId.Contains(x.modulo)).Select(x => new
                    {
                        x.modulo,
                        x.nome,
                        x.data_ultima_interacao,
                        x.condominio_id,
                        x.status,
                        x.modulo_tipo_id
                    }).ToList();

                    // Inserido o status do modulo diretamente na lista de dispositivos
                    var modServico = new[] { 205, 203 };

                    // The join runs in memory between the live instances and their database rows,
                    // and inner-join semantics drop instances with no row. When condPai is given,
                    // only modules of that condominium are kept. Rows are sorted by the instance
                    // Status enum value, highest first, then by name. For module types 205 and 203
                    // the stored database status text is shown; every other type shows the
                    // description of the instance status.
                    listModulosExibe = (from a in moduloInstancias
                                        join b in consultaModulosDb on a.ModuloId equals b.modulo
                                        where condPai == null || b.condominio_id == condPai
                                        orderby a.Status descending, b.nome
                                        select new Modulos
                                        {
                                            ModuloNome = b.nome,
                                            Status = modServico.ToList().Contains(b.modulo_tipo_id.Value)
                                                ? b.status?.ToString() ?? ""
                                                : EnumDescription.GetDescription(a.Status),
                                            UltimoAcesso = b.data_ultima_interacao,
                                            IdModulo = b.modulo
                                        }).ToList();

                    foreach (var item in listModulosExibe)
                    {
                        // An empty status, such as a null database status on type 205 or 203,
                        // becomes "0", and the highlight check below counts "0" as a problem.
                        if (string.IsNullOrWhiteSpace(item.Status))
                        {
                            item.Status = "0";
                        }
                    }
                }
                else
                {
                    // Retorno com base no whitelist
                    listModulosExibe = dbContext.Modulo.Where(x =>
                        x.ativo &&
                        x.condominio_id == GlobalVariables.ID_CONDOMINIO &&
                        (
                            !GlobalVariables.Modulos.Any() ||
                            GlobalVariables.Modulos.Contains(x.modulo) ||
                            x.condominio_id == 222
                        )
                        )

                        .Select(x => new Modulos
                        {
                            ModuloNome = x.nome,
                            Status = x.status.ToString(),
                            UltimoAcesso = x.data_ultima_interacao,
                            IdModulo = x.modulo
                        }).ToList();

                    // Rows here come from the whitelist query above: active modules of
                    // ID_CONDOMINIO that are in GlobalVariables.Modulos, or any module when that
                    // list is empty, or modules with condominio_id 222. An empty status text
                    // becomes "0" so the int.Parse below has a number to read.
                    foreach (var item in listModulosExibe)
                    {
                        if (item.Status.ToString() == "")
                        {
                            item.Status = "0";
                        }
                    }

                    // Each numeric status is parsed, cast to the ModuloStatus enum and replaced
                    // with its description. Sorting then runs on that description text in
                    // descending order, so the order is alphabetical by description rather than by
                    // enum value, with ties broken by module name.
                    listModulosExibe = listModulosExibe.Select(x =>
                        {
                            x.Status = EnumDescription.GetDescription((MiveMex.Enumeration.ModuloStatus)int.Parse(x.Status));
                            return x;
                        })
                        .OrderByDescending(x => x.Status)
                        .ThenBy(x => x.ModuloNome).ToList();
                }



                // The count, the list and the highlight are set in three separate synchronous
                // Dispatcher calls. The number, its label and its underline switch to #fc6868 when
                // any row shows "DESCONECTADO" or "0"; otherwise they take the CorPrincipal
                // resource.
                Application.Current.Dispatcher.Invoke(() => tbEquipDesconectado.Text = listModulosExibe.Count().ToString());
                Application.Current.Dispatcher.Invoke(() => lvEquipDesconectado.ItemsSource = listModulosExibe);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (listModulosExibe.Any(x => x.Status == "DESCONECTADO" || x.Status == "0"))
                    {
                        tbEquipDesconectado.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#fc6868"));
                        tbEquipDesconectadoText.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#fc6868"));
                        linhaEquipErro.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#fc6868"));
                    }
                    else
                    {
                        tbEquipDesconectado.Foreground = Application.Current.Resources["CorPrincipal"] as SolidColorBrush;
                        tbEquipDesconectadoText.Foreground = Application.Current.Resources["CorPrincipal"] as SolidColorBrush;
                        linhaEquipErro.Stroke = Application.Current.Resources["CorPrincipal"] as SolidColorBrush;
                    }
                });
            }
        }



        /// <summary>
        /// Lists the active credentials whose last write to an active module failed, with their owner and module,
        /// and shows how many there are.
        /// </summary>
        public void CarregarDispErro()
        {
            using (var dbContext = new IntegradorDbContext())
            {
                // The joins are inner, so a credential whose Dispositivo or Modulo row is missing
                // or inactive is left out. Rows are ordered by dt_update, newest first. The owner
                // name is the resident's person name when morador_id_local is set, otherwise the
                // visitor's name when visitante_id_local is set, otherwise the access
                // authorization's name. Alteracao uses dt_update, or dt_insert when it is null.
                // ToList comes before the second Select so the dd/MM/yy HH:mm:ss formatting runs
                // in memory. Envio stays null when dt_salvo_modulo is null.
                var lista = (from dm in dbContext.DispositivoModulo
                             join d in dbContext.Dispositivo on dm.dispositivo_id_local equals d.id_local
                             join m in dbContext.Modulo on dm.modulo_id equals m.modulo
                             where dm.status == (int)DispositivoStatusEscrita.ERRO && d.ativo && m.ativo
                             orderby dm.dt_update descending
                             select new
                             {
                                 m.nome,
                                 pessoa = d.morador_id_local != null ? d.morador.pessoa.nome : d.visitante_id_local != null ? d.visitante.nome : d.autorizacao_acesso.nome,
                                 d.id_local,
                                 dm.status,
                                 dm.numero_tentativas,
                                 dm.dt_salvo_modulo,
                                 alteracao = dm.dt_update ?? dm.dt_insert
                             }).ToList()
                    .Select(x => new DispositivoRow
                    {
                        ModuloNome = x.nome,
                        PessoaNome = x.pessoa,
                        IdDispositivo = x.id_local,
                        Status = x.status,
                        Tentativas = x.numero_tentativas,
                        Envio = x.dt_salvo_modulo?.ToString("dd/MM/yy HH:mm:ss"),
                        Alteracao = x.alteracao.ToString("dd/MM/yy HH:mm:ss")
                    }).ToList();

                // Count and list are set together in one Dispatcher call; an empty result shows a
                // count of 0.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    tbDispErro.Text = lista.Count.ToString();
                    lvDispErro.ItemsSource = lista;
                });
            }
        }

        private class DispErro
        {
            public string ModuloNome { get; set; }
            public string PessoaNome { get; set; }
        }

        /// <summary>
        /// Row shape bound to lvEquipDesconectado. Status holds display text: an enum description,
        /// a raw database status, or "0". IdModulo is the value ListViewItem_MouseDoubleClick_2
        /// passes to ModuloStatus.
        /// </summary>
        private class Modulos
        {
            public int IdModulo { get; set; }
            public string ModuloNome { get; set; }
            public string Status { get; set; }
            public DateTime? UltimoAcesso { get; set; }
        }


        /// <summary>
        /// Carrega a quantidade de token gerados, visitantes expirados e visitantes no condominio
        /// </summary>
        public void CarregarStatusVisitantes(bool carregamentoInicial = false, int? visitantesExpirados = null, int? visitantesDentroCond = null)
        {
            // Ajuste de carregamento automatico:
            // Se o carregamento for automatico, ele deve ser chamado apenas uma vez no inicio da tela e não a cada 30 segundos
            // Se o carregamento for por atualizacao de monitoramento, ele so deve ser chamado se o usuario estiver no monitoramento
            if (!this.Dispatcher.Invoke(() =>
            {
                // The visibility test runs inside Dispatcher.Invoke because this method may be
                // called from a pool thread. A non-initial call goes on only when the parent
                // element exists and is Visible.
                if (!carregamentoInicial)
                {
                    var element = this.Parent as UIElement;
                    if (element == null)
                    {
                        return false;
                    }
                    return element.Visibility == Visibility.Visible;
                }
                return true;
            }))
            {
                return; 
            }


            // The counts are computed on a new task. When a caller already supplies a count, that
            // value is used and its query is skipped. Exceptions are only logged, so a failed load
            // leaves the previous numbers on screen.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var dentroCondominio = visitantesDentroCond ?? VisitanteController.GetVisitanteAtivos();

                    int expirados;
                    if (visitantesExpirados != null)
                    {
                        expirados = visitantesExpirados.Value;
                    }
                    else
                    {
                        using (var dbContext = new IntegradorDbContext())
                        {
                            // Expired visitors are counted by running QueryControleAcesso with
                            // expirado true, scoped by the current condominium, its parent and the
                            // combo selection, then taking Count.
                            expirados = VisitanteRepository.QueryControleAcesso(dbContext: dbContext,
                                                                        idConsulta: GlobalVariables.ID_CONDOMINIO,
                                                                        condominio_pai: GlobalVariables.COND_PAI,
                                                                        condominio_selecionado: GlobalVariables.CONDOMINIO_SELECIONADO,
                                                                        expirado: true).Count();
                        }
                    }

                    // Atualiza o ui
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        tbDentroCondominio.Text = dentroCondominio.ToString();
                        // Large numbers shrink the font: above 9999 it becomes 28, above 999 it
                        // becomes 34, and otherwise the size is left unchanged. Example: 1500 gets
                        // 34 and 12000 gets 28. A later, smaller count does not restore the
                        // original size.
                        if (dentroCondominio > 999)
                        {
                            if (dentroCondominio > 9999)
                            {
                                tbDentroCondominio.FontSize = 28;
                            }
                            else
                            {
                                tbDentroCondominio.FontSize = 34;
                            }
                        }


                        tbExpirados.Text = expirados.ToString();
                        // Any expired visitor switches the button to the btStyleVermelho resource,
                        // and zero switches it back to btStyle.
                        if (expirados > 0)
                        {
                            btExpirados.Style = (Style)this.FindResource("btStyleVermelho");
                        }
                        else
                        {
                            btExpirados.Style = (Style)this.FindResource("btStyle");
                        }

                        if (expirados > 999)
                        {
                            if (expirados > 9999)
                            {
                                tbExpirados.FontSize = 28;
                            }
                            else
                            {
                                tbExpirados.FontSize = 34;
                            }
                        }
                    }));
                }
                catch (Exception ex)
                {
                    LogManager.Add(null, LogTipo.ERROR, "Erro ao carregar status dos visitantes no monitoramento: " + ex.Message + " ----- " + ex.StackTrace);
                }
            });
        }

        /// <summary>
        /// Raised by ChamarCorrespondencia with a unit id; the constructor subscribes its callback
        /// here when one is supplied.
        /// </summary>
        public event Action<int>? abrirCorrespondencia;

        /// <summary>
        /// Carrega os eventos em tempo real do condominio
        /// </summary>
        public void CarregarEventos(bool carregamentoInicial = false)
        {
            // Ajuste de carregamento automatico:
            // Se o carregamento for automatico, ele deve ser chamado apenas uma vez no inicio da tela e não a cada 30 segundos
            // Se o carregamento for por atualizacao de monitoramento, ele so deve ser chamado se o usuario estiver no monitoramento
            var element = this.Parent as UIElement;
            if (!carregamentoInicial)
            {
                if (element == null || element.Visibility != Visibility.Visible)
                {
                    return;
                }
            }


            // The version is taken on the calling thread before the task starts, so call order,
            // not finish order, decides which load wins.
            int versao = Interlocked.Increment(ref versaoCarregamento);
            Task.Factory.StartNew(() =>
            {
                using (var dbContext = new IntegradorDbContext())
                {
                    EventoRepository eventoRepository = new EventoRepository(dbContext);

                    // A null CONDOMINIO_SELECIONADO is passed as 0.
                    var resultado = eventoRepository.GetEventosMonitoramento(GlobalVariables.Modulos, GlobalVariables.FiltroEventos, GlobalVariables.CONDOMINIO_SELECIONADO ?? 0);

                    // Caso o filtro estiver para multiplos condominios
                    // Virá a informação do condominio do registro de evento
                    if (GlobalVariables.LISTA_CONDOMINIO_ID?.Any() == true)
                    {
                        // When several condominiums are configured, each unit name gets its
                        // condominium name as a prefix. Example: condominium A and unit 101 give
                        // "A - 101".
                        resultado.listaEventos = resultado.listaEventos.Select(x =>
                        {
                            x.UnidadeNome = $"{x.CondominioNome} - {x.UnidadeNome}";
                            return x;
                        }).ToList();
                    }


                    // Caso a foto 3x4 não esteja carregada
                    // Ele volta a pegar na lista antiga ou busca do banco
                    var cacheImagem = new Dictionary<int, EventoRepository.EventoConsulta>();
                    // Previous events are indexed by IdLocal, and a later duplicate IdLocal
                    // overwrites an earlier one. Events already on screen reuse their photo, and
                    // new ones read Foto here on the worker thread, before the list is handed to
                    // the UI.
                    foreach (var fotoAntiga in listaEventos ?? new List<EventoRepository.EventoConsulta>())
                        cacheImagem[fotoAntiga.IdLocal] = fotoAntiga;

                    var eventos = resultado.listaEventos;
                    if (eventos.Count > 0)
                    {
                        // The first event in the query result is the one featured. Its residents
                        // and correspondence flag are queried here on the worker thread, so the UI
                        // call below only assigns values.
                        var ultimoEvento = eventos.FirstOrDefault();

                        foreach (var eventoAtual in eventos)
                        {
                            EventoRepository.EventoConsulta eventoComFoto;
                            // Tenta recuperar a foto do evento antigo
                            if (cacheImagem.TryGetValue(eventoAtual.IdLocal, out eventoComFoto))
                            {
                                eventoAtual.Foto = eventoComFoto.Foto;
                                continue;
                            }

                            _ = eventoAtual.Foto;
                        }

                        var residentes = ConsultarResidentes(ultimoEvento);
                        var correspondenciaAtiva = ConsultarCorrespondenciaAtiva(ultimoEvento.UnidadeID);
                        this.Dispatcher.Invoke(() =>
                        {
                            // A newer CarregarEventos call has started since this one, so this
                            // result is dropped.
                            if (versao != versaoCarregamento)
                                return;
                            listaEventos = eventos;
                            lvEvento.ItemsSource = listaEventos;
                            ExibirResidentes(ultimoEvento, residentes);
                            CarregarEventoPrincipal(ultimoEvento, correspondenciaAtiva);
                        });
                    }
                    else
                    {
                        // With no events the panel is reset. An empty EventoConsulta goes through
                        // the same display methods, and because listaEventos is now empty,
                        // CarregarEventoPrincipal clears the texts and shows the default photo.
                        // The unit is set back to null and both action buttons are hidden.
                        this.Dispatcher.Invoke(() =>
                        {
                            if (versao != versaoCarregamento)
                                return;
                            listaEventos = eventos;
                            lvEvento.ItemsSource = listaEventos;
                            var eventoVazio = new EventoRepository.EventoConsulta();
                            ExibirResidentes(eventoVazio, new List<Residente>());
                            CarregarEventoPrincipal(eventoVazio, false);
                            unidadeEventoPrincial = null;
                            btCorrespondencia.Visibility = Visibility.Collapsed;
                            btAbrirCadastro.Visibility = Visibility.Collapsed;
                        });
                    }
                }
            });
        }

        /// <summary>
        /// Every foreground and the background are reset to the neutral colors first, so alert
        /// colors from the previously featured event never carry over. A null event stops right
        /// after this reset.
        /// </summary>
        private void CarregarEventoPrincipal(EventoRepository.EventoConsulta ev, bool? correspondenciaAtiva = null)
        {
            eventoPrincipal = ev;
            bdPrincipal.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
            tbNomePrincipal.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#666666"));
            tbUnidadePrincipal.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#919191"));
            btCorrespondencia.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#919191"));
            btAbrirCadastro.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#919191"));

            tbIconeTipo.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#919191"));
            tbTipo.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#919191"));
            tbEventoNomePrincipal.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#919191"));
            tbDataPrincipal.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#919191"));
            tbSerialPrincipal.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#919191"));
            tbModuloSaida.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#919191"));

            if (ev == null)
            {
                return;
            }


            // The branch depends on listaEventos, not on ev, so an empty EventoConsulta passed
            // while events are listed would still take this branch.
            if (listaEventos.Any())
            {
                tbNomePrincipal.Text = ev.MoradorNome;
                tbUnidadePrincipal.Text = ev.UnidadeNome;

                tbIconeTipo.Text = ev.TipoPessoaIcone;
                tbTipo.Text = ev.TipoPessoaNome;

                tbDataPrincipal.Text = ev.Data.ToString("dd/MM/yy HH:mm:ss");
                tbEventoNomePrincipal.Text = ev.EventoTipoNome;
                tbSerialPrincipal.Text = ev.DispositivoSerial;
                tbModuloSaida.Text = ev.ModuloNome + " | " + ev.SaidaNome;
                unidadeEventoPrincial = ev.UnidadeID;

                // The open-register button appears only when the event links to a resident, a
                // visitor or an access authorization.
                if (ev.MoradorIdLocal != null || ev.VisitanteIdLocal != null || ev.AutorizacaoIdLocal != null)
                {
                    btAbrirCadastro.Visibility = Visibility.Visible;
                }
                else
                {
                    btAbrirCadastro.Visibility = Visibility.Collapsed;
                }

                // CarregarEventos passes a flag it computed off the UI thread. A double-click
                // passes null, so the database is queried here on the UI thread.
                if (correspondenciaAtiva == true || (correspondenciaAtiva == null && ConsultarCorrespondenciaAtiva(unidadeEventoPrincial)))
                {
                    btCorrespondencia.Visibility = Visibility.Visible;
                }
                else
                {
                    btCorrespondencia.Visibility = Visibility.Collapsed;
                }

                // Denied, refused, blacklisted, pending and similar event types, or an event whose
                // UnidadeInadiplente is true, turn the panel into an alert. INTERFONE_RECUSADO and
                // AGUARDANDO_LIBERACAO use #FE8B5B, LISTA_NEGRA uses #232423, and the rest use
                // #fc6868. All of them switch to white text and the white residents item style.
                if (
                ev.EventoTipo == (int)EventoTipoGeral.ACESSO_NEGADO ||
                ev.EventoTipo == (int)EventoTipoGeral.INTERFONE_RECUSADO ||
                ev.EventoTipo == (int)EventoTipoGeral.NAO_CADASTRADO ||
                ev.EventoTipo == (int)EventoTipoGeral.CONTROLE_VAGAS_RECUSADO ||
                ev.EventoTipo == (int)EventoTipoGeral.ZONA_TEMPO_RECUSADO ||
                ev.EventoTipo == (int)EventoTipoGeral.ANTIPASSBACK_RECUSADO ||
                ev.UnidadeInadiplente == true ||
                ev.EventoTipo == (int)EventoTipoGeral.LISTA_NEGRA ||
                ev.EventoTipo == (int)EventoTipoGeral.AGUARDANDO_LIBERACAO ||
                ev.EventoTipo == (int)EventoTipoGeral.ANTICLONAGEM ||
                ev.EventoTipo == (int)EventoTipoGeral.NEGADO_ADMINISTRACAO)
                {
                    if (ev.EventoTipo == (int)EventoTipoGeral.INTERFONE_RECUSADO || ev.EventoTipo == (int)EventoTipoGeral.AGUARDANDO_LIBERACAO)
                    {
                        bdPrincipal.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FE8B5B"));
                    }
                    else if (ev.EventoTipo == (int)EventoTipoGeral.LISTA_NEGRA)
                    {
                        bdPrincipal.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#232423"));
                    }
                    else
                    {
                        bdPrincipal.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#fc6868"));
                    }
                        

                    tbNomePrincipal.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
                    tbUnidadePrincipal.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
                    btCorrespondencia.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
                    btAbrirCadastro.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));

                    tbIconeTipo.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
                    tbTipo.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
                    tbDataPrincipal.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
                    tbEventoNomePrincipal.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
                    tbSerialPrincipal.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
                    tbModuloSaida.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
                    tbResidentesUnidade.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));

                   
                   lvResidentes.ItemContainerStyle = (Style)FindResource("ListViewItemStyleResidentesUnidadeBranco");
                }
                else
                {
                    lvResidentes.ItemContainerStyle = (Style)FindResource("ListViewItemStyleResidentesUnidade");
                }

                // This needs a non-null Foto: a string is read as a URI, and anything else is cast
                // to byte[] and converted to an image.
                if (ev.Foto.GetType() == typeof(string))
                {
                    Uri uri = new Uri((string)ev.Foto);
                    imgFotoPrincipal.ImageSource = new BitmapImage(uri);
                }
                else
                {
                    imgFotoPrincipal.ImageSource = ImageUtils.ByteArrayToImageSource((byte[])ev.Foto);
                }
            }
            else
            {
                // Empty list: the text fields are blanked and the photo from
                // CAMINHO_FOTO_MORADOR_PADRAO is shown. The buttons keep their previous visibility
                // here; CarregarEventos hides them itself.
                tbNomePrincipal.Text = "";
                tbUnidadePrincipal.Text = "";
                tbIconeTipo.Text = "";
                tbTipo.Text = "";
                tbDataPrincipal.Text = "";
                tbEventoNomePrincipal.Text = "";
                tbSerialPrincipal.Text = "";
                tbModuloSaida.Text = "";
                imgFotoPrincipal.ImageSource = new BitmapImage(new Uri(GlobalVariables.CAMINHO_FOTO_MORADOR_PADRAO));
            }
        }

        /// <summary>
        /// Font color for resident names: white for the five denial types listed, or when
        /// Inadiplente is true, and grey otherwise. Inadiplente counts only when EventoTipo is not
        /// null. INTERFONE_RECUSADO, LISTA_NEGRA, AGUARDANDO_LIBERACAO, ANTICLONAGEM and
        /// NEGADO_ADMINISTRACAO stay grey here, although they turn the main panel into an alert.
        /// </summary>
        private string getCorFonte(int? EventoTipo, bool Inadiplente = false)
        {
            if (EventoTipo != null)
            {
                if (
                EventoTipo == (int)EventoTipoGeral.ACESSO_NEGADO ||
                EventoTipo == (int)EventoTipoGeral.NAO_CADASTRADO ||
                EventoTipo == (int)EventoTipoGeral.CONTROLE_VAGAS_RECUSADO ||
                EventoTipo == (int)EventoTipoGeral.ZONA_TEMPO_RECUSADO ||
                EventoTipo == (int)EventoTipoGeral.ANTIPASSBACK_RECUSADO ||
                Inadiplente
                )
                {
                    return "#FFFFFF";
                }
            }
            return "#919191";
        }

        /// <summary>
        /// Row bound to lvResidentes; CorFonte holds a hex color string taken from getCorFonte.
        /// </summary>
        public class Residente
        {
            public int MoradorIdLocal { get; set; }

            private string foto;
            public string Foto
            {
                // Foto is resolved lazily. The first read asks GaleriaRepository for the
                // resident's image path, falls back to FOTO_PADRAO_MORADOR when that is null, and
                // caches the result. Later reads return the cached value, and a set replaces it.
                get => foto ??= GaleriaRepository.GetImagePath(MoradorIdLocal, null, null, false) ?? GlobalVariables.FOTO_PADRAO_MORADOR;
                set => foto = value;
            }



            public string Nome { get; set; }
            public string CorFonte { get; set; }
        }

        public void CarregarResidentes(EventoRepository.EventoConsulta ev)
        {
            // Queries and displays in a single call on the caller's thread; the display step
            // touches controls, so the caller must be on the UI thread.
            ExibirResidentes(ev, ConsultarResidentes(ev));
        }

        private List<Residente> ConsultarResidentes(EventoRepository.EventoConsulta ev)
        {


            // A null UnidadeID is mapped to 0 before the query.
            int unidadeId = ev.UnidadeID ?? 0;

            using (var dbContext = new IntegradorDbContext())
            {
                // Only active residents with a linked person are read. Sorting and the limit of 15
                // happen in memory after ToList, so all matching rows are loaded first. Each kept
                // name is cut to its first word and passed to PrimeiraEmMaiusculo; for example,
                // "FIRST SECOND" becomes "FIRST" before that call. Foto is read so its lookup runs
                // now, which is the worker thread when CarregarEventos is the caller.
                return dbContext.Morador.Where(x => x.unidade_id == unidadeId && x.ativo && x.pessoa_id_local != null).Select(x => new Residente
                {
                    MoradorIdLocal = x.id_local,
                    Nome = x.pessoa.nome
                })
                .ToList()
                .OrderBy(x => x.Nome)
                .Take(15)
                .Select(x =>
                {
                    x.Nome = x.Nome.Split(' ')[0].PrimeiraEmMaiusculo();
                    x.CorFonte = getCorFonte(ev.EventoTipo, ev.UnidadeInadiplente ?? false);
                    var _ = x.Foto;
                    return x;
                }).ToList();
            }
        }

        private void ExibirResidentes(EventoRepository.EventoConsulta ev, List<Residente> ListaResidentes)
        {

            // The header is white only for the five denial types or when UnidadeInadiplente is
            // true. Unlike getCorFonte, this counts the unit flag even when the event has no type.
            // ev must be non-null.
            tbResidentesUnidade.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#666666"));
            tbResidentesUnidade.Text = "Residentes da unidade";
            if (ev.EventoTipo == (int)EventoTipoGeral.ACESSO_NEGADO || ev.EventoTipo == (int)EventoTipoGeral.NAO_CADASTRADO || ev.EventoTipo == (int)EventoTipoGeral.CONTROLE_VAGAS_RECUSADO || ev.EventoTipo == (int)EventoTipoGeral.ZONA_TEMPO_RECUSADO || ev.EventoTipo == (int)EventoTipoGeral.ANTIPASSBACK_RECUSADO || ev.UnidadeInadiplente == true)
            {
                tbResidentesUnidade.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
            }
            lvResidentes.ItemsSource = ListaResidentes;

            // An empty resident list blanks the header text, so no caption stands over an empty
            // list.
            if (ListaResidentes.Count() == 0)
            {
                tbResidentesUnidade.Text = "";
            }
        }

        private static bool ConsultarCorrespondenciaAtiva(int? unidadeId)
        {
            using (var dbContext = new IntegradorDbContext())
            {
                // True only when at least one Condominio row has avisa_correspondencia set and the
                // given unit has correspondencia_ativa. Because of &&, the unit query runs only
                // when the first query is true.
                return dbContext.Condominio.Any(x => x.avisa_correspondencia == true) &&
                    dbContext.Unidade.Where(x => x.unidade == unidadeId).Any(x => x.correspondencia_ativa == true);
            }
        }

        public class Usuario
        {
            public BitmapImage Foto { get; set; }
            public string Nome { get; set; }
            public string Unidade { get; set; }
            public string Receptor { get; set; }
            public string DataEvento { get; set; }
            public string Serial { get; set; }
        }

        /// <summary>
        /// Troca o menu para a aba visitantes e habilita a opção exibir dentro do condominio
        /// </summary>
        private void BtDentroCond_Click(object sender, RoutedEventArgs e)
        {
            // The same id 1160 as the caption change in the constructor; for that condominium the
            // tile does nothing.
            if (GlobalVariables.ID_CONDOMINIO == 1160)
            {
                return;
            }

            // With nobody logged in, a modal login opens, and after a successful login the user
            // needs CON on VDS.COND.MORADOR or VDS.COND.AUTOMOVEL. A user who was already logged
            // in skips that check and goes straight to the visitor permission below.
            if (GlobalVariables.PessoaLogada == null)
            {
                Window login = new Login()
                {
                    Owner = GlobalVariables.MainWindow
                };

                login.ShowDialog();

                if (GlobalVariables.PessoaLogada != null)
                {
                    GlobalVariables.MainWindow.CarregarDadosLogin();
                    bool moradorAccess = Util.VerificarPermissao(GlobalVariables.PessoaLogada.nivel, "VDS.COND.MORADOR", "CON");
                    bool automovelAccess = Util.VerificarPermissao(GlobalVariables.PessoaLogada.nivel, "VDS.COND.AUTOMOVEL", "CON");
                    if (!moradorAccess && !automovelAccess)
                    {
                        return;
                    }

                }
                else
                {
                    return;
                }
            }

            // This overload also receives MainWindow.btVisita by ref. The visitors menu opens,
            // filtered to active visits, only when CON on VDS.COND.VISITANTE passes.
            if (!Util.VerificarPermissao(GlobalVariables.PessoaLogada.nivel, "VDS.COND.VISITANTE", ref GlobalVariables.MainWindow.btVisita, "CON"))
                return;

            GlobalVariables.MainWindow.SelecionarMenuVisitante(visitasAtivas: true);
        }


        /// <summary>
        /// Exibe detalhes no evento selecionado
        /// </summary>
        private void HandleDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Residents load synchronously right after the panel here, and since no correspondence
            // flag is passed, CarregarEventoPrincipal queries it.
            var item = ((ListViewItem)sender).Content as EventoRepository.EventoConsulta;
            if (item == null)
            {
                return;
            }
            
            CarregarEventoPrincipal(item);
            CarregarResidentes(item);
        }
        private void BtExpirados_Click(object sender, RoutedEventArgs e)
        {
            // Follows the same login and permission sequence as BtDentroCond_Click, without the
            // 1160 exit, and ends in the visitors menu filtered to expired visitors.
            if (GlobalVariables.PessoaLogada == null)
            {
                Window login = new Login()
                {
                    Owner = GlobalVariables.MainWindow
                };

                login.ShowDialog();

                if (GlobalVariables.PessoaLogada != null)
                {
                    GlobalVariables.MainWindow.CarregarDadosLogin();
                    bool moradorAccess = Util.VerificarPermissao(GlobalVariables.PessoaLogada.nivel, "VDS.COND.MORADOR", "CON");
                    bool automovelAccess = Util.VerificarPermissao(GlobalVariables.PessoaLogada.nivel, "VDS.COND.AUTOMOVEL", "CON");
                    if (!moradorAccess && !automovelAccess)
                    {
                        return;
                    }

                }
                else
                {
                    return;
                }
            }

            if (!Util.VerificarPermissao(GlobalVariables.PessoaLogada.nivel, "VDS.COND.VISITANTE", ref GlobalVariables.MainWindow.btVisita, "CON"))
                return;

            GlobalVariables.MainWindow.SelecionarMenuVisitante(expirados: true);
        }


        private void ListViewItem_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            EventoRepository.EventoConsulta eventoClique = ((ListViewItem)sender).Content as EventoRepository.EventoConsulta;
            if (eventoClique == null)
            {
                return;
            }

            // The featured panel is filled first and the UI is allowed to render. The residents
            // query is then queued back onto the Dispatcher from a pool task, so it still runs on
            // the UI thread, but after the panel update.
            CarregarEventoPrincipal(eventoClique);
            Util.AllowUIToUpdate();
            Task.Run(() =>

                {
                    this.Dispatcher.Invoke(() => CarregarResidentes(eventoClique));
                }
            );

        }

        private void DispErro_Click(object sender, RoutedEventArgs e)
        {
            // Switches the lower area to the failed-credential list: its tab gets opacity 1 and
            // its underline, and the module tab drops to 0.6. EqpDesconectados_Click does the
            // reverse.
            linhaEquipErro.Visibility = Visibility.Collapsed;
            linhaDispErro.Visibility = Visibility.Visible;

            lvDispErro.Visibility = Visibility.Visible;
            lvEquipDesconectado.Visibility = Visibility.Collapsed;

            dispErro.Opacity = 1;
            eqpDesconectados.Opacity = 0.6;
        }

        private void EqpDesconectados_Click(object sender, RoutedEventArgs e)
        {
            linhaEquipErro.Visibility = Visibility.Visible;
            linhaDispErro.Visibility = Visibility.Collapsed;

            lvDispErro.Visibility = Visibility.Collapsed;
            lvEquipDesconectado.Visibility = Visibility.Visible;

            dispErro.Opacity = 0.6;
            eqpDesconectados.Opacity = 1;
        }

        /// <summary>
        /// Row shape bound to lvDispErro. Envio and Alteracao are preformatted text, and
        /// IdDispositivo is the key the double-click handler looks up.
        /// </summary>
        public class DispositivoRow
        {
            public string ModuloNome { get; set; }

            public string PessoaNome { get; set; }

            public int IdDispositivo { get; set; }

            public int Operacao { get; set; }

            public int Status { get; set; }

            public int Tentativas { get; set; }

            public string Envio { get; set; }

            public string Alteracao { get; set; }

        }



        private void ListViewItem_MouseDoubleClick_1(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Opens the register behind a failing credential. After a login if needed, the
            // Dispositivo is reloaded by id, and nothing happens if it no longer exists.
            using (var dbContext = new IntegradorDbContext())
            {
                Window window = null;
                var dispositivoRow = ((ListViewItem)sender).Content as DispositivoRow;
                if (GlobalVariables.PessoaLogada == null)
                {
                    Window login = new Login()
                    {
                        Owner = GlobalVariables.MainWindow
                    };

                    login.ShowDialog();

                    if (GlobalVariables.PessoaLogada != null)
                        GlobalVariables.MainWindow.CarregarDadosLogin();
                    else
                        return;
                }

                Dispositivo dispositivo = dbContext.Dispositivo.FirstOrDefault(x => x.id_local == dispositivoRow.IdDispositivo);
                if (dispositivo == null)
                {
                    return;
                }

                // A resident linked to a person needs CON on VDS.COND.AUTOMOVEL and opens
                // NovoVeiculo when the resident has a vehicle; otherwise it needs DET on
                // VDS.COND.MORADOR and opens NovoMorador. Visitors and access authorizations need
                // CON on VDS.COND.VISITANTE. Any other credential opens nothing.
                if (dispositivo.morador_id_local != null && dispositivo.morador?.pessoa_id_local != null)
                {
                    bool abreVeiculo = dispositivo.morador?.veiculo_id_local != null;
                    if (!Util.VerificarPermissao(GlobalVariables.PessoaLogada.nivel, abreVeiculo ? "VDS.COND.AUTOMOVEL" : "VDS.COND.MORADOR", abreVeiculo ? "CON" : "DET"))
                    {
                        MessageBoxPersonalizada.Show(Window.GetWindow(this), "Seu perfil de acesso não possui autorização para abrir este cadastro. Caso essa funcionalidade seja necessária, solicite a liberação ao administrador do sistema.", "Acesso negado", "warning", "OK", null);
                        return;
                    }
                    window = abreVeiculo ? new NovoVeiculo((int)dispositivo.morador_id_local) : new NovoMorador(dispositivo.morador_id_local);
                }
                else if (dispositivo.visitante_id_local != null || dispositivo.autorizacao_acesso_id_local != null)
                {
                    if (!Util.VerificarPermissao(GlobalVariables.PessoaLogada.nivel, "VDS.COND.VISITANTE", "CON"))
                    {
                        MessageBoxPersonalizada.Show(Window.GetWindow(this), "Seu perfil de acesso não possui autorização para abrir este cadastro. Caso essa funcionalidade seja necessária, solicite a liberação ao administrador do sistema.", "Acesso negado", "warning", "OK", null);
                        return;
                    }
                    window = new NovoVisitante(dispositivo.visitante_id_local, dispositivo.autorizacao_acesso_id_local);
                }


                // The window opens modeless and is owned by the main window.
                if (window != null)
                {
                    window.Owner = Application.Current.MainWindow;
                    window.Show();
                }
            }
        }

        private void ListViewItem_MouseDoubleClick_2(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only the logged-in person equal to PESSOA_ADMINCA may open the ModuloStatus window
            // for the clicked module; for everyone else the double-click does nothing.
            if (GlobalVariables.PessoaLogada?.pessoa == GlobalVariables.PESSOA_ADMINCA)
            {
                var moduloRow = ((ListViewItem)sender).Content as Modulos;

                using (var dbContext = new IntegradorDbContext())
                {
                    Modulo module = dbContext.Modulo.FirstOrDefault(x => x.modulo == moduloRow.IdModulo);
                }

                var modulo = new ModuloStatus(moduloRow.IdModulo)
                {
                    Owner = Application.Current.MainWindow
                };
                modulo.Show();
            }
        }

        private void btCorrespondencia_Click(object sender, RoutedEventArgs e)
        {
            // Uses the featured event's unit; nothing happens while it is null.
            if (unidadeEventoPrincial != null)
            {
                ChamarCorrespondencia(unidadeEventoPrincial);
            }
        }

        private void btCorrespondenciaListView_Click(object sender, RoutedEventArgs e)
        {
            // Uses the unit of the event behind the clicked row button, read from the button's
            // DataContext.
            var btn = sender as Button;
            var evento = btn.DataContext as EventoRepository.EventoConsulta;

            if (evento != null)
            {
                ChamarCorrespondencia(evento.UnidadeID);
            }
        }

        private void ChamarCorrespondencia(int? unidadeId)
        {
            // A null unit is ignored, and with no subscriber the null-conditional call does
            // nothing.
            if (unidadeId == null)
                return;

            this.abrirCorrespondencia?.Invoke(unidadeId.Value);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

            string hexStr = "00A2651F";

            // Remove o 00 inicial se o hexadecimal tiver 8 caracteres
            if (hexStr.Length == 8 && hexStr.StartsWith("00"))
            {
                hexStr = hexStr.Substring(2);
            }

            hexStr = "00651F";


            // Remove o 00 inicial se o hexadecimal tiver 8 caracteres
            if (hexStr.Length == 8 && hexStr.StartsWith("00"))
            {
                hexStr = hexStr.Substring(2);
            }
        }

        public void AbrirCadastro(EventoRepository.EventoConsulta eventoConsulta)
        {
            // Opens the register that matches the event and checks no permissions; the callers do
            // that. A resident with a vehicle opens NovoVeiculo, and any other resident opens
            // NovoMorador, kept on MainWindow.novoMorador. A visitor or an authorization goes to
            // ShowNovoVisitanteWith, which takes the authorization id first. An event with none of
            // these ids opens nothing.
            if (eventoConsulta == null)
                return;

            if (eventoConsulta.MoradorIdLocal != null)
            {
                if (eventoConsulta.Veiculo != null)
                {
                    var novoVeiculo = new NovoVeiculo(eventoConsulta.MoradorIdLocal);
                    novoVeiculo.Owner = Application.Current.MainWindow;
                    novoVeiculo.Show();
                }
                else
                {
                    GlobalVariables.MainWindow.novoMorador = new NovoMorador(eventoConsulta.MoradorIdLocal);
                    GlobalVariables.MainWindow.novoMorador.Owner = Application.Current.MainWindow;
                    GlobalVariables.MainWindow.novoMorador.Show();
                }

            }
            else if (eventoConsulta.VisitanteIdLocal != null || eventoConsulta.AutorizacaoIdLocal != null)
            {
                GlobalVariables.MainWindow.ShowNovoVisitanteWith(eventoConsulta.AutorizacaoIdLocal, eventoConsulta.VisitanteIdLocal);
            }
        }

        private void ListViewItem_AbrirCadastro(object sender, MouseButtonEventArgs e)
        {
        }

        private void ListViewItem_AbrirCadastro_click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            // The event comes from the clicked button's DataContext.
            var eventoConsulta = btn.DataContext as EventoRepository.EventoConsulta;


            // A cancelled login returns without opening anything.
            if (GlobalVariables.PessoaLogada == null)
            {
                Window login = new Login()
                {
                    Owner = GlobalVariables.MainWindow
                };

                login.ShowDialog();

                if (GlobalVariables.PessoaLogada != null)
                    GlobalVariables.MainWindow.CarregarDadosLogin();
                else
                    return;
            }


            // Pessoa is checked first, then Veiculo; each needs its own permission.
            if (eventoConsulta.Pessoa != null)
            {
                if (!Util.VerificarPermissao(GlobalVariables.PessoaLogada?.nivel, "VDS.COND.MORADOR", "DET"))
                {
                    MessageBoxPersonalizada.Show(Window.GetWindow(this), "Seu perfil de acesso não possui autorização para abrir este cadastro. Caso essa funcionalidade seja necessária, solicite a liberação ao administrador do sistema.", "Acesso negado", "warning", "OK", null);
                    return;
                }
            }
            if (eventoConsulta.Veiculo != null)
            {
                if (!Util.VerificarPermissao(GlobalVariables.PessoaLogada.nivel, "VDS.COND.AUTOMOVEL", "CON"))
                {
                    MessageBoxPersonalizada.Show(Window.GetWindow(this), "Seu perfil de acesso não possui autorização para abrir este cadastro. Caso essa funcionalidade seja necessária, solicite a liberação ao administrador do sistema.", "Acesso negado", "warning", "OK", null);
                    return;
                }
            }

            AbrirCadastro(eventoConsulta);
        }

        private void ListViewItem_AbrirCadastro_click_EventoPrincipal(object sender, RoutedEventArgs e)
        {
            // Works on the featured event rather than a row. Both permissions are computed up
            // front, and a denial message appears when Pessoa is set without morador access or
            // Veiculo is set without vehicle access.
            var eventoConsulta = eventoPrincipal;


            if (GlobalVariables.PessoaLogada == null)
            {
                Window login = new Login()
                {
                    Owner = GlobalVariables.MainWindow

                };

                login.ShowDialog();

                if (GlobalVariables.PessoaLogada != null)
                    GlobalVariables.MainWindow.CarregarDadosLogin();
                else
                    return;
            }

            var acessoMorador = Util.VerificarPermissao(GlobalVariables.PessoaLogada?.nivel, "VDS.COND.MORADOR", "DET");
            var acessoVeiculo = Util.VerificarPermissao(GlobalVariables.PessoaLogada.nivel, "VDS.COND.AUTOMOVEL", "CON");
            if ((eventoConsulta.Pessoa != null && !acessoMorador) ||
                (eventoConsulta.Veiculo != null && !acessoVeiculo))
            {
                MessageBoxPersonalizada.Show(System.Windows.Window.GetWindow(this), "Seu perfil de acesso não possui autorização para abrir este cadastro. Caso essa funcionalidade seja necessária, solicite a liberação ao administrador do sistema.", "Acesso negado", "warning", "OK", null);
                return;
            }

            AbrirCadastro(eventoConsulta);
        }

        /// <summary>
        /// Carrega e salva valor do combo desse controle
        /// Mostra devidamente local selecionado apenas nesse combo
        /// </summary>
        public void cbCondominio_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedValue is parsed as an int and stored globally, where the other loaders read
            // it. Events and visitor counts reload with the visibility check bypassed. Modules
            // reload filtered by that condominium, and 0 is passed as null, which means no
            // condominium filter.
            if (cbCondominio.SelectedValue != null)
            {
                GlobalVariables.CONDOMINIO_SELECIONADO = int.Parse(cbCondominio.SelectedValue?.ToString() ?? "0");

                CarregarEventos(carregamentoInicial: true);
                CarregarModuloErro(GlobalVariables.CONDOMINIO_SELECIONADO == 0 ? null : GlobalVariables.CONDOMINIO_SELECIONADO);

                CarregarStatusVisitantes(carregamentoInicial: true);

                // Passes true to GerenciarVisibilidadeBotoeira each time the selection changes.
                GlobalVariables.MainWindow.GerenciarVisibilidadeBotoeira(true);
            }
        }

        private void btLiberarVaga_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            // The event comes from the clicked row button's DataContext, and its UnidadeID is
            // passed to ControleVagasJanela, which opens modally over the main window.
            var evento = btn.DataContext as EventoRepository.EventoConsulta;

            var window = new ControleVagasJanela(evento.UnidadeID)
            {
                Owner = Application.Current.MainWindow
            };

            window.ShowDialog();
        }
    }
}
