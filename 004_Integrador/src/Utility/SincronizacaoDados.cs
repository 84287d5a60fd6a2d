using MiveMex.DB;
using MiveMex.Enumeration;
using MiveMex.Support;
using System;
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
        /// One sync cycle of the start-up worker: reads the condominium configuration (which also
        /// fetches the bearer token), then sends every local row still marked unsynced, owners before
        /// what hangs on them (visitors, residents, devices, device-module links, units, modules,
        /// authorizations, time zones, occurrences, events, workstations), writing the server ids back.
        /// Each step is logged and skipped on error, so one failing table does not stop the others.
        /// </summary>
        public static void Sincronizar()
        {
            string tokenAPI = "";
            var request = new Request { token = GlobalVariables.Token, versao = GlobalVariables.VERSAO, data = DateTime.Now.ToString("s"), usuario = GlobalVariables.PessoaLogada?.pessoa };

            Passo("Configuração", () =>
            {
                var configuracao = getConfiguracao(request, ref tokenAPI);
                if (configuracao?.configCondominio != null)
                    GlobalVariables.CONFIGURACAO_CONDOMINIO = configuracao.configCondominio;
            });

            using (var db = new IntegradorDbContext())
            {
                Passo("Visitantes", () =>
                {
                    foreach (var visitante in db.Visitante.Where(x => !x.sincronizado).ToList())
                        SincronizarVisitante(db, request, visitante, tokenAPI);
                    foreach (var visitanteDestino in db.VisitanteDestino.Where(x => !x.sincronizado && x.visitante_id != null).ToList())
                        SincronizarVisitanteDestino(db, request, visitanteDestino, tokenAPI);
                });

                Passo("Moradores", () =>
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

                Passo("Dispositivos", () =>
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

                Passo("Controle de vagas", () =>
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

                Passo("Dispositivo x módulo", () =>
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

                Passo("Morador x módulo", () =>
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

                Passo("Unidades", () =>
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

                Passo("Módulos", () =>
                {
                    foreach (var modulo in db.Modulo.Where(x => !x.sincronizado || !x.sincronizado_edicao).ToList())
                    {
                        if (postModulo(tokenAPI, request, DBModelWebServiceParser.ParseModulo(modulo)) > 0)
                        {
                            modulo.sincronizado = true;
                            modulo.sincronizado_edicao = true;
                        }
                    }
                    db.SaveChanges();
                });

                Passo("Autorizações", () =>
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

                Passo("Zonas de tempo", () =>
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

                Passo("Ocorrências", () =>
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

                Passo("Eventos", () =>
                {
                    foreach (var evento in db.Evento.Where(x => !x.sincronizado).OrderBy(x => x.data).ToList())
                    {
                        var resultado = postEvento(tokenAPI, request, DBModelWebServiceParser.ParseEvento(evento));
                        if (resultado != null && resultado.result)
                        {
                            evento.evento = resultado.EventoID ?? evento.evento;
                            evento.sincronizado = true;
                        }
                    }
                    db.SaveChanges();
                });

                Passo("Estações", () =>
                {
                    var clients = db.Client.Where(x => !x.sincronizado).ToList();
                    if (clients.Any() && postClient(tokenAPI, request, DBModelWebServiceParser.ParseClient(clients)))
                    {
                        clients.ForEach(x => x.sincronizado = true);
                        db.SaveChanges();
                    }
                });
            }

            SinconizaStatus();
        }

        private static void Passo(string nome, Action acao)
        {
            try
            {
                atualizarStatus("Sincronizando: " + nome);
                acao();
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.ERROR, $"Sincronismo - {nome}: {ex.Message} ----- {ex.StackTrace}");
            }
        }
    }
}
