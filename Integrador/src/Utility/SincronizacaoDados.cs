/*
 * Runs one two-way sync cycle between the local database and the server, through one public entry
 * point, Sincronizar. Private helpers do the shared work: Passo wraps each step, Enviar sends rows
 * one at a time, Receber upserts a server list into a local table by its server id, ReceberPaginas
 * pulls paged answers, and ReceberDispositivos handles credentials. The shared Request object
 * carries the "since" date, the page number, the acting user and a module IP, and several steps
 * change these fields and then set them back. The token string goes by ref to the get calls. The
 * stored "ultima_sincronizacao" parameter is both where a cycle starts and what a fully successful
 * cycle moves forward.
 */
using MiveMex.DB;
using MiveMex.Enumeration;
using MiveMex.Support;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Linq;
using System.Linq.Expressions;
using Request = Integrador.Sincronismo.Models.Request;

namespace Integrador.Utility
{
    public static partial class SincronizacaoDados
    {
        private const string ACCOUNT_ID = "YOUR_ACCOUNT_ID";
        private const string ACCESS_KEY_ID = "YOUR_ACCESS_KEY_ID";
        private const string SECRET_ACCESS_KEY = "YOUR_SECRET_ACCESS_KEY";
        private const string BUCKET_NAME = "arquivos";
        /// <summary>
        /// Stays DateTime.MinValue until a token time is first assigned.
        /// </summary>
        private static DateTime dtToken;

        /// <summary>
        /// One sync cycle of the start-up worker. It asks the server for its clock (nothing is sent
        /// or read without it), reads the condominium configuration, sends every local row still
        /// marked unsynced, owners before what hangs on them (visitors, residents, authorizations,
        /// devices, device-module links, units, modules, time zones, occurrences, events,
        /// workstations, printed labels), writing the server ids back, and then reads what changed
        /// on the server since the last sync, owners before what hangs on them (related
        /// condominiums, module and credential types, blocks, units, areas, countries, cameras, people, vehicle tables, residents,
        /// groups, receivers, outputs and their links, virtual buttons, visitors, authorizations,
        /// time zones, occupants, credentials, module users, public deliveries, labels). Each step is logged and skipped on error, so one failing table
        /// does not stop the others; only a cycle without errors moves "ultima_sincronizacao" (the
        /// "since" date of the next cycle, read also by the device controllers) to the server time.
        /// </summary>
        public static void Sincronizar()
        {
            string tokenAPI = "";
            // Used when the parameter has never been stored, so the first cycle asks the server
            // for everything changed since this fixed early date.
            DateTime ultimaSincronizacao = new DateTime(2010, 1, 1);
            using (var db = new IntegradorDbContext())
            {
                // A short-lived context reads the stored date and is disposed before any network
                // call, so the long context opened below holds nothing from this read.
                var parametro = db.Parametro.FirstOrDefault(x => x.chave == "ultima_sincronizacao");
                if (parametro != null)
                    ultimaSincronizacao = DateTime.ParseExact(parametro.valor, "s", System.Globalization.CultureInfo.InvariantCulture);
            }
            // This one request object is shared by every call below; its data field is the "since"
            // date for all downloads, and usuario, ip and pagina are changed by single steps and
            // reset afterwards.
            var request = new Request { token = GlobalVariables.Token, versao = GlobalVariables.VERSAO, data = ultimaSincronizacao.ToString("s"), usuario = GlobalVariables.PessoaLogada?.pessoa };

            // tokenAPI goes by ref, so a token the call assigns is kept for all later calls in
            // this cycle; the post calls below take it by value as it stands when they run.
            var dataHora = getDataHora(request, ref tokenAPI);
            // Without a server time the cycle has no date to record as the next starting point, so
            // it stops before touching any table.
            if (string.IsNullOrWhiteSpace(dataHora?.dataHora))
            {
                LogManager.Add(null, LogTipo.ERROR, "Sincronismo - Não foi possível recuperar a hora do servidor");
                return;
            }
            // This is the server's clock, not the local one; it is stored as the next "since" date
            // so that clock drift between the machines cannot skip changes.
            DateTime dataServidor = DateTime.Parse(dataHora.dataHora, System.Globalization.CultureInfo.InvariantCulture);
            // Two global copies, one in each namespace, are set to the same value in one chained
            // assignment.
            MiveMex.GlobalVariables.DATA_SERVIDOR = GlobalVariables.DATA_SERVIDOR = dataServidor;
            // Steps are combined with non-short-circuit &=, so every step runs even after an
            // earlier one failed; the flag only decides whether the date moves forward.
            bool semErros = true;

            // Configuration runs before every other step, so the access-control and authorization
            // flags read further down come from this cycle's answer when the server sent one.
            semErros &= Passo("Configuração", () =>
            {
                var configuracao = getConfiguracao(request, ref tokenAPI);
                // A null answer or a null configCondominio keeps the configuration already held in
                // memory.
                if (configuracao?.configCondominio != null)
                    GlobalVariables.CONFIGURACAO_CONDOMINIO = configuracao.configCondominio;

                // The server's settings create or update the stored condominium (a fresh install
                // gets it here) and the running flags; operar_offline is a local setting and the
                // licence flag is not touched.
                var web = configuracao?.configuracao;
                // Returning early still counts as success for Passo, so a missing configuration
                // does not by itself keep the sync date from advancing.
                if (web == null)
                    return;
                using (var db = new IntegradorDbContext())
                {
                    // The stored condominium is matched by its server id; with none found, a new
                    // row with only that id is created and then filled like an existing one.
                    var condominio = db.Condominio.FirstOrDefault(x => x.condominio == web.condominio);
                    if (condominio == null)
                    {
                        condominio = new MiveMex.DB.Model.Condominio { condominio = web.condominio };
                        db.Condominio.Add(condominio);
                    }
                    condominio.nome = web.condominioNome;
                    condominio.nome_curto = web.condominioNomeCurto;
                    condominio.cartao_tipo = web.tipoCartao;
                    condominio.facility_code = web.facilityCode.ToString();
                    condominio.cadastradora_linear = web.cadastradorPadraoLinear;
                    condominio.timeout_passagem = web.timeoutPassagem;
                    condominio.uf_padrao = web.uf;
                    // Nullable server flags default to false through ??, while fields copied
                    // without ?? take the server's null as it is.
                    condominio.controle_acesso_ativo = web.controleAcesso ?? false;
                    condominio.autorizacao_acesso_ativo = web.autorizacaoAcesso ?? false;
                    condominio.controle_vagas_ativo = web.controleVagas ?? false;
                    condominio.vagas_ignorar_moto = web.vagasIgnorarMoto ?? false;
                    condominio.facial_morador = web.facialMorador;
                    condominio.facial_visitante = web.facialVisitante;
                    condominio.dtCadastro = web.dtCadastro;
                    condominio.qr_code_cript = web.qrCodeCript;
                    condominio.avisa_correspondencia = web.avisoCorrespondencia ?? false;
                    condominio.campos_obrigatorios_visitante = web.camposObrigatoriosVisitante;
                    condominio.carrega_ultima_visita = web.carregaUltimaVisita ?? false;
                    condominio.controle_vagas_tipo = web.controleVagaTipo;
                    condominio.edicao_documento = web.edicaoDocumento ?? false;
                    condominio.interfonar = web.interfonar ?? false;
                    condominio.evento_inadiplente = web.evento_inadiplente;
                    condominio.signalr_web = web.signalr ?? false;
                    condominio.visitante_tipo_documento = web.visitante_tipo_documento;
                    condominio.cond_pai = web.cond_pai;
                    condominio.tipo = web.condominioTipo;
                    condominio.sinc_reserva = web.sincReserva ?? false;
                    condominio.pre_cadastra_visitante = web.preCadastraVisitante ?? false;
                    // A missing activation value becomes 0 instead of null.
                    condominio.controle_vagas_ativacao = web.controle_vagas_ativacao ?? 0;
                    condominio.controle_vagas_tipo_n = web.controle_vagas_tipo_n;
                    condominio.logo = web.logo;
                    condominio.fuso_horario = web.fuso_horario;
                    condominio.cor_app = web.APPCor;
                    // The changes are written before CarregarCondominio is given the same context,
                    // so it works on the saved row.
                    db.SaveChanges();

                    Integrador.Controller.SetUpController.CarregarCondominio(db);
                }
            });

            // One context serves all the remaining steps; a step that throws before its
            // SaveChanges leaves its changes tracked, and the next SaveChanges of a later step
            // writes them.
            using (var db = new IntegradorDbContext())
            {
                semErros &= Passo("Visitantes", () =>
                {
                    // Only rows not yet synced are read, and the query is materialized with ToList
                    // so that changes made while sending do not disturb the enumeration.
                    foreach (var visitante in db.Visitante.Where(x => !x.sincronizado).ToList())
                        SincronizarVisitante(db, request, visitante, tokenAPI);
                    // A destination waits until its visitor has a server id; until then it stays
                    // unsynced and is tried again next cycle.
                    foreach (var visitanteDestino in db.VisitanteDestino.Where(x => !x.sincronizado && x.visitante_id != null).ToList())
                        SincronizarVisitanteDestino(db, request, visitanteDestino, tokenAPI);
                });

                semErros &= Passo("Moradores", () =>
                {
                    // Residents with a person go first, so a vehicle row finds its owner's id.
                    foreach (var morador in db.Morador.Where(x => !x.sincronizado).OrderBy(x => !x.pessoa_id_local.HasValue).ToList())
                    {
                        // Each resident is sent in the name of the person who registered it; the
                        // shared request goes back to the logged-in person once the loop ends.
                        request.usuario = morador.pessoa_cadastro;
                        Integrador.Sincronismo.Models.Morador retorno = null;
                        if (morador.pessoa_id_local != null)
                        {
                            // Person and resident travel in one call; a null answer leaves both
                            // rows unsynced for the next cycle.
                            retorno = postMorador(tokenAPI, request, DBModelWebServiceParser.ParsePessoa(morador.pessoa, morador), DBModelWebServiceParser.ParseMorador(morador));
                            if (retorno != null)
                            {
                                // The person's photo goes after it; a failed photo is only logged
                                // and does not keep the resident unsynced.
                                if (!string.IsNullOrWhiteSpace(morador.pessoa.foto) && System.IO.File.Exists(morador.pessoa.foto))
                                {
                                    try
                                    {
                                        postFoto(tokenAPI, request, new Integrador.Sincronismo.Models.Foto { morador = retorno.morador, fotoBase64 = Convert.ToBase64String(System.IO.File.ReadAllBytes(morador.pessoa.foto)) });
                                    }
                                    catch (Exception ex)
                                    {
                                        LogManager.Add(null, LogTipo.EXCECAO, $"Sincronismo - Foto do morador {retorno.morador}: {ex.Message} ----- {ex.StackTrace}");
                                    }
                                }
                                // A missing person id in the answer keeps the local person's
                                // server id instead of clearing it.
                                morador.pessoa.pessoa = retorno.pessoa ?? morador.pessoa.pessoa;
                                morador.pessoa.dt_update = DateTime.Now;
                                morador.pessoa.sincronizado = true;
                                morador.pessoa_id = retorno.pessoa;
                                // Vehicles owned by this resident receive the owner's new server
                                // id and lose their synced mark, so the change reaches the server
                                // later.
                                foreach (var veiculo in db.Veiculo.Where(x => x.proprietario_morador_id_local == morador.id_local).ToList())
                                {
                                    veiculo.proprietario_morador_id = retorno.morador;
                                    veiculo.dt_update = DateTime.Now;
                                    veiculo.sincronizado = false;
                                }
                            }
                        }
                        else if (morador.veiculo_id_local != null)
                        {
                            retorno = postVeiculo(tokenAPI, request, DBModelWebServiceParser.ParseVeiculo(morador.veiculo, morador));
                            if (retorno != null)
                            {
                                morador.veiculo.veiculo = retorno.veiculo ?? morador.veiculo.veiculo;
                                morador.veiculo.sincronizado = true;
                                morador.veiculo.dt_update = DateTime.Now;
                                morador.veiculo_id = retorno.veiculo;
                            }
                        }

                        // Shared by both branches: a row with neither a local person nor a local
                        // vehicle gets no answer and stays unsynced on every cycle.
                        if (retorno != null)
                        {
                            morador.morador = retorno.morador;
                            morador.dt_update = DateTime.Now;
                            morador.sincronizado = true;
                            // Credentials and module links of this resident are stamped with its
                            // server id and marked unsynced, so the Dispositivos and Morador x
                            // módulo steps later in this same cycle can send them.
                            foreach (var dispositivo in db.Dispositivo.Where(x => x.morador_id_local == morador.id_local).ToList())
                            {
                                dispositivo.morador_id = retorno.morador;
                                dispositivo.dt_update = DateTime.Now;
                                dispositivo.sincronizado = false;
                            }
                            foreach (var moradorModulo in db.MoradorModulo.Where(x => x.morador_id_local == morador.id_local).ToList())
                            {
                                moradorModulo.morador_id = retorno.morador;
                                moradorModulo.dt_update = DateTime.Now;
                                moradorModulo.sincronizado = false;
                            }
                        }
                        // Saved after each resident, so a resident already answered keeps its
                        // server id even if a later one throws.
                        db.SaveChanges();
                    }
                    // Puts the acting user back to the logged-in person for the steps that follow.
                    request.usuario = GlobalVariables.PessoaLogada?.pessoa;
                });

                semErros &= Passo("Autorizações", () =>
                {
                    // An authorization is sent when it has no visitor or when its visitor already
                    // has a server id.
                    var autorizacoes = db.AutorizacaoAcesso.Where(x => !x.sincronizado && (x.visitante_id_local == null || x.visitante_id != null)).ToList();
                    if (!autorizacoes.Any())
                        return;
                    // All pending authorizations go in one batch, and the answer pairs each local
                    // id (id_integrador) with the server id (id_web).
                    var retorno = postAutorizacoesAcessos(tokenAPI, request, null, autorizacoes.Select(x => DBModelWebServiceParser.ParseAutorizacaoAcesso(x)).ToArray());
                    // A null answer becomes an empty array, so nothing is marked and the whole
                    // batch is tried again next cycle.
                    foreach (var id in retorno?.AutorizacaoAcessoIds ?? new Integrador.Sincronismo.Models.AutorizacoesIds[0])
                    {
                        var autorizacao = autorizacoes.FirstOrDefault(x => x.id_local == id.id_integrador);
                        // Pairs naming an unknown local row, or carrying a zero or negative server
                        // id, leave that row unsynced.
                        if (autorizacao == null || id.id_web <= 0)
                            continue;
                        autorizacao.autorizacao_acesso = id.id_web;
                        autorizacao.sincronizado = true;
                        // Only credentials still missing the server authorization id are updated
                        // and re-marked, so those already linked are not sent again.
                        foreach (var dispositivo in db.Dispositivo.Where(x => x.autorizacao_acesso_id_local == autorizacao.id_local && x.autorizacao_acesso_id == null).ToList())
                        {
                            dispositivo.autorizacao_acesso_id = id.id_web;
                            dispositivo.sincronizado = false;
                        }
                    }
                    db.SaveChanges();
                });

                semErros &= Passo("Dispositivos", () =>
                {
                    // A device goes only once its owner has a server id.
                    var dispositivos = db.Dispositivo.Where(x => !x.sincronizado
                        && (x.morador_id_local == null || x.morador_id != null)
                        && (x.visitante_id_local == null || x.visitante_id != null)
                        && (x.autorizacao_acesso_id_local == null || x.autorizacao_acesso_id != null)).ToList();
                    // An empty list makes no call at all.
                    if (!dispositivos.Any())
                        return;
                    // A batch send of the credentials, answered with the same local/server id
                    // pairs as the authorizations.
                    var ids = postDispositivos(tokenAPI, request, dispositivos.Select(x => DBModelWebServiceParser.ParseDispositivo(x)).ToArray());
                    // A null answer becomes an empty list, leaving every credential unsynced for
                    // the next cycle.
                    foreach (var id in ids ?? new System.Collections.Generic.List<Integrador.Sincronismo.Models.DispositivosIds>())
                    {
                        var dispositivo = dispositivos.FirstOrDefault(x => x.id_local == id.id_integrador);
                        if (dispositivo == null || id.id_web <= 0)
                            continue;
                        dispositivo.dispositivo = id.id_web;
                        dispositivo.sincronizado = true;
                        // Module links and occurrences of this credential that lack its server id
                        // receive it and are marked unsynced; the link step below sends them in
                        // this same cycle, and occurrences go in the Ocorrências step.
                        foreach (var dispositivoModulo in db.DispositivoModulo.Where(x => x.dispositivo_id_local == dispositivo.id_local && x.dispositivo_id == null).ToList())
                        {
                            dispositivoModulo.dispositivo_id = id.id_web;
                            dispositivoModulo.sincronizado = false;
                        }
                        foreach (var ocorrencia in db.Ocorrencia.Where(x => x.dispositivo_id_local == dispositivo.id_local && x.dispositivo_id == null).ToList())
                        {
                            ocorrencia.dispositivo_id = id.id_web;
                            ocorrencia.sincronizado = false;
                        }
                    }
                    db.SaveChanges();
                });

                semErros &= Passo("Controle de vagas", () =>
                {
                    // Each parking log is sent alone, and only a positive id marks it synced and
                    // stores it as its server id.
                    Enviar(db.ControleVagaLog.Where(x => !x.sincronizado), log => postLogControleVagas(tokenAPI, request, DBModelWebServiceParser.ParseControleVagaLog(log)), (log, id) => { log.controle_vaga_log = id; log.sincronizado = true; });
                    db.SaveChanges();
                });

                semErros &= Passo("Dispositivo x módulo", () =>
                {
                    // Only links whose credential has a server id go, which includes those just
                    // stamped in the Dispositivos step.
                    var links = db.DispositivoModulo.Where(x => !x.sincronizado && x.dispositivo_id != null).ToList();
                    if (!links.Any())
                        return;
                    // A batch send answered with local/server id pairs; a null answer leaves every
                    // link for the next cycle.
                    var retorno = postDispositivoModulo(tokenAPI, request, null, links.Select(x => DBModelWebServiceParser.ParseDispositivoModulo(x)).ToArray());
                    foreach (var id in retorno?.dispositivoModuloIds ?? new Integrador.Sincronismo.Models.DispositivoModuloIds[0])
                    {
                        var link = links.FirstOrDefault(x => x.id_local == id.id_integrador);
                        if (link == null || id.id_web <= 0)
                            continue;
                        link.dispositivo_modulo = id.id_web;
                        link.sincronizado = true;
                    }
                    db.SaveChanges();
                });

                semErros &= Passo("Morador x módulo", () =>
                {
                    // A module link needs a resident or a visitor with a server id; rows with
                    // neither stay unsynced.
                    Enviar(db.MoradorModulo.Where(x => !x.sincronizado && (x.morador_id != null || x.visitante_id != null)), moradorModulo => postMoradorModulo(tokenAPI, request, DBModelWebServiceParser.ParseDispositivoControlId(moradorModulo)),
                        (moradorModulo, id) => { moradorModulo.morador_modulo = id; moradorModulo.sincronizado = true; });
                    db.SaveChanges();
                });

                semErros &= Passo("Unidades", () =>
                {
                    // The id a unit gets back is not stored; only its synced mark changes.
                    Enviar(db.Unidade.Where(x => !x.sincronizado), unidade => postUnidade(tokenAPI, DBModelWebServiceParser.ParseUnidade(unidade)), (unidade, id) => unidade.sincronizado = true);
                    // An occupant stores the returned id as its server id.
                    Enviar(db.UnidadeOcupante.Where(x => !x.sincronizado), ocupante => postUnidadeOcupante(tokenAPI, request, DBModelWebServiceParser.ParseUnidadeOcupante(ocupante)), (ocupante, id) => { ocupante.unidade_ocupante = id; ocupante.sincronizado = true; });
                    db.SaveChanges();
                });

                semErros &= Passo("Módulos", () =>
                {
                    // The module's IP travels in the request.
                    Enviar(db.Modulo.Where(x => !x.sincronizado), modulo =>
                    {
                        // The IP is set per module just before its send, because each module
                        // reports its own address.
                        request.ip = modulo.ip;
                        return postModulo(tokenAPI, request, DBModelWebServiceParser.ParseModulo(modulo));
                    }, (modulo, id) => modulo.sincronizado = true);
                    // Cleared so no later call carries the last module's IP; a module whose send
                    // throws ends the step before this line.
                    request.ip = null;
                    db.SaveChanges();
                });

                semErros &= Passo("Zonas de tempo", () =>
                {
                    // Time zones store the returned id as their server id.
                    Enviar(db.ZonaTempo.Where(x => !x.sincronizado), zonaTempo => postZonaTempo(tokenAPI, request, DBModelWebServiceParser.ParseZonaTempo(zonaTempo)), (zonaTempo, id) => { zonaTempo.zona_tempo = id; zonaTempo.sincronizado = true; });
                    db.SaveChanges();
                });

                semErros &= Passo("Ocorrências", () =>
                {
                    // An occurrence waits until its visitor has a server id, like the
                    // authorizations and credentials.
                    Enviar(db.Ocorrencia.Where(x => !x.sincronizado && (x.visitante_id_local == null || x.visitante_id != null)), ocorrencia => postOcorrencia(tokenAPI, request, DBModelWebServiceParser.ParseOcorrencia(ocorrencia)),
                        (ocorrencia, id) => { ocorrencia.ocorrencia = id; ocorrencia.sincronizado = true; });
                    db.SaveChanges();
                });

                semErros &= Passo("Eventos", () =>
                {
                    // Events sent in a batch are flagged as not real-time.
                    foreach (var evento in db.Evento.Where(x => !x.sincronizado).OrderBy(x => x.data).ToList())
                    {
                        evento.tempo_real = false;
                        var resultado = postEvento(tokenAPI, request, DBModelWebServiceParser.ParseEvento(evento));
                        // Only an answer whose result is true marks the event; a missing EventoID
                        // keeps the local event id.
                        if (resultado != null && resultado.result)
                        {
                            evento.evento = resultado.EventoID ?? evento.evento;
                            evento.sincronizado = true;
                        }
                    }
                    db.SaveChanges();
                });

                semErros &= Passo("Estações", () =>
                {
                    // All pending workstations go in one call: success marks all of them and
                    // failure leaves all of them for the next cycle.
                    var clients = db.Client.Where(x => !x.sincronizado).ToList();
                    if (clients.Any() && postClient(tokenAPI, request, DBModelWebServiceParser.ParseClient(clients)))
                    {
                        clients.ForEach(x => x.sincronizado = true);
                        db.SaveChanges();
                    }
                });

                semErros &= Passo("Etiquetas", () =>
                {
                    // Printed labels are marked unsynced by the hub and the reprint worker.
                    foreach (var etiqueta in db.EntregaEtiqueta.Where(x => !x.sincronizado).ToList())
                    {
                        // Each label is marked only when its own send returns true.
                        if (postEntregaEtiqueta(tokenAPI, request, DBModelWebServiceParser.ParseEntregaEtiqueta(etiqueta)))
                            etiqueta.sincronizado = true;
                    }
                    db.SaveChanges();
                });

                // Downloads, owners before what hangs on them; each table is stored by its server id.
                semErros &= Passo("Recebendo condomínios relacionados", () => ReceberPaginas(request, () => { var r = getCondominiosRelacionados(request, ref tokenAPI); return (r?.numeroRegistro ?? 0, r?.listaCondominioRelacionado); },
                    lista => Receber(db, db.CondominioRelacionado, lista, w => x => x.condominio == w.condominio, (w, l) =>
                    {
                        l.condominio = w.condominio;
                        l.nome = w.nome;
                        l.nome_curto = w.nome_curto;
                        l.cond_pai = w.cond_pai;
                        // A missing hidden flag means not hidden, and a missing active flag means
                        // active.
                        l.oculto = w.oculto ?? false;
                        l.ativo = w.ativo ?? true;
                    })));
                // Module types come in one unpaged answer, and a null answer stores nothing.
                semErros &= Passo("Recebendo tipos de módulo", () => Receber(db, db.ModuloTipo, getModuloTipo(request, ref tokenAPI), w => x => x.modulo_tipo == w.modulo_tipo, (w, l) =>
                {
                    l.modulo_tipo = w.modulo_tipo;
                    l.nome = w.nome;
                    l.fabricante = w.fabricante;
                }));
                semErros &= Passo("Recebendo tipos de dispositivo", () => Receber(db, db.DispositivoTipo, getDispositivoTipo(request, ref tokenAPI), w => x => x.dispositivo_tipo == w.ica_dispositivo_tipo, (w, l) =>
                {
                    l.dispositivo_tipo = w.ica_dispositivo_tipo;
                    l.nome = w.nome;
                }));
                semErros &= Passo("Recebendo blocos", () => ReceberPaginas(request, () => { var r = getBloco(request, ref tokenAPI); return (r?.numeroRegistro ?? 0, r?.listaBloco); },
                    lista => Receber(db, db.Bloco, lista, w => x => x.bloco == w.bloco, (w, l) =>
                    {
                        l.bloco = w.bloco;
                        l.condominio_id = w.condominio;
                        l.nome = w.nome;
                        l.nome_ca = w.nome_ca;
                        // nome_busca keeps the name without accents for searches that ignore them.
                        l.nome_busca = Util.RemoverAcentos(w.nome);
                        l.tipo = w.tipo;
                        l.ativo = w.ativo;
                    })));
                semErros &= Passo("Recebendo unidades", () => ReceberPaginas(request, () => { var r = getUnidade(request, ref tokenAPI); return (r?.numeroRegistro ?? 0, r?.listaUnidade); },
                    lista => Receber(db, db.Unidade, lista, w => x => x.unidade == w.unidade, (w, l) =>
                    {
                        l.unidade = w.unidade;
                        l.cond = w.cond;
                        l.bloco_id = w.bloco;
                        l.nome = w.nome;
                        l.nome_ca = w.nome_ca;
                        l.nome_busca = Util.RemoverAcentos(w.nome);
                        l.tipo = w.tipo;
                        l.ordem = w.ordem;
                        // The server's numeric status is cast straight to the local enum.
                        l.status = (UnidadeStatus)w.status;
                        l.unidade_pai = w.pai;
                        l.unidade_locadora = w.unidade_locadora;
                        l.ativo = w.ativo;
                        l.armario_id = w.armario;
                        l.correspondencia_ativa = w.tem_correspondencia ?? false;
                        l.inadimplente = w.inadimplente;
                        l.observacao = w.observacao;
                        l.interfonar = w.interfonar ?? false;
                        l.totem_liberacao_modo = w.totem_liberacao_modo;
                        // Received rows are marked synced and stamped with local time, so the
                        // upload steps never send them back.
                        l.dt_update = DateTime.Now;
                        l.sincronizado = true;
                    })));
                // Areas are matched on the server's recurso id.
                semErros &= Passo("Recebendo áreas", () => Receber(db, db.Area, GetArea(request, ref tokenAPI), w => x => x.area == w.recurso, (w, l) =>
                {
                    l.area = w.recurso;
                    l.cond = w.cond;
                    l.nome = w.nome;
                    l.nome_busca = Util.RemoverAcentos(w.nome);
                    l.ativo = w.ativo;
                    l.periodo_tipo = w.periodo_tipo;
                    l.qtd_reserva_dia = w.qtd_reserva_dia;
                    l.qtd_reserva_semana = w.qtd_reserva_semana;
                    l.qtd_reserva_mes = w.qtd_reserva_mes;
                    l.qtd_reserva_ano = w.qtd_reserva_ano;
                    l.num_max_convidados = w.num_max_convidados;
                    l.restringir_por = w.restringir_por;
                    l.qtd_reserva_simultanea = w.qtd_reserva_simultanea ?? 0;
                    l.agrupador_tipo = w.agrupador_tipo;
                }));
                semErros &= Passo("Recebendo países", () => Receber(db, db.Pais, GetPais(request, ref tokenAPI), w => x => x.pais == w.pais, (w, l) =>
                {
                    l.pais = w.pais;
                    l.nome = w.nome;
                }));
                semErros &= Passo("Recebendo câmeras", () => Receber(db, db.Camera, getCameras(request, ref tokenAPI), w => x => x.camera == w.camera, (w, l) =>
                {
                    l.camera = w.camera;
                    l.nome = w.nome;
                    l.ip = w.ip;
                    l.porta = w.porta;
                    l.sufixo = w.argumento;
                    l.usuario = w.usuario;
                    l.senha = w.senha;
                    l.ativo = w.ativo;
                }));
                // People, residents and credentials are read until an empty page.
                semErros &= Passo("Recebendo pessoas", () => ReceberPaginas(request, () => (int.MaxValue, getPessoa(request, ref tokenAPI)?.listaPessoa),
                    lista => Receber(db, db.Pessoa, lista, w => x => x.pessoa == w.pessoa, (w, l) =>
                    {
                        // A row created by Receber has not been added or saved yet, so an id_local
                        // of 0 marks it as new and only new people get an insert time.
                        if (l.id_local == 0)
                            l.dt_insert = DateTime.Now;
                        l.pessoa = w.pessoa;
                        // A person without a condominium is assigned to this installation's
                        // condominium.
                        l.condominio_id = w.cond ?? GlobalVariables.ID_CONDOMINIO;
                        l.nivel = w.nivel;
                        l.nome = w.nome;
                        l.nome_busca = Util.RemoverAcentos(w.nome);
                        l.foto = w.foto;
                        l.ativo = w.ativo;
                        l.rg = w.rg;
                        l.emissor = w.rg_emissor;
                        l.cpf = w.cpf;
                        l.telefone1 = w.telefone1;
                        l.telefone2 = w.telefone2;
                        l.email = w.email;
                        l.dt_nascimento = w.dt_nascimento;
                        l.atestado_saude = w.atestado_saude ?? false;
                        l.usuario = w.usuario;
                        l.senha = w.senha;
                        l.oculto = w.oculto;
                        l.matricula = w.matricula;
                        l.sexo = w.sexo;
                        l.observacao = w.observacao;
                        l.pessoa_cadastro = w.pessoa_insercao;
                        l.dt_update = DateTime.Now;
                        l.sincronizado = true;
                    })));
                semErros &= Passo("Recebendo tipos de veículo", () => Receber(db, db.VeiculoTipo, getVeiculoTipo(request, ref tokenAPI), w => x => x.tipo == w.tipo, (w, l) =>
                {
                    l.tipo = w.tipo;
                    l.nome = w.nome;
                }));
                semErros &= Passo("Recebendo marcas de veículo", () => Receber(db, db.VeiculoMarca, getVeiculoMarcas(request, ref tokenAPI), w => x => x.marca == w.marca, (w, l) =>
                {
                    l.marca = w.marca;
                    l.nome = w.nome;
                    l.nome_ca = w.nome_ca;
                    l.tipo_id = w.tipo;
                }));
                semErros &= Passo("Recebendo modelos de veículo", () => ReceberPaginas(request, () => { var r = getVeiculoModelos(request, ref tokenAPI); return (r?.numeroRegistro ?? 0, r?.listaVeiculoModelo); },
                    lista => Receber(db, db.VeiculoModelo, lista, w => x => x.modelo == w.modelo, (w, l) =>
                    {
                        l.modelo = w.modelo;
                        l.marca_id = w.marca;
                        l.nome = w.nome;
                        l.veiculoTipo_id = w.tipo;
                    })));
                semErros &= Passo("Recebendo cores de veículo", () => Receber(db, db.VeiculoCor, getVeiculoCores(request, ref tokenAPI), w => x => x.cor == w.cor, (w, l) =>
                {
                    l.cor = w.cor;
                    l.nome = w.nome;
                    l.nome_ca = w.nome_ca;
                }));
                semErros &= Passo("Recebendo veículos", () => ReceberPaginas(request, () => { var r = getVeiculo(request, ref tokenAPI); return (r?.numeroRegistro ?? 0, r?.listaVeiculo); },
                    lista => Receber(db, db.Veiculo, lista, w => x => x.veiculo == w.veiculo, (w, l) =>
                    {
                        // Origin, creator and insert time are set only on new vehicles and are
                        // left alone on updates.
                        if (l.id_local == 0)
                        {
                            l.dt_insert = DateTime.Now;
                            l.origem = "WEB";
                            l.pessoa_cadastro = w.pessoa_insercao;
                        }
                        l.veiculo = w.veiculo;
                        l.condominio_id = w.cond ?? GlobalVariables.ID_CONDOMINIO;
                        l.tipo_id = w.tipo;
                        l.proprietario_morador_id = w.proprietario;
                        // Residents are received after vehicles, so a new owner is often not found
                        // here yet and stays null until the owner fix-up step.
                        l.proprietario_morador_id_local = IdLocalMorador(db, w.proprietario);
                        l.marca_id = w.marca;
                        l.modelo_id = w.modelo;
                        l.cor_id = w.cor;
                        l.foto = w.foto;
                        l.placa = w.placa;
                        l.ativo = w.ativo;
                        l.dt_update = DateTime.Now;
                        l.sincronizado = true;
                    })));
                semErros &= Passo("Recebendo tipos de morador", () => Receber(db, db.MoradorTipo, getMoradorTipo(request, ref tokenAPI), w => x => x.morador_tipo == w.morador_tipo, (w, l) =>
                {
                    l.morador_tipo = w.morador_tipo;
                    l.nome = w.nome;
                    l.grupo = w.grupo;
                    l.subgrupo = w.subgrupo;
                    l.ativo = w.ativo;
                }));
                semErros &= Passo("Recebendo moradores", () => ReceberPaginas(request, () => (int.MaxValue, getMoradores(request, ref tokenAPI)?.listaMorador),
                    lista => Receber(db, db.Morador, lista, w => x => x.morador == w.morador, (w, l) =>
                    {
                        if (l.id_local == 0)
                            l.dt_insert = DateTime.Now;
                        l.morador = w.morador;
                        l.condominio_id = w.cond ?? GlobalVariables.ID_CONDOMINIO;
                        l.pessoa_id = w.pessoa;
                        // People were received earlier in this cycle, so the person's local id is
                        // normally found; a missing one stays null.
                        l.pessoa_id_local = w.pessoa == null ? null : db.Pessoa.Where(x => x.pessoa == w.pessoa).Select(x => (int?)x.id_local).FirstOrDefault();
                        l.veiculo_id = w.veiculo;
                        // Vehicles were also received earlier, so a resident row that stands for a
                        // vehicle finds its local vehicle.
                        l.veiculo_id_local = w.veiculo == null ? null : db.Veiculo.Where(x => x.veiculo == w.veiculo).Select(x => (int?)x.id_local).FirstOrDefault();
                        l.unidade_id = w.unidade;
                        l.morador_tipo_id = w.tipo;
                        l.ativo = w.ativo ?? true;
                        l.ordem_telefone = w.ordem_telefone;
                        l.pessoa_cadastro = w.origem_pessoa;
                        l.pessoa_exclusao = w.exclusao_pessoa;
                        l.dt_update = DateTime.Now;
                        l.sincronizado = true;
                    })));
                semErros &= Passo("Proprietários de veículos", () =>
                {
                    // Owners that arrived after their vehicles get linked by their local id.
                    foreach (var veiculo in db.Veiculo.Where(x => x.proprietario_morador_id != null && x.proprietario_morador_id_local == null).ToList())
                        veiculo.proprietario_morador_id_local = IdLocalMorador(db, veiculo.proprietario_morador_id);
                    db.SaveChanges();
                });
                semErros &= Passo("Recebendo grupos", () => Receber(db, db.Grupo, getGrupos(request, ref tokenAPI), w => x => x.grupo == w.ica_grupo, (w, l) =>
                {
                    l.grupo = w.ica_grupo;
                    l.condominio_id = w.cond;
                    l.receptor_tipo = w.receptor_tipo;
                    l.nome = w.nome;
                    l.equipamento_fabricante = w.fabricante;
                    l.cadastradora_fabricante = w.cadastradora_fabricante;
                    l.visitante = w.visitante ?? false;
                    l.antipassback = w.antipassback;
                    l.tempo_antipassback = w.tempo_antipassback;
                    l.baixa_cofre = w.baixa_cofre ?? false;
                    l.ativo = w.ativo;
                    l.identificador = w.identificador;
                    l.aciona_rele = w.aciona_rele ?? false;
                }));
                semErros &= Passo("Recebendo receptores", () =>
                {
                    // A receiver belongs to one of this installation's modules; the others are left out.
                    var modulos = db.Modulo.Select(x => new { x.id_local, x.modulo }).ToList();
                    // Answers for modules not stored here are dropped, and a null answer stays
                    // null, which Receber treats as empty.
                    var receptores = getReceptores(request, ref tokenAPI)?.Where(w => modulos.Any(m => m.modulo == w.ica_modulo)).ToList();
                    Receber(db, db.Receptor, receptores, w => x => x.receptor == w.ica_receptor, (w, l) =>
                    {
                        l.receptor = w.ica_receptor;
                        l.modulo_id = w.ica_modulo;
                        // First always has a match here, because the list was filtered with the
                        // same test.
                        l.modulo_id_local = modulos.First(m => m.modulo == w.ica_modulo).id_local;
                        l.receptor_tipo = w.receptor_tipo;
                        l.receptor_numero = w.receptor_numero;
                        l.nome = w.nome;
                        l.ativo = w.ativo;
                    });
                });
                semErros &= Passo("Recebendo saídas", () =>
                {
                    // Output rows are kept only for receivers stored locally, which includes those
                    // just received.
                    var receptores = db.Receptor.Select(x => x.receptor).ToList();
                    Receber(db, db.ReceptorSaida, getReceptorSaida(request, ref tokenAPI)?.Where(w => receptores.Contains(w.ica_receptor)).ToList(), w => x => x.receptor_saida == w.ica_receptor_saida, (w, l) =>
                    {
                        l.receptor_saida = w.ica_receptor_saida;
                        l.receptor_id = w.ica_receptor;
                        l.direcao = w.direcao;
                        l.nome = w.nome;
                        l.numero = w.saida;
                        l.aciona_rele = w.aciona_rele;
                        l.rele = w.rele;
                        l.receptor_saida_acionamento_id = w.ica_receptor_saida_acionamento;
                        l.valida_atestado = w.valida_atestado;
                        l.cofre = w.cofre;
                        l.baixa_visitante = w.baixa_visitante;
                        l.acionamento_autorizacao_acesso = w.acionamento_autorizacao_acesso;
                        l.som_evento = w.alerta_sonoro;
                        l.controla_vaga = w.controla_vaga ?? false;
                        l.marca_acesso = w.marca_acesso;
                        l.ativo = w.ativo;
                        l.identificador = w.identificador;
                        l.avisa_correspondencia = w.avisoCorrespondencia ?? false;
                        l.bloqueia_idade_ate = w.bloqueia_idade_ate;
                        l.area_id = w.recurso;
                        // A missing antipassback value becomes 0 and is narrowed to short for the
                        // local column.
                        l.antipassback = (short)(w.antipassback ?? 0);
                        l.tempo_antipassback = w.tempo_antipassback;
                        l.acionamento_tipo = w.acionamento_tipo;
                        l.restricao_bloco_tipo = w.restricao_bloco_tipo;
                        l.pre_cadastra_visitante = w.pre_cadastra_visitante ?? false;
                        l.filtro_evento = w.filtro_evento;
                        l.acesso_inadiplente = w.acesso_inadimplente;
                        l.tempo_timeout_sensor_porta = w.tempo_timeout_sensor_porta;
                        l.encomenda_publica = w.encomenda_publica ?? false;
                        l.gravacao = w.gravacao ?? false;
                    });
                });
                // Links, buttons and time zones of the outputs left out above are left out too.
                semErros &= Passo("Recebendo grupos das saídas", () => Receber(db, db.ReceptorSaidaGrupo, getReceptorSaidaGrupos(request, ref tokenAPI)?.Where(w => db.ReceptorSaida.Any(x => x.receptor_saida == w.receptor_saida)), w => x => x.receptor_saida_grupo == w.receptor_saida_grupo, (w, l) =>
                {
                    l.receptor_saida_grupo = w.receptor_saida_grupo;
                    l.receptor_saida_id = w.receptor_saida;
                    l.grupo_id = w.grupo;
                }));
                semErros &= Passo("Recebendo blocos das saídas", () => Receber(db, db.ReceptorSaidaBloco, getReceptorSaidaBloco(request, ref tokenAPI)?.Where(w => db.ReceptorSaida.Any(x => x.receptor_saida == w.receptor_saida)), w => x => x.receptor_saida_bloco == w.receptor_saida_bloco, (w, l) =>
                {
                    l.receptor_saida_bloco = w.receptor_saida_bloco;
                    l.receptor_saida_id = w.receptor_saida;
                    l.bloco_id = w.bloco;
                }));
                semErros &= Passo("Recebendo áreas das saídas", () => Receber(db, db.ReceptorSaidaArea, getReceptorSaidaArea(request, ref tokenAPI)?.Where(w => db.ReceptorSaida.Any(x => x.receptor_saida == w.receptor_saida_id)), w => x => x.receptor_saida_area == w.receptor_saida_area, (w, l) =>
                {
                    l.receptor_saida_area = w.receptor_saida_area;
                    l.receptor_saida_id = w.receptor_saida_id;
                    l.area_id = w.area_id;
                }));
                // Buttons are kept only for outputs stored locally; a missing active flag counts
                // as active.
                semErros &= Passo("Recebendo botões virtuais", () => Receber(db, db.BotaoVirtual, getBotaoVirtual(request, ref tokenAPI)?.Where(w => db.ReceptorSaida.Any(x => x.receptor_saida == w.saida)), w => x => x.botao == w.ica_botao, (w, l) =>
                {
                    l.botao = w.ica_botao;
                    l.nome = w.nome;
                    l.receptor_saida_id = w.saida;
                    l.tempo_acionamento = w.tempo_acionamento;
                    l.ativo = w.ativo ?? true;
                    l.condominio_id = w.condominio_id;
                    l.identifica_acionamento = w.identifica_acionamento;
                    l.encomenda_publica = w.encomenda_publica ?? false;
                    l.modulo_camera_id = w.modulo_camera_id;
                }));
                // Recarrega a botoeira da janela principal com os botões recebidos, onde a janela existe.
                if (GlobalVariables.MainWindow != null)
                    semErros &= Passo("Recarregando botões virtuais", () => System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => GlobalVariables.MainWindow.GerenciarVisibilidadeBotoeira(true, true))));

                // Visitors and their types only where the condominium has access control, and
                // authorizations only where it has them.
                if (GlobalVariables.CONTROLE_ACESSO_ATIVO)
                {
                    // Visitor types are matched on their per-condominium id, not on
                    // visitante_tipo.
                    semErros &= Passo("Recebendo tipos de visitante", () => Receber(db, db.VisitanteTipo, getVisitanteTipo(request, ref tokenAPI), w => x => x.visitante_tipo_condominio_id == w.oco_tipo_condominio_id, (w, l) =>
                    {
                        l.visitante_tipo_condominio_id = w.oco_tipo_condominio_id;
                        l.visitante_tipo = w.visitante_tipo;
                        l.condominio_id = w.cond;
                        l.nome = w.nome;
                        l.cofre = w.cofre ?? false;
                        l.grupo = w.ica_grupo;
                        l.id_integracao = w.id_integracao;
                        l.ativo = w.ativo ?? true;
                        l.dt_update = w.dt_update;
                        l.validade = w.validade_n;
                        l.perfil = w.perfil;
                        l.area = w.recurso;
                        l.areas = w.recursos;
                    }));
                    // Visitors come in pages bounded by the server's record count.
                    semErros &= Passo("Recebendo visitantes", () => ReceberPaginas(request, () => { var r = getVisitante(request, ref tokenAPI); return (r?.numeroRegistro ?? 0, r?.listaVisitante); },
                        lista => Receber(db, db.Visitante, lista, w => x => x.visitante == w.visitante, (w, l) =>
                        {
                            if (l.id_local == 0)
                            {
                                l.dt_insert = DateTime.Now;
                                // The registering person is set only when the visitor is first
                                // stored.
                                l.pessoa = w.usuario;
                            }
                            l.visitante = w.visitante;
                            l.condominio_id = w.cond ?? GlobalVariables.ID_CONDOMINIO;
                            l.nome = w.nome;
                            l.nome_busca = Util.RemoverAcentos(w.nome);
                            l.foto = w.foto;
                            l.documento = w.documento;
                            l.documento_tipo = w.documento_tipo;
                            l.documento_uf_id = w.documento_uf;
                            l.ultima_visita_unidade_id = w.ultima_unidade_visitada;
                            l.ultima_visita_condominio_id = w.ult_visita_cond;
                            l.empresa = w.empresa;
                            l.telefone1 = w.telefone1;
                            l.telefone2 = w.telefone2;
                            l.visitante_tipo_id = w.tipo;
                            l.email = w.email;
                            l.obs_morador = w.obs_morador;
                            l.obs_portaria = w.obs_portaria;
                            l.ativo = w.ativo;
                            l.autoriza_veiculo = w.autorizaVeiculo;
                            l.dentro_condominio = w.dentroCondominio;
                            l.veiculo_marca_modelo = w.ultimo_veiculo_marcamodelo;
                            l.veiculo_cor = w.ultimo_veiculo_cor;
                            l.veiculo_placa = w.ultimo_veiculo_placa;
                            l.ult_visita_dt_ini = w.ult_visita_dt_ini;
                            l.ult_visita_dt_fim = w.ult_visita_dt_fim;
                            l.ult_visita_finalizada = w.ult_visita_finalizada;
                            l.interfonar = w.interfonar;
                            l.dt_nascimento = w.dt_nascimento;
                            l.endereco = w.endereco;
                            l.endereco_numero = w.end_numero;
                            l.endereco_bairro = w.end_bairro;
                            l.endereco_cep = w.end_cep;
                            l.endereco_estado = w.end_estado;
                            l.endereco_cidade = w.end_cidade;
                            l.endereco_observacao1 = w.end_obs1;
                            l.endereco_observacao2 = w.end_obs2;
                            l.endereco_complemento = w.end_complemento;
                            l.dt_update = DateTime.Now;
                            l.sincronizado = true;
                        })));
                    semErros &= Passo("Recebendo destinos de visitantes", () => ReceberPaginas(request, () => { var r = getVisitanteDestino(request, ref tokenAPI); return (r?.numeroRegistro ?? 0, r?.listaVisitanteDestino); },
                        lista => Receber(db, db.VisitanteDestino, lista, w => x => x.visitante_destino == w.visitante_destino, (w, l) =>
                        {
                            if (l.id_local == 0)
                                l.dt_insert = DateTime.Now;
                            l.visitante_destino = w.visitante_destino;
                            l.visitante_id = w.visitante;
                            // Visitors were received just before, so the visitor's local id is
                            // normally found; the resident lookup gives null when that resident is
                            // not stored.
                            l.visitante_id_local = IdLocalVisitante(db, w.visitante);
                            l.tipo_id = w.tipo;
                            l.destino_tipo_id = w.destino_tipo;
                            l.destino_morador_id = w.destino_morador;
                            l.destino_morador_id_local = IdLocalMorador(db, w.destino_morador);
                            l.destino_unidade_id = w.destino_unidade;
                            l.destino_condominio_id = w.destino_condominio;
                            l.destino_area_id = w.destino_area;
                            l.destino_nome = w.destino_nome;
                            l.autorizado_por = w.autorizado_por;
                            l.dt_ini = w.dt_inicio;
                            l.dt_fim = w.dt_fim;
                            l.finalizada = w.finalizada ?? false;
                            l.pessoa_insert = w.usuario;
                            l.pessoa_finalizacao = w.usuario_finalizacao;
                            l.reserva_id = w.reserva;
                            l.condominio_origem = w.condominio_origem;
                            l.liberacao_status = w.liberacao_status;
                            l.liberacao_data = w.liberacao_data;
                            l.liberacao_pessoa = w.liberacao_pessoa;
                            l.dt_update = DateTime.Now;
                            l.sincronizado = true;
                        })));
                }
                if (GlobalVariables.AUTORIZACAO_ACESSO_ATIVO)
                {
                    // Authorizations come in pages and are matched on the server id in the
                    // answer's autorizacao field.
                    semErros &= Passo("Recebendo autorizações", () => ReceberPaginas(request, () => { var r = getAutorizacaoAcesso(request, ref tokenAPI); return (r?.numeroRegistro ?? 0, r?.listaAutorizacaoAcesso); },
                        lista => Receber(db, db.AutorizacaoAcesso, lista, w => x => x.autorizacao_acesso == w.autorizacao, (w, l) =>
                        {
                            l.autorizacao_acesso = w.autorizacao;
                            l.condominio_id = w.cond;
                            l.unidade_id = w.unidade;
                            l.area_id = w.area;
                            l.visitante_id = w.visitante;
                            // The visitor's local id is found only when visitors were received,
                            // which needs access control to be on.
                            l.visitante_id_local = IdLocalVisitante(db, w.visitante);
                            l.reserva_id = w.reserva;
                            l.visitante_tipo_id = w.visitante_tipo;
                            l.nome = w.nome;
                            l.nome_busca = Util.RemoverAcentos(w.nome);
                            l.documento = w.documento;
                            l.documento_tipo = w.documento_tipo;
                            l.dt_inicio = w.dt_inicio;
                            l.dt_fim = w.dt_fim;
                            l.dthora = w.dthora;
                            l.pessoa = w.pessoa;
                            l.observacao = w.obs;
                            l.ativo = w.ativo;
                            l.foto = w.Foto;
                            l.veiculo_marca_modelo = w.VeiMarcaModelo;
                            l.veiculo_cor = w.VeiCor;
                            l.veiculo_placa = w.VeiPlaca;
                            l.interfonar = w.interfonar;
                            l.status = w.status;
                            l.dt_update = DateTime.Now;
                            l.sincronizado = true;
                        })));
                }
                semErros &= Passo("Recebendo zonas de tempo", () => ReceberPaginas(request, () => { var r = getZonaTempo(request, ref tokenAPI); return (r?.numeroRegistro ?? 0, r?.listaZonaTempo); },
                    lista => Receber(db, db.ZonaTempo, lista.Where(w => w.saida == null || db.ReceptorSaida.Any(x => x.receptor_saida == w.saida)), w => x => x.zona_tempo == w.zona_tempo, (w, l) =>
                    {
                        if (l.id_local == 0)
                            l.dt_insert = DateTime.Now;
                        l.zona_tempo = w.zona_tempo;
                        l.condominio_id = w.cond ?? GlobalVariables.ID_CONDOMINIO;
                        l.grupo_id = w.ica_grupo;
                        l.visitante_id = w.visitante;
                        l.visitante_id_local = IdLocalVisitante(db, w.visitante);
                        l.autorizacao_acesso_id = w.autorizacao;
                        l.autorizacao_acesso_id_local = IdLocalAutorizacao(db, w.autorizacao);
                        l.morador_id = w.morador;
                        l.morador_id_local = IdLocalMorador(db, w.morador);
                        l.receptor_saida_id = w.saida;
                        // The times travel as text ("08:00"); the TimeSpan fields stay for the older answers.
                        l.inicio = TimeSpan.TryParse(w.str_inicio, out var inicio) ? inicio : w.inicio;
                        l.fim = TimeSpan.TryParse(w.str_fim, out var fim) ? fim : w.fim;
                        l.domingo = w.domingo;
                        l.segunda = w.segunda;
                        l.terca = w.terca;
                        l.quarta = w.quarta;
                        l.quinta = w.quinta;
                        l.sexta = w.sexta;
                        l.sabado = w.sabado;
                        l.feriado = w.feriado;
                        l.ativo = w.ativo;
                        l.pessoa = w.usuario;
                        l.dt_ini = w.dt_ini;
                        l.dt_fim = w.dt_fim;
                        l.dt_update = DateTime.Now;
                        l.sincronizado = true;
                    })));
                // Occupants may point at a resident or at a visitor, and each gets its local id
                // resolved on its own.
                semErros &= Passo("Recebendo ocupantes de unidades", () => ReceberPaginas(request, () => { var r = getUnidadeOcupante(request, ref tokenAPI); return (r?.numeroRegistro ?? 0, r?.listaUnidadeOcupante); },
                    lista => Receber(db, db.UnidadeOcupante, lista, w => x => x.unidade_ocupante == w.unidade_ocupante, (w, l) =>
                    {
                        if (l.id_local == 0)
                            l.dt_insert = DateTime.Now;
                        l.unidade_ocupante = w.unidade_ocupante;
                        l.unidade_id = w.unidade;
                        l.ocupante_id = w.ocupante;
                        l.ocupante_id_local = IdLocalMorador(db, w.ocupante);
                        l.ocupante_visitante_id = w.ocupante_visitante;
                        l.ocupante_visitante_id_local = IdLocalVisitante(db, w.ocupante_visitante);
                        l.dt_ocupacao = w.dt_ocupacao;
                        l.dt_liberacao = w.dt_liberacao;
                        l.dt_update = DateTime.Now;
                        l.sincronizado = true;
                    })));
                // The credential reader passes the token by ref inside the lambda, so each page
                // uses the latest token.
                semErros &= Passo("Recebendo dispositivos", () => ReceberDispositivos(db, request, () => getDispositivos(request, ref tokenAPI)?.listaDispositivo));
                semErros &= Passo("Recebendo usuários dos módulos", () => ReceberPaginas(request, () => { var r = getListaMoradorModulo(request, ref tokenAPI); return (r?.numeroRegistro ?? 0, r?.listaMoradorModulo); },
                    lista => Receber(db, db.MoradorModulo, lista, w => x => x.morador_modulo == w.morador_modulo, (w, l) =>
                    {
                        if (l.id_local == 0)
                            l.dt_insert = DateTime.Now;
                        l.morador_modulo = w.morador_modulo;
                        l.condominio_id = w.cond;
                        l.morador_id = w.morador;
                        l.morador_id_local = IdLocalMorador(db, w.morador);
                        l.visitante_id = w.visitante;
                        l.visitante_id_local = IdLocalVisitante(db, w.visitante);
                        l.modulo_id = w.modulo_id;
                        // A module link resolves the module's local id the same way the helpers do
                        // for residents and visitors.
                        l.modulo_id_local = w.modulo_id == null ? null : db.Modulo.Where(x => x.modulo == w.modulo_id).Select(x => (int?)x.id_local).FirstOrDefault();
                        l.autorizacao_acesso_id = w.autorizacao_acesso;
                        l.autorizacao_acesso_id_local = IdLocalAutorizacao(db, w.autorizacao_acesso);
                        // The text user id is preferred; without it the numeric device user id is
                        // stored as text.
                        l.userid = w.user_id ?? w.userid_controlid.ToString();
                        l.dt_update = DateTime.Now;
                        l.sincronizado = true;
                    })));
                semErros &= Passo("Recebendo encomendas públicas", () => Receber(db, db.EncomendaPublica, GetEncomendaPublica(request, ref tokenAPI), w => x => x.encomenda_publica == w.encomenda_publica, (w, l) =>
                {
                    if (l.id_local == 0)
                        l.dt_insert = w.dt_hora;
                    l.encomenda_publica = w.encomenda_publica;
                    l.cond = w.cond;
                    l.path_gravacao = w.path_gravacao;
                    l.path_gravacao2 = w.path_gravacao2;
                    l.status = w.status;
                    l.ocorrencia_id = w.ocorrencia;
                    // The occurrence's local id is found only when that occurrence is stored here.
                    l.ocorrencia_id_local = w.ocorrencia == null ? null : db.Ocorrencia.Where(x => x.ocorrencia == w.ocorrencia).Select(x => (int?)x.id_local).FirstOrDefault();
                    l.dt_update = w.dt_update;
                    l.dt_fim = w.dt_fim;
                    l.sincronizado = true;
                }));
                semErros &= Passo("Recebendo etiquetas", () => ReceberPaginas(request, () => { var r = GetEtiqueta(request, ref tokenAPI); return (r?.numeroRegistro ?? 0, r?.listaEntregaEtiqueta); },
                    lista => Receber(db, db.EntregaEtiqueta, lista, w => x => x.entregas_etiqueta == w.entregas_etiqueta, (w, l) =>
                    {
                        l.entregas_etiqueta = w.entregas_etiqueta;
                        l.bloco_nome = w.bloco_nome;
                        l.unidade_nome = w.unidade_nome;
                        l.pessoa_nome = w.pessoa_nome;
                        l.dthora = w.dthora;
                        l.dthora_impressao = w.dthora_impressao;
                        l.ica_modulo = w.ica_modulo;
                        l.sincronizado = true;
                    })));

                // Any failed step keeps the old date, so the next cycle asks again for everything
                // since then, including the tables that did succeed.
                if (semErros)
                {
                    // AddOrUpdate matches on chave and inserts or replaces the parameter; the time
                    // is the server time read at the start, so changes made on the server during
                    // this cycle are requested again next time.
                    db.Parametro.AddOrUpdate(x => x.chave, new MiveMex.DB.Model.Parametro("ultima_sincronizacao", dataServidor.ToString("s")));
                    db.SaveChanges();
                }
            }

            // Clears the status line once the cycle is over.
            Status("");
            // The status sync runs only after a cycle without errors.
            if (semErros)
                SinconizaStatus();
        }

        /// <summary>
        /// Credentials created or changed on the server since request.data, read (ler) in pages of the
        /// server's size until an empty page, stored by their server id with the local ids of their
        /// resident, visitor and authorization; each new or changed credential then gets its device
        /// links, so that the worker writes it to the devices.
        /// </summary>
        private static void ReceberDispositivos(IntegradorDbContext db, Request request, Func<List<Integrador.Sincronismo.Models.Dispositivo>> ler)
        {
            // Collects the local ids of credentials that must be written to the devices again.
            var alterados = new List<int>();
            // Pages of credentials are read until an empty or null page, because the total is
            // never reached.
            ReceberPaginas(request, () => (int.MaxValue, ler()), lista =>
            {
                foreach (var web in lista)
                {
                    // Each credential is matched on its server id with its own query, one per
                    // item.
                    var local = db.Dispositivo.FirstOrDefault(x => x.dispositivo == web.dispositivo);
                    // Only a new credential, or one whose writing data changed, goes to the devices
                    // again; the credentials this instance has just sent come back unchanged.
                    var antes = local == null ? null : Tuple.Create(local.serial, local.ativo, local.dt_inicio, local.dt_fim, local.grupo_id, local.senha, local.tipo_id);
                    if (local == null)
                    {
                        // A new credential is added to the set at once, so the SaveChanges below
                        // gives it a stored row.
                        local = new MiveMex.DB.Model.Dispositivo { dt_insert = DateTime.Now };
                        db.Dispositivo.Add(local);
                    }
                    local.dispositivo = web.dispositivo;
                    local.condominio_id = web.cond ?? GlobalVariables.ID_CONDOMINIO;
                    local.morador_id = web.morador;
                    local.morador_id_local = IdLocalMorador(db, web.morador);
                    local.unidade_id = web.unidade;
                    local.visitante_id = web.visitante;
                    local.visitante_id_local = IdLocalVisitante(db, web.visitante);
                    local.autorizacao_acesso_id = web.autorizacao_acesso;
                    local.autorizacao_acesso_id_local = IdLocalAutorizacao(db, web.autorizacao_acesso);
                    local.tipo_id = web.tipo;
                    local.serial = web.serial;
                    local.serial_wiegand = web.serial_wiegand;
                    local.serial_exibicao = web.serial_exibicao;
                    local.contador = web.contador;
                    // An empty fingerprint in the answer keeps the stored template; a non-empty
                    // one must be valid Base64, or the conversion throws and the step fails.
                    local.fingerprint1 = string.IsNullOrEmpty(web.fingerprint1) ? local.fingerprint1 : Convert.FromBase64String(web.fingerprint1);
                    local.fingerprint2 = string.IsNullOrEmpty(web.fingerprint2) ? local.fingerprint2 : Convert.FromBase64String(web.fingerprint2);
                    local.qualidade_fingerprint1 = web.qualidade_fingerprint1;
                    local.qualidade_fingerprint2 = web.qualidade_fingerprint2;
                    // A numeric fingerprint id replaces the stored one; text that does not parse
                    // keeps the old value.
                    local.fingerprint_id = int.TryParse(web.id_digital, out int idDigital) ? idDigital : local.fingerprint_id;
                    local.cartao_numero = web.card_number;
                    local.senha = web.senha;
                    local.identificador = web.identificador;
                    local.modulo_tipo_id = web.modulo_tipo;
                    local.grupo_id = web.ica_grupo;
                    local.device_id = web.device_id;
                    local.dt_inicio = web.dt_ini;
                    local.dt_fim = web.dt_fim;
                    local.ativo = web.ativo;
                    local.atalho_nome = web.atalho_nome;
                    local.dentro_condominio = web.dentro_condominio;
                    local.pre_cadastrado = web.pre_cadastrado ?? false;
                    local.pessoa = web.usuario_insercao;
                    local.pessoa_exclusao = web.usuario_delecao;
                    local.dt_update = DateTime.Now;
                    local.sincronizado = true;
                    // Saved per credential, so a new row has its stored id_local before it is
                    // recorded below.
                    db.SaveChanges();
                    // Tuple equality compares the fields one by one, so any change in serial,
                    // active flag, dates, group, password or type, a new row, or any fingerprint
                    // in the answer queues the credential.
                    if (antes == null || !antes.Equals(Tuple.Create(local.serial, local.ativo, local.dt_inicio, local.dt_fim, local.grupo_id, local.senha, local.tipo_id)) || web.fingerprint1 != null)
                        alterados.Add(local.id_local);
                }
            });

            // Distinct drops repeats, such as a credential that came in two pages, so each is
            // handled once.
            foreach (var idLocal in alterados.Distinct())
            {
                // Device links are rebuilt only after every page is stored, so every credential
                // and its owner are already local.
                Integrador.Controller.DispositivoController.GerenciarDispositivoModulo(idLocal, false);
            }
        }

        /// <summary>
        /// Stores a server list: each item finds its local row by its server id (busca) or gets a
        /// new one, and copiar writes the server's values into it.
        /// </summary>
        private static void Receber<TWeb, TLocal>(IntegradorDbContext db, DbSet<TLocal> tabela, IEnumerable<TWeb> lista, Func<TWeb, Expression<Func<TLocal, bool>>> busca, Action<TWeb, TLocal> copiar) where TLocal : class, new()
        {
            // A null list is read as empty, which still ends with a SaveChanges of whatever the
            // context holds.
            foreach (var web in lista ?? Enumerable.Empty<TWeb>())
            {
                // The lookup queries the database, so rows added earlier in the same list but not
                // yet saved are not found.
                var local = tabela.FirstOrDefault(busca(web));
                bool novo = local == null;
                // A new row starts from the type's defaults, so its id_local is 0 while copiar
                // runs, and the callbacks use this to tell new rows apart.
                if (novo)
                    local = new TLocal();
                copiar(web, local);
                // Only new rows are added; existing rows are tracked by the context, so their
                // copied values are saved without it.
                if (novo)
                    tabela.Add(local);
            }
            // One save for the whole list, or for the page when called from ReceberPaginas.
            db.SaveChanges();
        }

        /// <summary>
        /// Sends each row (enviar); a row that the server answers with a positive id gets it (gravar).
        /// </summary>
        private static void Enviar<T>(IEnumerable<T> linhas, Func<T, int> enviar, Action<T, int> gravar)
        {
            // The query is materialized first, so the rows are fixed before any send and are not
            // re-read as marks change.
            foreach (var linha in linhas.ToList())
            {
                int id = enviar(linha);
                // Zero or a negative id means the send failed; the row keeps its unsynced mark and
                // goes again next cycle.
                if (id > 0)
                    gravar(linha, id);
            }
        }

        /// <summary>
        /// The local id of the row with this server id, or null.
        /// </summary>
        private static int? IdLocalMorador(IntegradorDbContext db, int? morador) => morador == null ? null : db.Morador.Where(x => x.morador == morador).Select(x => (int?)x.id_local).FirstOrDefault();
        /// <summary>
        /// Same lookup for visitors; a null server id makes no query.
        /// </summary>
        private static int? IdLocalVisitante(IntegradorDbContext db, int? visitante) => visitante == null ? null : db.Visitante.Where(x => x.visitante == visitante).Select(x => (int?)x.id_local).FirstOrDefault();
        /// <summary>
        /// Same lookup for access authorizations; a null server id makes no query.
        /// </summary>
        private static int? IdLocalAutorizacao(IntegradorDbContext db, int? autorizacao) => autorizacao == null ? null : db.AutorizacaoAcesso.Where(x => x.autorizacao_acesso == autorizacao).Select(x => (int?)x.id_local).FirstOrDefault();

        /// <summary>
        /// Reads a paged answer from page 1 on until an empty page or until the server's record
        /// count has been read.
        /// </summary>
        private static void ReceberPaginas<T>(Request request, Func<(int total, List<T> lista)> ler, Action<List<T>> gravar)
        {
            // Counts the items read so far, to compare with the server's total.
            int lidos = 0;
            // The page number lives on the shared request, which is how the reader lambda, calling
            // the server with that request, asks for the next page.
            for (request.pagina = 1; ; request.pagina++)
            {
                var (total, lista) = ler();
                // An empty or null page ends the loop before anything is stored.
                if (lista == null || lista.Count == 0)
                    break;
                gravar(lista);
                lidos += lista.Count;
                // For example, a total of 250 answered in pages of 100 stops after the third page,
                // when 300 read is at least 250, without asking for a fourth page.
                if (lidos >= total)
                    break;
            }
            // Reset to 0 so later calls that take no pages do not carry a stale page number.
            request.pagina = 0;
        }

        /// <summary>
        /// The status line exists only where the main window runs; without it the cycle goes on.
        /// </summary>
        private static void Status(string msg)
        {
            // Any exception from the status update is swallowed, so a missing window or UI thread
            // does not fail a step.
            try
            {
                atualizarStatus(msg);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs one named step: it shows the step in the status line, catches every exception and
        /// logs it with its stack trace, and returns false only when the step threw, so one failing
        /// table never stops the others.
        /// </summary>
        private static bool Passo(string nome, Action acao)
        {
            try
            {
                // The status update is inside the try, and Status swallows its own errors, so it
                // cannot fail the step.
                Status("Sincronizando: " + nome);
                acao();
                return true;
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.ERROR, $"Sincronismo - {nome}: {ex.Message} ----- {ex.StackTrace}");
                return false;
            }
        }
    }
}
