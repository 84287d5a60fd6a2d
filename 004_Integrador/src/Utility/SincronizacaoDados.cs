using MiveMex.DB;
using MiveMex.Enumeration;
using MiveMex.Support;
using System;
using System.Data.Entity.Migrations;
using System.Linq;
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
        /// workstations), writing the server ids back, and then reads the people, residents and
        /// credentials changed on the server since the last sync. Each step is logged and skipped on error, so one failing table
        /// does not stop the others; only a cycle without errors moves "ultima_sincronizacao" (the
        /// "since" date of the next cycle, read also by the device controllers) to the server time.
        /// </summary>
        public static void Sincronizar()
        {
            string tokenAPI = "";
            DateTime ultimaSincronizacao = new DateTime(2010, 1, 1);
            using (var db = new IntegradorDbContext())
            {
                var parametro = db.Parametro.FirstOrDefault(x => x.chave == "ultima_sincronizacao");
                if (parametro != null)
                    ultimaSincronizacao = DateTime.ParseExact(parametro.valor, "s", System.Globalization.CultureInfo.InvariantCulture);
            }
            var request = new Request { token = GlobalVariables.Token, versao = GlobalVariables.VERSAO, data = ultimaSincronizacao.ToString("s"), usuario = GlobalVariables.PessoaLogada?.pessoa };

            var dataHora = getDataHora(request, ref tokenAPI);
            if (string.IsNullOrWhiteSpace(dataHora?.dataHora))
            {
                LogManager.Add(null, LogTipo.ERROR, "Sincronismo - Não foi possível recuperar a hora do servidor");
                return;
            }
            DateTime dataServidor = DateTime.Parse(dataHora.dataHora, System.Globalization.CultureInfo.InvariantCulture);
            MiveMex.GlobalVariables.DATA_SERVIDOR = GlobalVariables.DATA_SERVIDOR = dataServidor;
            bool semErros = true;

            semErros &= Passo("Configuração", () =>
            {
                var configuracao = getConfiguracao(request, ref tokenAPI);
                if (configuracao?.configCondominio != null)
                    GlobalVariables.CONFIGURACAO_CONDOMINIO = configuracao.configCondominio;

                // The server's settings update the stored condominium and the running flags;
                // operar_offline is a local setting and the licence flag is not touched.
                var web = configuracao?.configuracao;
                if (web == null)
                    return;
                using (var db = new IntegradorDbContext())
                {
                    var condominio = db.Condominio.FirstOrDefault(x => x.condominio == web.condominio);
                    if (condominio == null)
                        return;
                    condominio.nome = web.condominioNome;
                    condominio.cartao_tipo = web.tipoCartao;
                    condominio.facility_code = web.facilityCode.ToString();
                    condominio.cadastradora_linear = web.cadastradorPadraoLinear;
                    condominio.timeout_passagem = web.timeoutPassagem;
                    condominio.uf_padrao = web.uf;
                    condominio.controle_acesso_ativo = web.controleAcesso ?? false;
                    condominio.autorizacao_acesso_ativo = web.autorizacaoAcesso ?? false;
                    condominio.controle_vagas_ativo = web.controleVagas ?? false;
                    condominio.vagas_ignorar_moto = web.vagasIgnorarMoto ?? false;
                    db.SaveChanges();

                    GlobalVariables.CARTAO_TIPO = (CartaoTipo)condominio.cartao_tipo;
                    GlobalVariables.FACILITY_CODE = condominio.facility_code;
                    GlobalVariables.CADASTRADORA_LINEAR = condominio.cadastradora_linear;
                    GlobalVariables.TIMEOUT_PASSAGEM = condominio.timeout_passagem ?? 0;
                    GlobalVariables.UF_PADRAO = condominio.uf_padrao;
                    GlobalVariables.CONTROLE_ACESSO_ATIVO = condominio.controle_acesso_ativo;
                    GlobalVariables.AUTORIZACAO_ACESSO_ATIVO = condominio.autorizacao_acesso_ativo;
                    GlobalVariables.CONTROLE_VAGAS_ATIVO = condominio.controle_vagas_ativo;
                    GlobalVariables.VAGAS_IGNORAR_MOTO = condominio.vagas_ignorar_moto;
                }
            });

            using (var db = new IntegradorDbContext())
            {
                semErros &= Passo("Visitantes", () =>
                {
                    foreach (var visitante in db.Visitante.Where(x => !x.sincronizado).ToList())
                        SincronizarVisitante(db, request, visitante, tokenAPI);
                    foreach (var visitanteDestino in db.VisitanteDestino.Where(x => !x.sincronizado && x.visitante_id != null).ToList())
                        SincronizarVisitanteDestino(db, request, visitanteDestino, tokenAPI);
                });

                semErros &= Passo("Moradores", () =>
                {
                    // Residents with a person go first, so a vehicle row finds its owner's id.
                    foreach (var morador in db.Morador.Where(x => !x.sincronizado).OrderBy(x => !x.pessoa_id_local.HasValue).ToList())
                    {
                        request.usuario = morador.pessoa_cadastro;
                        Integrador.Sincronismo.Models.Morador retorno = null;
                        if (morador.pessoa_id_local != null)
                        {
                            retorno = postMorador(tokenAPI, request, DBModelWebServiceParser.ParsePessoa(morador.pessoa, morador), DBModelWebServiceParser.ParseMorador(morador));
                            if (retorno != null)
                            {
                                morador.pessoa.pessoa = retorno.pessoa ?? morador.pessoa.pessoa;
                                morador.pessoa.dt_update = DateTime.Now;
                                morador.pessoa.sincronizado = true;
                                morador.pessoa_id = retorno.pessoa;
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

                        if (retorno != null)
                        {
                            morador.morador = retorno.morador;
                            morador.dt_update = DateTime.Now;
                            morador.sincronizado = true;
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
                        db.SaveChanges();
                    }
                    request.usuario = GlobalVariables.PessoaLogada?.pessoa;
                });

                semErros &= Passo("Autorizações", () =>
                {
                    var autorizacoes = db.AutorizacaoAcesso.Where(x => !x.sincronizado && (x.visitante_id_local == null || x.visitante_id != null)).ToList();
                    if (!autorizacoes.Any())
                        return;
                    var retorno = postAutorizacoesAcessos(tokenAPI, request, null, autorizacoes.Select(x => DBModelWebServiceParser.ParseAutorizacaoAcesso(x)).ToArray());
                    foreach (var id in retorno?.AutorizacaoAcessoIds ?? new Integrador.Sincronismo.Models.AutorizacoesIds[0])
                    {
                        var autorizacao = autorizacoes.FirstOrDefault(x => x.id_local == id.id_integrador);
                        if (autorizacao == null || id.id_web <= 0)
                            continue;
                        autorizacao.autorizacao_acesso = id.id_web;
                        autorizacao.sincronizado = true;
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
                    if (!dispositivos.Any())
                        return;
                    var ids = postDispositivos(tokenAPI, request, dispositivos.Select(x => DBModelWebServiceParser.ParseDispositivo(x)).ToArray());
                    foreach (var id in ids ?? new System.Collections.Generic.List<Integrador.Sincronismo.Models.DispositivosIds>())
                    {
                        var dispositivo = dispositivos.FirstOrDefault(x => x.id_local == id.id_integrador);
                        if (dispositivo == null || id.id_web <= 0)
                            continue;
                        dispositivo.dispositivo = id.id_web;
                        dispositivo.sincronizado = true;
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
                    foreach (var log in db.ControleVagaLog.Where(x => !x.sincronizado).ToList())
                    {
                        int id = postLogControleVagas(tokenAPI, request, DBModelWebServiceParser.ParseControleVagaLog(log));
                        if (id > 0)
                        {
                            log.controle_vaga_log = id;
                            log.sincronizado = true;
                        }
                    }
                    db.SaveChanges();
                });

                semErros &= Passo("Dispositivo x módulo", () =>
                {
                    var links = db.DispositivoModulo.Where(x => !x.sincronizado && x.dispositivo_id != null).ToList();
                    if (!links.Any())
                        return;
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
                    foreach (var moradorModulo in db.MoradorModulo.Where(x => !x.sincronizado && (x.morador_id != null || x.visitante_id != null)).ToList())
                    {
                        int id = postMoradorModulo(tokenAPI, request, DBModelWebServiceParser.ParseDispositivoControlId(moradorModulo));
                        if (id > 0)
                        {
                            moradorModulo.morador_modulo = id;
                            moradorModulo.sincronizado = true;
                        }
                    }
                    db.SaveChanges();
                });

                semErros &= Passo("Unidades", () =>
                {
                    foreach (var unidade in db.Unidade.Where(x => !x.sincronizado).ToList())
                    {
                        if (postUnidade(tokenAPI, DBModelWebServiceParser.ParseUnidade(unidade)) > 0)
                            unidade.sincronizado = true;
                    }
                    foreach (var ocupante in db.UnidadeOcupante.Where(x => !x.sincronizado).ToList())
                    {
                        int id = postUnidadeOcupante(tokenAPI, request, DBModelWebServiceParser.ParseUnidadeOcupante(ocupante));
                        if (id > 0)
                        {
                            ocupante.unidade_ocupante = id;
                            ocupante.sincronizado = true;
                        }
                    }
                    db.SaveChanges();
                });

                semErros &= Passo("Módulos", () =>
                {
                    // The module's IP travels in the request.
                    foreach (var modulo in db.Modulo.Where(x => !x.sincronizado).ToList())
                    {
                        request.ip = modulo.ip;
                        if (postModulo(tokenAPI, request, DBModelWebServiceParser.ParseModulo(modulo)) > 0)
                            modulo.sincronizado = true;
                    }
                    request.ip = null;
                    db.SaveChanges();
                });

                semErros &= Passo("Zonas de tempo", () =>
                {
                    foreach (var zonaTempo in db.ZonaTempo.Where(x => !x.sincronizado).ToList())
                    {
                        int id = postZonaTempo(tokenAPI, request, DBModelWebServiceParser.ParseZonaTempo(zonaTempo));
                        if (id > 0)
                        {
                            zonaTempo.zona_tempo = id;
                            zonaTempo.sincronizado = true;
                        }
                    }
                    db.SaveChanges();
                });

                semErros &= Passo("Ocorrências", () =>
                {
                    foreach (var ocorrencia in db.Ocorrencia.Where(x => !x.sincronizado && (x.visitante_id_local == null || x.visitante_id != null)).ToList())
                    {
                        int id = postOcorrencia(tokenAPI, request, DBModelWebServiceParser.ParseOcorrencia(ocorrencia));
                        if (id > 0)
                        {
                            ocorrencia.ocorrencia = id;
                            ocorrencia.sincronizado = true;
                        }
                    }
                    db.SaveChanges();
                });

                semErros &= Passo("Eventos", () =>
                {
                    // Events sent in a batch are flagged as not real-time.
                    foreach (var evento in db.Evento.Where(x => !x.sincronizado).OrderBy(x => x.data).ToList())
                    {
                        evento.tempo_real = false;
                        var resultado = postEvento(tokenAPI, request, DBModelWebServiceParser.ParseEvento(evento));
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
                    var clients = db.Client.Where(x => !x.sincronizado).ToList();
                    if (clients.Any() && postClient(tokenAPI, request, DBModelWebServiceParser.ParseClient(clients)))
                    {
                        clients.ForEach(x => x.sincronizado = true);
                        db.SaveChanges();
                    }
                });

                semErros &= Passo("Recebendo pessoas", () => ReceberPessoas(db, request, ref tokenAPI));
                semErros &= Passo("Recebendo moradores", () => ReceberMoradores(db, request, ref tokenAPI));
                semErros &= Passo("Recebendo dispositivos", () => ReceberDispositivos(db, request, ref tokenAPI));

                if (semErros)
                {
                    db.Parametro.AddOrUpdate(x => x.chave, new MiveMex.DB.Model.Parametro("ultima_sincronizacao", dataServidor.ToString("s")));
                    db.SaveChanges();
                }
            }

            atualizarStatus("");
            if (semErros)
                SinconizaStatus();
        }

        /// <summary>
        /// People created or changed on the server since request.data, page by page, stored by
        /// their server id.
        /// </summary>
        private static void ReceberPessoas(IntegradorDbContext db, Request request, ref string tokenAPI)
        {
            for (request.pagina = 1; ; request.pagina++)
            {
                var resposta = getPessoa(request, ref tokenAPI);
                if (resposta?.listaPessoa == null || resposta.listaPessoa.Count == 0)
                    break;

                foreach (var web in resposta.listaPessoa)
                {
                    var local = db.Pessoa.FirstOrDefault(x => x.pessoa == web.pessoa);
                    if (local == null)
                    {
                        local = new MiveMex.DB.Model.Pessoa { dt_insert = DateTime.Now };
                        db.Pessoa.Add(local);
                    }
                    local.pessoa = web.pessoa;
                    local.condominio_id = web.cond ?? GlobalVariables.ID_CONDOMINIO;
                    local.nivel = web.nivel;
                    local.nome = web.nome;
                    local.nome_busca = Util.RemoverAcentos(web.nome);
                    local.foto = web.foto;
                    local.ativo = web.ativo;
                    local.rg = web.rg;
                    local.emissor = web.rg_emissor;
                    local.cpf = web.cpf;
                    local.telefone1 = web.telefone1;
                    local.telefone2 = web.telefone2;
                    local.email = web.email;
                    local.dt_nascimento = web.dt_nascimento;
                    local.atestado_saude = web.atestado_saude ?? false;
                    local.usuario = web.usuario;
                    local.senha = web.senha;
                    local.oculto = web.oculto;
                    local.matricula = web.matricula;
                    local.sexo = web.sexo;
                    local.observacao = web.observacao;
                    local.pessoa_cadastro = web.pessoa_insercao;
                    local.dt_update = DateTime.Now;
                    local.sincronizado = true;
                }
                db.SaveChanges();
            }
            request.pagina = 0;
        }

        /// <summary>
        /// Residents (a person or a vehicle in a unit) created or changed on the server since
        /// request.data, page by page, stored by their server id with the local id of their person.
        /// </summary>
        private static void ReceberMoradores(IntegradorDbContext db, Request request, ref string tokenAPI)
        {
            for (request.pagina = 1; ; request.pagina++)
            {
                var resposta = getMoradores(request, ref tokenAPI);
                if (resposta?.listaMorador == null || resposta.listaMorador.Count == 0)
                    break;

                foreach (var web in resposta.listaMorador)
                {
                    var local = db.Morador.FirstOrDefault(x => x.morador == web.morador);
                    if (local == null)
                    {
                        local = new MiveMex.DB.Model.Morador { dt_insert = DateTime.Now };
                        db.Morador.Add(local);
                    }
                    local.morador = web.morador;
                    local.condominio_id = web.cond ?? GlobalVariables.ID_CONDOMINIO;
                    local.pessoa_id = web.pessoa;
                    local.pessoa_id_local = web.pessoa == null ? null : db.Pessoa.Where(x => x.pessoa == web.pessoa).Select(x => (int?)x.id_local).FirstOrDefault();
                    local.veiculo_id = web.veiculo;
                    local.veiculo_id_local = web.veiculo == null ? null : db.Veiculo.Where(x => x.veiculo == web.veiculo).Select(x => (int?)x.id_local).FirstOrDefault();
                    local.unidade_id = web.unidade;
                    local.morador_tipo_id = web.tipo;
                    local.ativo = web.ativo ?? true;
                    local.ordem_telefone = web.ordem_telefone;
                    local.pessoa_cadastro = web.origem_pessoa;
                    local.pessoa_exclusao = web.exclusao_pessoa;
                    local.dt_update = DateTime.Now;
                    local.sincronizado = true;
                }
                db.SaveChanges();
            }
            request.pagina = 0;
        }

        /// <summary>
        /// Credentials created or changed on the server since request.data, read in pages of the
        /// server's size until an empty page, stored by their server id with the local ids of their
        /// resident, visitor and authorization; each new or changed credential then gets its device
        /// links, so that the worker writes it to the devices.
        /// </summary>
        private static void ReceberDispositivos(IntegradorDbContext db, Request request, ref string tokenAPI)
        {
            var alterados = new System.Collections.Generic.List<int>();
            for (request.pagina = 1; ; request.pagina++)
            {
                var resposta = getDispositivos(request, ref tokenAPI);
                if (resposta?.listaDispositivo == null || resposta.listaDispositivo.Count == 0)
                    break;

                foreach (var web in resposta.listaDispositivo)
                {
                    var local = db.Dispositivo.FirstOrDefault(x => x.dispositivo == web.dispositivo);
                    // Only a new credential, or one whose writing data changed, goes to the devices
                    // again; the credentials this instance has just sent come back unchanged.
                    var antes = local == null ? null : Tuple.Create(local.serial, local.ativo, local.dt_inicio, local.dt_fim, local.grupo_id, local.senha, local.tipo_id);
                    if (local == null)
                    {
                        local = new MiveMex.DB.Model.Dispositivo { dt_insert = DateTime.Now };
                        db.Dispositivo.Add(local);
                    }
                    local.dispositivo = web.dispositivo;
                    local.condominio_id = web.cond ?? GlobalVariables.ID_CONDOMINIO;
                    local.morador_id = web.morador;
                    local.morador_id_local = web.morador == null ? null : db.Morador.Where(x => x.morador == web.morador).Select(x => (int?)x.id_local).FirstOrDefault();
                    local.unidade_id = web.unidade;
                    local.visitante_id = web.visitante;
                    local.visitante_id_local = web.visitante == null ? null : db.Visitante.Where(x => x.visitante == web.visitante).Select(x => (int?)x.id_local).FirstOrDefault();
                    local.autorizacao_acesso_id = web.autorizacao_acesso;
                    local.autorizacao_acesso_id_local = web.autorizacao_acesso == null ? null : db.AutorizacaoAcesso.Where(x => x.autorizacao_acesso == web.autorizacao_acesso).Select(x => (int?)x.id_local).FirstOrDefault();
                    local.tipo_id = web.tipo;
                    local.serial = web.serial;
                    local.serial_wiegand = web.serial_wiegand;
                    local.serial_exibicao = web.serial_exibicao;
                    local.contador = web.contador;
                    local.fingerprint1 = string.IsNullOrEmpty(web.fingerprint1) ? local.fingerprint1 : Convert.FromBase64String(web.fingerprint1);
                    local.fingerprint2 = string.IsNullOrEmpty(web.fingerprint2) ? local.fingerprint2 : Convert.FromBase64String(web.fingerprint2);
                    local.qualidade_fingerprint1 = web.qualidade_fingerprint1;
                    local.qualidade_fingerprint2 = web.qualidade_fingerprint2;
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
                    db.SaveChanges();
                    if (antes == null || !antes.Equals(Tuple.Create(local.serial, local.ativo, local.dt_inicio, local.dt_fim, local.grupo_id, local.senha, local.tipo_id)) || web.fingerprint1 != null)
                        alterados.Add(local.id_local);
                }
            }
            request.pagina = 0;

            foreach (var idLocal in alterados.Distinct())
            {
                Integrador.Controller.DispositivoController.GerenciarDispositivoModulo(idLocal, false);
            }
        }

        private static bool Passo(string nome, Action acao)
        {
            try
            {
                atualizarStatus("Sincronizando: " + nome);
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
