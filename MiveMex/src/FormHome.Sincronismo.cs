/*
 * Runs one two-way synchronisation between the local Entity Framework database and the
 * access-control web service, then rebuilds the in-memory fingerprint templates. It first reads
 * the server clock, then pushes local rows still flagged unsynced: visitors, residents, devices,
 * vacancy logs, module and user links, units, modules, occurrences and events. Each returned
 * server id is stored and passed on to dependent rows through their local ids. It then pulls
 * reference data and paged entity lists changed since the last stored sync time and upserts them,
 * carrying over local-only columns. A single Requisicao is reused and mutated (user, page, ip)
 * across calls, and whether the sync finishes, throws or stops for lack of server time, the
 * template rebuild and form refresh run afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.Migrations;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using MiveMex.DB.Model;
using MiveMex.Model;
using MiveMex.Model.Modulo;
using MiveMex.Support;
using Integrador.Utility.Extension;
using MiveMex.WSAcesso;
using System.ServiceModel;
using MiveMex.DB;
using MiveMex.Enumeration;
using System.Net.NetworkInformation;
using MiveMex.View;
using System.Web.Services;

namespace MiveMex
{
    public partial class FormHome : Form
    {
        /// <summary>
        /// Returns nothing and lets no exception out: sync failures are logged locally and reported
        /// to the server as a sinc-status log, and rebuild failures are only logged. The sync and
        /// the rebuild each open their own context, so tracked entities are never shared between
        /// the two phases.
        /// </summary>
        private void SincronizarDados()
        {
            // Any exception here ends the sync at that point, for example a server time in an
            // unexpected format or a failed web service call. Rows already committed stay
            // committed because every step runs its own SaveChanges, and the stored last sync time
            // is not advanced.
            try
            {
                // Starting point when no sync has ever completed, so the first run asks the server
                // for everything changed since this fixed date.
                DateTime dtPrimeiraSinc = new DateTime(2010, 1, 1);
                // The goto below leaves this using block, which still disposes the context before
                // the rebuild opens a new one.
                using (IntegradorDbContext _db = new IntegradorDbContext())
                {
                    // The stored value is the server time written at the end of the last
                    // successful run, in the sortable "s" pattern that ParseExact below reads
                    // back; a value in any other format throws and aborts the sync.
                    Parametro paramUltimaSinc = _db.Parametro.FirstOrDefault(x => x.chave == "ultima_sincronizacao");
                    // Either the stored time or the fixed first-sync date; it travels to the
                    // server as the request's data field for every incremental pull.
                    DateTime primeiraData;
                    if (paramUltimaSinc != null)
                        primeiraData = DateTime.ParseExact(paramUltimaSinc.valor, "s", System.Globalization.CultureInfo.InvariantCulture);
                    else
                        primeiraData = dtPrimeiraSinc;

                    // One service client serves every call of the sync phase; only the background
                    // log senders create their own.
                    WSAcessoV3 acessoPortaria = new WSAcessoV3();
                    // Shared request: token and version stay fixed and data carries the last sync
                    // time. usuario, pagina and ip are overwritten step by step below, so each
                    // call sends whatever the previous step left in them unless that step resets
                    // them.
                    Requisicao requisicao = new Requisicao { token = GlobalVariables.Token, data = primeiraData.ToString("s"), versao = GlobalVariables.VERSAO, usuario = GlobalVariables.PessoaLogada?.pessoa };
                    // The server clock is read before anything is pushed or pulled. This value,
                    // not the local clock, becomes the next sync start, so rows changed on the
                    // server while this run is going are fetched again next time.
                    string dtHoraSTR = acessoPortaria.getDtHora(requisicao);
                    // A blank reply stops the whole exchange: nothing is pushed or pulled and the
                    // last sync time stays as it was.
                    if (String.IsNullOrWhiteSpace(dtHoraSTR))
                    {
                        // Only a local log entry is written here; unlike device errors, nothing
                        // about this is sent to the server.
                        LogManager.Add(null, LogTipo.ERRO, $"Não foi possível recuperar a hora do servidor");

                        // Jumps past the sync catch block straight to the template rebuild, so
                        // templates and condominium data are still reloaded from whatever the
                        // local database already holds.
                        goto ReconstruirTemplates;
                    }

                    // The pattern has no fraction or zone, so a reply such as one with
                    // milliseconds does not match, throws, and lands in the outer catch.
                    DateTime dtHoraRetorno = DateTime.ParseExact(dtHoraSTR, "yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    // Set before any push so the server clock is available globally even if a
                    // later step of this run fails.
                    GlobalVariables.DATA_SERVIDOR = dtHoraRetorno;



                    // Enviar Visitante Ainda Não Sincronizado
                    {
                        // Visitors are pushed first because occurrences, devices and user-module
                        // links handled later need the server visitor id this loop writes onto
                        // them.
                        Util.ToolStripStatusLabelText(tsslMensagem, $"Enviando visitantes...");
                        // ToList closes the query before the loop body runs SaveChanges, so saving
                        // happens while no data reader is open on the context.
                        foreach (DB.Model.Visitante visNaoSinc in _db.Visitante.Where(x => !x.sincronizado).ToList())
                        {
                            // The request's user becomes the person stored on the visitor row, so
                            // each visitor is sent under its own recorded person rather than the
                            // logged-in operator.
                            requisicao.usuario = visNaoSinc.pessoa;
                            // A positive id means the server accepted the visitor; zero or a
                            // negative value leaves the row unsynced so the next run tries it
                            // again.
                            int visitanteId = acessoPortaria.salvarVisitante(requisicao, DBModelWebServiceParser.ParseVisitante(visNaoSinc));
                            if (visitanteId > 0)
                            {
                                // Saved at once, before dependent rows are touched, so the row
                                // keeps its server id and synced flag even if a later step of this
                                // run throws.
                                visNaoSinc.visitante = visitanteId;
                                visNaoSinc.sincronizado = true;
                                visNaoSinc.dt_update = DateTime.Now;
                                // Each record is committed on its own, a pattern repeated through
                                // every push loop, so a failure partway leaves earlier records
                                // finished.
                                _db.SaveChanges();
                                {
                                    // Ocorrencia
                                    List<DB.Model.Ocorrencia> listaOcorrencia = _db.Ocorrencia.Where(x => x.visitante_id_local == visNaoSinc.id_local).ToList();
                                    // Occurrences point at the visitor by local id; giving them
                                    // the server id lets them be sent later with a reference the
                                    // server knows. Their sync flag is left unchanged here.
                                    foreach (DB.Model.Ocorrencia ocorrencia in listaOcorrencia)
                                    {
                                        ocorrencia.visitante_id = visitanteId;
                                        ocorrencia.dt_update = DateTime.Now;
                                    }
                                    // Commits the occurrence updates before devices and links are
                                    // loaded in the next block.
                                    _db.SaveChanges();
                                }
                                {
                                    // Dispositivos
                                    List<DB.Model.Dispositivo> listaDispositivoVisitante = _db.Dispositivo.Where(x => x.visitante_id_local == visNaoSinc.id_local).ToList();
                                    // Devices owned by this visitor get the server id too, again
                                    // without changing their sync flag.
                                    foreach (var dispositivo in listaDispositivoVisitante)
                                    {
                                        dispositivo.visitante_id = visitanteId;
                                        dispositivo.dt_update = DateTime.Now;
                                    }

                                    // Morador Modulo
                                    List<MoradorModulo> listaMorModErro = _db.MoradorModulo.Where(x => x.visitante_id_local == visNaoSinc.id_local).ToList();
                                    // User-module links are reset to unsynced so the link push
                                    // step later in this run sends each again with the new server
                                    // visitor id.
                                    foreach (MoradorModulo morModErro in listaMorModErro)
                                    {
                                        morModErro.visitante_id = visitanteId;
                                        morModErro.dt_update = DateTime.Now;
                                        morModErro.sincronizado = false; // Caso o Visitante foi salvo novamente no banco, o ID REPORT será atualizado
                                    }
                                    // One save covers both the device and the link updates made
                                    // just above.
                                    _db.SaveChanges();
                                }
                            }
                        }
                    }



                    // Enviar Moradores e Pessoas
                    {
                        // Status label text is updated before each phase so the operator can see
                        // which step a slow or failing run is on.
                        Util.ToolStripStatusLabelText(tsslMensagem, $"Enviando moradores...");
                        // OrderBy on a bool puts false first, so residents tied to a local person
                        // are sent before vehicle-only ones; rows A (person), B (vehicle), C
                        // (person) are sent A, C, B.
                        foreach (var morador in _db.Morador.Where(x => !x.sincronizado).OrderBy(x => !x.pessoa_id_local.HasValue).ToList())
                        {
                            // Stays null when neither branch runs or the call fails, which skips
                            // the shared completion below and leaves the resident for the next
                            // run.
                            WSAcesso.Morador morWebServiceEnvio = null;

                            // Resident tied to a person: one call sends person and resident
                            // together and returns both server ids in one object.
                            if (morador.pessoa_id_local != null)
                            {
                                // The request's user is the resident's pessoa_cadastro value for
                                // this call and the vehicle call below.
                                requisicao.usuario = morador.pessoa_cadastro;
                                morWebServiceEnvio = acessoPortaria.salvarPessoaV1(requisicao, DBModelWebServiceParser.ParsePessoa(morador.pessoa, morador), DBModelWebServiceParser.ParseMorador(morador));
                                // A null reply means the save failed; the person, resident and
                                // vehicles keep their current state.
                                if (morWebServiceEnvio != null)
                                {
                                    {
                                        // Salvando Foto da pessoa
                                        if (!string.IsNullOrWhiteSpace(morador.pessoa.foto))
                                        {
                                            // Photo failures are caught here, so a missing or
                                            // unreadable file is only logged and the person is
                                            // still marked synced below.
                                            try
                                            {
                                                if (File.Exists(morador.pessoa.foto))
                                                {
                                                    // The photo is sent only when the stored path exists
                                                    // on disk; the whole file is read and sent
                                                    // Base64-encoded against the resident id just
                                                    // returned.
                                                    acessoPortaria.salvarFoto(GlobalVariables.Token, morWebServiceEnvio.morador, Convert.ToBase64String(File.ReadAllBytes(morador.pessoa.foto)));
                                                }
                                            }
                                            catch (Exception exc)
                                            {
                                                LogManager.Add(null, LogTipo.EXCECAO, $"{exc.Message} ----- {exc.StackTrace}");

                                            }
                                        }
                                    }


                                    // The server person id goes onto both the person row and the
                                    // resident's pessoa_id, so later pulls can match them by
                                    // server id.
                                    morador.pessoa.pessoa = morWebServiceEnvio.pessoa;
                                    morador.pessoa.dt_update = DateTime.Now;
                                    morador.pessoa.sincronizado = true;
                                    morador.pessoa_id = morWebServiceEnvio.pessoa;
                                    // Saved before vehicles are loaded so the person's new state
                                    // is committed even if the vehicle update fails.
                                    _db.SaveChanges();
                                    {
                                        // Atualizando pessoa_id dos veículos
                                        List<DB.Model.Veiculo> listaVeiculoMorador = _db.Veiculo.Where(x => x.proprietario_morador_id_local == morador.id_local).ToList();
                                        // Vehicles owned by this resident take the server resident
                                        // id and are flagged unsynced, so a later run sends them
                                        // with an owner the server knows.
                                        foreach (DB.Model.Veiculo veiculo in listaVeiculoMorador)
                                        {
                                            veiculo.proprietario_morador_id = morWebServiceEnvio.morador;
                                            veiculo.dt_update = DateTime.Now;

                                            veiculo.sincronizado = false; // Refazer o Envio do Veículo ao Servidor. Esta informação não será desfeita da base local
                                        }
                                        // Commits the owner id and the unsynced flag on every
                                        // vehicle of this resident together.
                                        _db.SaveChanges();
                                    }
                                }
                            }
                            else if (morador.veiculo_id_local != null)
                            {
                                // Vehicle-only resident: the vehicle call also returns a resident
                                // object, whose veiculo and morador ids are used below.
                                requisicao.usuario = morador.pessoa_cadastro;
                                morWebServiceEnvio = acessoPortaria.salvaVeiculo(requisicao, DBModelWebServiceParser.ParseVeiculo(morador.veiculo, morador));
                                if (morWebServiceEnvio != null)
                                {
                                    // The server vehicle id goes onto both the vehicle row and the
                                    // resident's veiculo_id.
                                    morador.veiculo.veiculo = morWebServiceEnvio.veiculo;
                                    morador.veiculo.sincronizado = true;
                                    morador.veiculo.dt_update = DateTime.Now;
                                    morador.veiculo_id = morWebServiceEnvio.veiculo;
                                    _db.SaveChanges();
                                }
                            }

                            // Shared completion for both branches: the server resident id is
                            // stored and the resident marked synced, then dependent devices and
                            // user-module links receive that id.
                            if (morWebServiceEnvio != null)
                            {
                                morador.morador = morWebServiceEnvio.morador;
                                morador.dt_update = DateTime.Now;
                                morador.sincronizado = true;
                                _db.SaveChanges();
                                {
                                    // Dispositivos
                                    List<DB.Model.Dispositivo> listaDispositivoMorador = _db.Dispositivo.Where(x => x.morador_id_local == morador.id_local).ToList();
                                    // Devices and links are flagged unsynced so the device and
                                    // link push steps later in this same run send them again with
                                    // the server resident id.
                                    foreach (var dispositivo in listaDispositivoMorador)
                                    {
                                        dispositivo.morador_id = morWebServiceEnvio.morador;
                                        dispositivo.dt_update = DateTime.Now;
                                        dispositivo.sincronizado = false; // Caso o Morador foi salvo novamente no banco, o ID Report será atualizado
                                    }

                                    // Morador Modulo
                                    List<MoradorModulo> listaMorMod = _db.MoradorModulo.Where(x => x.morador_id_local == morador.id_local).ToList();
                                    foreach (MoradorModulo morMod in listaMorMod)
                                    {
                                        morMod.morador_id = morWebServiceEnvio.morador;
                                        morMod.dt_update = DateTime.Now;
                                        morMod.sincronizado = false; // Caso o Morador foi salvo novamente no banco, o ID Report será atualizado
                                    }
                                    // One save covers both device and link updates for this
                                    // resident.
                                    _db.SaveChanges();
                                }
                            }
                        }
                    }



                    // Enviar Dispositivos
                    {
                        // Devices are pushed after visitors and residents, so their owner's server
                        // id is usually known by this point.
                        Util.ToolStripStatusLabelText(tsslMensagem, $"Enviando dispositivos...");
                        foreach (var dispositivo in _db.Dispositivo.Where(x => !x.sincronizado).ToList())
                        {
                            // Only one owner kind is checked, in the order resident, visitor,
                            // access authorisation; a device with none of the three local ids goes
                            // straight to the upload.
                            if (dispositivo.morador_id_local != null)
                            {
                                if (dispositivo.morador_id == null)
                                {
                                    // When the device has no owner server id, it is copied from
                                    // the owner's local row; it stays null if that owner has never
                                    // been synced.
                                    dispositivo.morador_id = _db.Morador.Where(x => x.id_local == dispositivo.morador_id_local).Select(x => x.morador).FirstOrDefault();
                                    _db.SaveChanges();

                                    // Owner still unknown: the device is skipped and stays
                                    // unsynced for a later run, and the error is logged locally
                                    // and sent to the server in the background.
                                    if (dispositivo.morador_id == null)
                                    {
                                        string msgErro = $"Não foi possível sincronizar dispositivo do tipo { dispositivo.tipo.nome } e serial { dispositivo.serial }: Morador associado não sincronizado";
                                        LogManager.Add(null, LogTipo.ERRO, msgErro);

                                        //Enviando Log de Erro
                                        Task.Factory.StartNew(() =>
                                        {
                                            try
                                            {
                                                // The background task builds its own client, and its
                                                // failure is only written to the local log; the task
                                                // is started and never awaited, so the loop goes on
                                                // at once.
                                                WSAcessoV3 serviceController = new WSAcessoV3();
                                                serviceController.enviaLogV1(new Requisicao { token = GlobalVariables.Token, usuario = GlobalVariables.PessoaLogada?.pessoa }, new WSAcesso.LogIntegracao { objetoTipo = "sincronismo", mensagem = msgErro });
                                            }
                                            catch (Exception exc)
                                            {
                                                LogManager.Add(null, LogTipo.EXCECAO, $"{exc.Message} ----- {exc.StackTrace}");
                                            }
                                        }).DoNotAwait();
                                        // continue skips the upload for this device only; the loop
                                        // moves on to the next one.
                                        continue;
                                    }
                                }
                            }
                            else if (dispositivo.visitante_id_local != null)
                            {
                                if (dispositivo.visitante_id == null)
                                {
                                    // Same resolution as for residents, using the visitor's server
                                    // id.
                                    dispositivo.visitante_id = _db.Visitante.Where(x => x.id_local == dispositivo.visitante_id_local).Select(x => x.visitante).FirstOrDefault();
                                    _db.SaveChanges();

                                    if (dispositivo.visitante_id == null)
                                    {
                                        string msgErro = $"Não foi possível sincronizar dispositivo do tipo { dispositivo.tipo.nome } e serial { dispositivo.serial }: Visitante associado não sincronizado";
                                        LogManager.Add(null, LogTipo.ERRO, msgErro);

                                        //Enviando Log de Erro
                                        Task.Factory.StartNew(() =>
                                        {
                                            try
                                            {
                                                WSAcessoV3 serviceController = new WSAcessoV3();
                                                serviceController.enviaLogV1(new Requisicao { token = GlobalVariables.Token, usuario = GlobalVariables.PessoaLogada?.pessoa }, new WSAcesso.LogIntegracao { objetoTipo = "sincronismo", mensagem = msgErro });
                                            }
                                            catch (Exception exc)
                                            {
                                                LogManager.Add(null, LogTipo.EXCECAO, $"{exc.Message} ----- {exc.StackTrace}");
                                            }
                                        }).DoNotAwait();
                                        // Skips this device exactly as in the resident case.
                                        continue;
                                    }
                                }
                            }
                            else if (dispositivo.autorizacao_acesso_id_local != null)
                            {
                                if (dispositivo.autorizacao_acesso_id == null)
                                {
                                    // Same resolution for devices owned by an access
                                    // authorisation.
                                    dispositivo.autorizacao_acesso_id = _db.AutorizacaoAcesso.Where(x => x.id_local == dispositivo.autorizacao_acesso_id_local).Select(x => x.autorizacao_acesso).FirstOrDefault();
                                    _db.SaveChanges();

                                    if (dispositivo.autorizacao_acesso_id == null)
                                    {
                                        string msgErro = $"Não foi possível sincronizar dispositivo do tipo { dispositivo.tipo.nome } e serial { dispositivo.serial }: Autorização de acesso associada não sincronizada";
                                        LogManager.Add(null, LogTipo.ERRO, msgErro);

                                        //Enviando Log de Erro
                                        Task.Factory.StartNew(() =>
                                        {
                                            try
                                            {
                                                WSAcessoV3 serviceController = new WSAcessoV3();
                                                serviceController.enviaLogV1(new Requisicao { token = GlobalVariables.Token, usuario = GlobalVariables.PessoaLogada?.pessoa }, new WSAcesso.LogIntegracao { objetoTipo = "sincronismo", mensagem = msgErro });
                                            }
                                            catch (Exception exc)
                                            {
                                                LogManager.Add(null, LogTipo.EXCECAO, $"{exc.Message} ----- {exc.StackTrace}");
                                            }
                                        }).DoNotAwait();
                                        // Skips this device exactly as in the other two owner
                                        // cases.
                                        continue;
                                    }
                                }
                            }



                            // The request's user for this upload is the person stored on the
                            // device row.
                            requisicao.usuario = dispositivo.pessoa;
                            int dispositivoId = acessoPortaria.gravarDadosDispositivoIntegrador(requisicao, DBModelWebServiceParser.ParseDispositivo(dispositivo));
                            // A positive id means success; otherwise the device keeps its unsynced
                            // flag and is retried next run.
                            if (dispositivoId > 0)
                            {
                                dispositivo.dispositivo = dispositivoId;
                                dispositivo.sincronizado = true;
                                dispositivo.dt_update = DateTime.Now;
                                // Device state is committed before its links and occurrences are
                                // updated.
                                _db.SaveChanges();
                                {
                                    // Atualizando ID Online Dispositivo Modulo
                                    List<DB.Model.DispositivoModulo> listaDispMod = _db.DispositivoModulo.Where(x => x.dispositivo_id_local == dispositivo.id_local).ToList();
                                    // Module links of this device receive the server device id;
                                    // their sync flag is not changed here.
                                    foreach (var disMod in listaDispMod)
                                    {
                                        disMod.dispositivo_id = dispositivoId;
                                        disMod.dt_update = DateTime.Now;
                                    }
                                    _db.SaveChanges();

                                    // Atualizando ID Online Ocorrência
                                    List<DB.Model.Ocorrencia> listaOcorrencia = _db.Ocorrencia.Where(x => x.dispositivo_id_local == dispositivo.id_local).ToList();
                                    // Occurrences are reset to unsynced so the occurrence push
                                    // later in this run sends them again with the server device
                                    // id.
                                    foreach (DB.Model.Ocorrencia ocorrencia in listaOcorrencia)
                                    {
                                        ocorrencia.dispositivo_id = dispositivoId;
                                        ocorrencia.dt_update = DateTime.Now;
                                        ocorrencia.sincronizado = false;
                                    }
                                    _db.SaveChanges();
                                }
                            }
                        }
                    }

                    // Enviando log de Controle de Vagas que não foram sincronizados
                    Util.ToolStripStatusLabelText(tsslMensagem, $"Enviando logs de controle de vagas...");
                    // Vacancy-control logs are sent as the logged-in operator, replacing the user
                    // left on the request by the device loop.
                    requisicao.usuario = GlobalVariables.PessoaLogada?.pessoa;
                    List<ControleVagaLog> listaControleVagaLog = _db.ControleVagaLog.Where(x => !x.sincronizado).ToList();
                    foreach (ControleVagaLog contVagaLog in listaControleVagaLog)
                    {
                        // The server id is stored on the log row only when the reply is positive.
                        int retornoContVagLog = acessoPortaria.salvarLogControleVagas(requisicao, DBModelWebServiceParser.ParseControleVagaLog(contVagaLog));
                        if (retornoContVagLog > 0)
                        {
                            contVagaLog.controle_vaga_log = retornoContVagLog;
                            contVagaLog.sincronizado = true;

                            _db.SaveChanges(); // Não remove o log, apenas marcar como sincronizado
                        }
                    }



                    // Sincronizar Dispositivos Não Associados (id_report = null)
                    {
                        // Links created before their device was synced have no server device id;
                        // this pass copies it from the device when the device now has one, for
                        // example a link made offline whose device was just uploaded above.
                        List<DB.Model.DispositivoModulo> listaDispMod = _db.DispositivoModulo.Where(x => x.dispositivo_id == null).ToList();
                        List<int> listaDispostivoIdLocal = listaDispMod.Select(dispMod => dispMod.dispositivo_id_local).ToList();
                        // Devices are loaded in one query for all such links and matched in
                        // memory.
                        List<DB.Model.Dispositivo> listaDisp = _db.Dispositivo.Where(disp => listaDispostivoIdLocal.Contains(disp.id_local)).ToList();
                        foreach (DB.Model.DispositivoModulo dispositivoModulo in listaDispMod)
                        {
                            DB.Model.Dispositivo dispositivo = listaDisp.FirstOrDefault(x => x.id_local == dispositivoModulo.dispositivo_id_local);
                            // If the device row is absent or still has no server id, the link
                            // keeps a null id and the send step below leaves it out.
                            if (dispositivo != null)
                            {
                                dispositivoModulo.dispositivo_id = dispositivo.dispositivo;
                            }
                        }
                        _db.SaveChanges();
                    }



                    // Enviando log de Dispositivo x Módulo
                    {
                        Util.ToolStripStatusLabelText(tsslMensagem, $"Enviando relação de dispositivos e módulos...");
                        // Only links that now have a server device id are sent; the rest wait for
                        // a later run.
                        foreach (DB.Model.DispositivoModulo dispositivoModulo in _db.DispositivoModulo.Where(x => !x.sincronizado && x.dispositivo_id != null).ToList())
                        {
                            requisicao.usuario = dispositivoModulo.pessoa;
                            // A positive reply is the server link id, stored on the row before it
                            // is marked synced.
                            int retornoDispMod = acessoPortaria.salvaDispositivosModulo(requisicao, DBModelWebServiceParser.ParseDispositivoModulo(dispositivoModulo));
                            if (retornoDispMod > 0)
                            {
                                dispositivoModulo.dispositivo_modulo = retornoDispMod;
                                dispositivoModulo.sincronizado = true;
                                dispositivoModulo.dt_update = DateTime.Now;
                                _db.SaveChanges();
                            }
                        }
                    }


                    // Enviando relação de dispositivos e usuários
                    {
                        Util.ToolStripStatusLabelText(tsslMensagem, $"Enviando relação de dispositivos e usuários...");
                        // User-module links, including those reset to unsynced by the visitor and
                        // resident steps above, are sent as the person stored on each link.
                        foreach (MoradorModulo dispositivoControlId in _db.MoradorModulo.Where(x => !x.sincronizado).ToList())
                        {
                            requisicao.usuario = dispositivoControlId.pessoa;
                            int retornoDispControlId = acessoPortaria.salvaDispositivoControlId(requisicao, DBModelWebServiceParser.ParseDispositivoControlId(dispositivoControlId));
                            if (retornoDispControlId > 0)
                            {
                                // The server id is written into morador_modulo so later pulls can
                                // match this row.
                                dispositivoControlId.morador_modulo = retornoDispControlId;
                                dispositivoControlId.sincronizado = true;
                                dispositivoControlId.dt_update = DateTime.Now;
                                _db.SaveChanges();
                            }
                        }
                    }



                    // Enviando Unidades não sincronizadas
                    {
                        // Units are sent as the logged-in operator, replacing the user left by the
                        // previous loop.
                        requisicao.usuario = GlobalVariables.PessoaLogada?.pessoa;

                        Util.ToolStripStatusLabelText(tsslMensagem, $"Enviando relação de unidades...");
                        foreach (DB.Model.Unidade unidade in _db.Unidade.Where(x => !x.sincronizado).ToList())
                        {
                            // The return value only signals success; the unit's server id is not
                            // updated from it.
                            int retornoUnidade = acessoPortaria.salvarUnidade(requisicao, DBModelWebServiceParser.ParseUnidade(unidade));
                            if (retornoUnidade > 0)
                            {
                                unidade.sincronizado = true;
                                unidade.dt_update = DateTime.Now;
                                _db.SaveChanges();
                            }
                        }
                    }



                    // Salvar Não Sincronizados: módulos
                    {
                        Util.ToolStripStatusLabelText(tsslMensagem, $"Enviando módulos...");
                        foreach (DB.Model.Modulo modulo in _db.Modulo.Where(x => !x.sincronizado).ToList())
                        {
                            // Each module is sent with its own ip in the shared request; the ip is
                            // cleared after the loop so later calls do not carry the last module's
                            // address.
                            requisicao.ip = modulo.ip;
                            // SalvarModulo returns a bool; on false the module stays unsynced and
                            // only a local error is logged.
                            if (acessoPortaria.SalvarModulo(requisicao, DBModelWebServiceParser.ParseModulo(modulo)))
                            {
                                modulo.sincronizado = true;
                                _db.SaveChanges();
                            }
                            else
                            {
                                LogManager.Add(null, LogTipo.ERRO, "Erro ao enviar dados do módulo para o servidor");
                            }
                        }
                    }
                    requisicao.ip = null;
                    // Resets the user for the occurrence push and the pulls that follow.
                    requisicao.usuario = GlobalVariables.PessoaLogada?.pessoa;



                    // Enviar Ocorrencias ainda não sincronizadas
                    {
                        Util.ToolStripStatusLabelText(tsslMensagem, $"Enviando ocorrências...");
                        foreach (var ocorrencia in _db.Ocorrencia.Where(x => !x.sincronizado).ToList())
                        {
                            // Each occurrence is sent under the person stored on it; a positive
                            // reply is kept as its server id.
                            requisicao.usuario = ocorrencia.pessoa;
                            int id = acessoPortaria.salvarOcorrencia(requisicao, DBModelWebServiceParser.ParseOcorrencia(ocorrencia));
                            if (id > 0)
                            {
                                ocorrencia.ocorrencia = id;
                                ocorrencia.sincronizado = true;
                                ocorrencia.dt_update = DateTime.Now;
                                _db.SaveChanges();
                            }
                        }
                    }



                    // Enviar Eventos Não Sincronizados
                    {
                        Util.ToolStripStatusLabelText(tsslMensagem, $"Enviando eventos...");
                        // Events are sent one per request, each with the ip of the module that
                        // produced it.
                        foreach (var evento in _db.Evento.Where(x => !x.sincronizado).ToList())
                        {
                            // The module ip is looked up per event and sent in a new request, so
                            // the shared request keeps its user and ip.
                            string moduloIP = _db.Modulo.Where(x => x.modulo == evento.modulo).Select(x => x.ip).FirstOrDefault();
                            // tempo_real is cleared before sending; because the entity is tracked,
                            // the change is written by the next SaveChanges in this context even
                            // when this send fails.
                            evento.tempo_real = false;
                            if (acessoPortaria.salvaEvento(new Requisicao { token = GlobalVariables.Token, ip = moduloIP, usuario = GlobalVariables.PessoaLogada?.pessoa }, DBModelWebServiceParser.ParseEvento(evento)))
                            {
                                // Only a true reply marks the event synced; false leaves it for
                                // the next run.
                                evento.sincronizado = true;
                                _db.SaveChanges();
                            }
                        }
                    }



                    {
                        //Recebendo configuração do condomínio do servidor de sincronização
                        Configuracao configuracaoSinc = acessoPortaria.getConfiguracao(requisicao);

                        // Inserir/Atualizar configuração do condomínio
                        Util.ToolStripStatusLabelText(tsslMensagem, $"Sincronizando dados do condomínio...");
                        // When the server returns no configuration, the local condominium row is
                        // left untouched.
                        if (configuracaoSinc != null)
                        {
                            // operar_offline is kept local: it is read from the first local
                            // condominium row and carried over, because AddOrUpdate writes every
                            // property of the new object.
                            DB.Model.Condominio condominioJaSalvo = _db.Condominio.FirstOrDefault();
                            // Matched by server condominium id; nullable server flags become
                            // false, so a null controle_vagas, for example, turns vacancy control
                            // off locally.
                            _db.Condominio.AddOrUpdate(m => m.condominio, new DB.Model.Condominio
                            {
                                condominio = configuracaoSinc.condominio,
                                nome = configuracaoSinc.condominio_nome,
                                cartao_tipo = configuracaoSinc.tipo_cartao,
                                facility_code = configuracaoSinc.facility_code.ToString(),
                                cadastradora_linear = configuracaoSinc.cadastrador_padrao_linear,
                                timeout_passagem = configuracaoSinc.timeout_passagem,
                                operar_offline = condominioJaSalvo?.operar_offline ?? false,
                                uf_padrao = configuracaoSinc.uf,
                                controle_acesso_ativo = configuracaoSinc.controle_acesso ?? false,
                                autorizacao_acesso_ativo = configuracaoSinc.autorizacao_acesso ?? false,
                                controle_vagas_ativo = configuracaoSinc.controle_vagas ?? false,
                                vagas_ignorar_moto = configuracaoSinc.vagas_ignorar_moto ?? false,
                            });
                            _db.SaveChanges();

                            // Called right after the save so the condominium data it loads
                            // includes this configuration.
                            CarregarDadosCondominio();
                        }
                    }



                    // Sincronizar módulos
                    {
                        List<WSAcesso.ModuloTipo> listaModuloTipo = acessoPortaria.getListaModuloTipos(requisicao).ToList();

                        Util.ToolStripStatusLabelText(tsslMensagem, $"Sincronizando tipos de módulo ({ listaModuloTipo.Count() })...");
                        var listaModuloTipoConvertida = listaModuloTipo.Select(x => new DB.Model.ModuloTipo(x.modulo_tipo, x.nome, 0)).ToArray();
                        // Reference tables follow one pattern: an empty local table is filled with
                        // AddRange, which skips the per-row lookup AddOrUpdate does, otherwise
                        // rows are upserted by server id.
                        if (_db.ModuloTipo.Any())
                            _db.ModuloTipo.AddOrUpdate(m => m.modulo_tipo, listaModuloTipoConvertida);
                        else
                            _db.ModuloTipo.AddRange(listaModuloTipoConvertida);
                        // Each reference table is committed before the next one is requested.
                        _db.SaveChanges();
                    }

                    // Sincronizar dispositivos
                    {
                        List<WSAcesso.DispositivoTipo> listaDispositivoTipos = acessoPortaria.getListaDispositivoTipos(requisicao).ToList();

                        Util.ToolStripStatusLabelText(tsslMensagem, $"Sincronizando tipos de dispositivo ({ listaDispositivoTipos.Count() })...");
                        // Server ica_dispositivo_tipo becomes the local device type id matched by
                        // dispositivo_tipo.
                        var listaDispositivoTipoConvertida = listaDispositivoTipos.Select(x => new DB.Model.DispositivoTipo(x.ica_dispositivo_tipo, x.nome)).ToArray();
                        if (_db.DispositivoTipo.Any())
                            _db.DispositivoTipo.AddOrUpdate(m => m.dispositivo_tipo, listaDispositivoTipoConvertida);
                        else
                            _db.DispositivoTipo.AddRange(listaDispositivoTipoConvertida);
                        _db.SaveChanges();
                    }

                    // Sincronizar modulos locais e remotos
                    {
                        List<WSAcesso.Modulo> listaModulosRemotos = acessoPortaria.getListaModulos(requisicao).ToList();

                        Util.ToolStripStatusLabelText(tsslMensagem, $"Sincronizando módulos ({ listaModulosRemotos.Count() })...");

                        var listaModulosLocal = _db.Modulo.ToList();

                        _db.SaveChanges();
                    }

                    // Sincronizar blocos
                    {
                        List<WSAcesso.Bloco> listaBlocos = acessoPortaria.getListaBlocos(requisicao).ToList();

                        Util.ToolStripStatusLabelText(tsslMensagem, $"Sincronizando blocos ({ listaBlocos.Count() })...");
                        var listaBlocoConvertida = listaBlocos.Select(x => new DB.Model.Bloco(x.bloco, x.condominio, x.nome, x.nome_ca, x.ativo, x.tipo)).ToArray();
                        if (_db.Bloco.Any())
                            _db.Bloco.AddOrUpdate(m => m.bloco, listaBlocoConvertida);
                        else
                            _db.Bloco.AddRange(listaBlocoConvertida);
                        _db.SaveChanges();
                    }

                    // Sincronizar unidades
                    {
                        List<WSAcesso.Unidade> listaUnidades = acessoPortaria.getListaUnidades(requisicao).ToList();

                        Util.ToolStripStatusLabelText(tsslMensagem, $"Sincronizando unidades ({ listaUnidades.Count() })...");

                        // SelectMany with DefaultIfEmpty acts as a left join per server unit: a
                        // stored unit keeps its local dt_update and sync flag, and a new one gets
                        // the current time and sincronizado true. Each server unit runs its own
                        // query against the local table.
                        var listaUnidadeConvertida = listaUnidades.SelectMany(
                            unidadeWS => _db.Unidade.Where(x => x.unidade == unidadeWS.unidade).DefaultIfEmpty(),
                            (unidadeWS, unidadeDB) => new DB.Model.Unidade
                            {
                                unidade = unidadeWS.unidade,
                                bloco_id = unidadeWS.bloco,
                                nome = unidadeWS.nome,
                                nome_ca = unidadeWS.nome_ca,
                                tipo = unidadeWS.tipo,
                                ordem = unidadeWS.ordem,
                                status = (UnidadeStatus)unidadeWS.status,
                                unidade_pai = unidadeWS.pai,
                                unidade_locadora = unidadeWS.unidade_locadora,
                                ativo = unidadeWS.ativo,
                                dt_update = unidadeDB?.dt_update ?? DateTime.Now,
                                sincronizado = unidadeDB?.sincronizado ?? true,
                            }
                        ).ToArray();

                        // Upserts by server unit id: AddOrUpdate copies the values onto the
                        // matching existing row.
                        if (_db.Unidade.Any())
                            _db.Unidade.AddOrUpdate(m => m.unidade, listaUnidadeConvertida);
                        else
                            _db.Unidade.AddRange(listaUnidadeConvertida);

                        _db.SaveChanges();
                    }

                    // Sincronizar cameras
                    {
                        List<WSAcesso.Camera> listaCameras = acessoPortaria.getListaCameras(requisicao).ToList();

                        Util.ToolStripStatusLabelText(tsslMensagem, $"Sincronizando câmeras ({ listaCameras.Count() })...");

                        var listaCameraConvertida = listaCameras.Select(x => new DB.Model.Camera(x.Camera1, x.Nome, x.IP, x.Porta, x.Argumento, x.Usuario, x.Senha, x.ativo)).ToArray();
                        if (_db.Camera.Any())
                            _db.Camera.AddOrUpdate(m => m.camera, listaCameraConvertida);
                        else
                            _db.Camera.AddRange(listaCameraConvertida);
                        _db.SaveChanges();
                    }

                    // Sincronizar pessoas
                    {
                        // Paged pull: page 1 is requested here, each page is written in batches of
                        // 100, and the next page is requested until the server returns an empty
                        // list.
                        requisicao.pagina = 1;
                        ResponsePessoa responsePessoa = acessoPortaria.getPessoas(requisicao);
                        // The total the server reports on the first page is used only in the
                        // progress text.
                        int numRegistro = responsePessoa.NumeroRegistro;
                        List<WSAcesso.Pessoa> listaPessoas = responsePessoa.ListaPessoa.ToList();

                        Util.ToolStripStatusLabelText(tsslMensagem, $"Sincronizando pessoas ({ numRegistro })...");

                        // Checked once before the loop, so on an empty table every page is
                        // inserted with AddRange even after earlier pages were saved; this relies
                        // on the server not returning the same person on two pages.
                        bool pessoasExistentesNoBanco = _db.Pessoa.Any();
                        while (listaPessoas.Count > 0)
                        {
                            int counter = 0;
                            do
                            {
                                // Progress counts 1000 rows per page and 100 per batch: page 2,
                                // batch index 3 shows min(1000 + 400, total), e.g. 1400 of 2500.
                                Util.ToolStripStatusLabelText(tsslMensagem, $"Sincronizando pessoas ({ Math.Min((requisicao.pagina - 1) * 1000 + (counter + 1) * 100 , numRegistro)} de { numRegistro })...");

                                // Batch number counter takes rows counter*100 to counter*100+99:
                                // with 250 people the batches are 0-99, 100-199 and 200-249.
                                DB.Model.Pessoa[] listaPessoasConvertida = listaPessoas
                                    .Skip(counter * 100)
                                    .Take(100)
                                    .Select(pesWS =>
                                {
                                    // One lookup per person finds the local row, whose insert and
                                    // update times, sync flag, origem and pessoa_cadastro are
                                    // carried over; a new person gets the current time,
                                    // sincronizado true and origem WEB.
                                    DB.Model.Pessoa pessoaLocal = _db.Pessoa.FirstOrDefault(x => x.pessoa == pesWS.pessoa);

                                    return new DB.Model.Pessoa(
                                        pesWS.pessoa,
                                        0,
                                        pesWS.nome,
                                        null,
                                        pesWS.cpf,
                                        pesWS.rg,
                                        pesWS.rg_emissor,
                                        pesWS.telefone1,
                                        pesWS.telefone2,
                                        pesWS.email,
                                        pesWS.dt_nascimento,
                                        pesWS.foto,
                                        pesWS.atestado_saude ?? false,
                                        pesWS.usuario,
                                        pesWS.senha,
                                        pesWS.oculto,
                                        pesWS.ativo,
                                        pessoaLocal?.dt_insert ?? DateTime.Now,
                                        pessoaLocal?.dt_update ?? DateTime.Now,
                                        pessoaLocal?.sincronizado ?? true,
                                        origem: pessoaLocal?.origem ?? "WEB",
                                        pessoa_cadastro: pessoaLocal?.pessoa_cadastro,
                                        matricula: pesWS.matricula,
                                        nivel: pesWS.nivel,
                                        sexo: pesWS.sexo,
                                        observacao: pesWS.observacao
                                    );
                                }).ToArray();
                                
                                if (pessoasExistentesNoBanco)
                                    _db.Pessoa.AddOrUpdate(m => m.pessoa, listaPessoasConvertida);
                                else
                                    _db.Pessoa.AddRange(listaPessoasConvertida);

                                // Each batch of 100 is committed before the next is built.
                                _db.SaveChanges();

                                // After the third batch of 250 rows, 300 < 250 fails and the batch
                                // loop ends.
                                counter++;
                            } while (counter * 100 < listaPessoas.Count);

                            // pagina stays changed on the shared request until another paged block
                            // sets it back to 1.
                            requisicao.pagina++;
                            // An empty page ends the outer loop; the reported total is not used to
                            // stop it.
                            listaPessoas = acessoPortaria.getPessoas(requisicao).ListaPessoa.ToList();
                        }
                    }

                    // Sincronizar tipos de veículos
                    {
                        List<WSAcesso.VeiculoTipo> listaVeiculoTipos = acessoPortaria.getListaVeiculoTipos(requisicao).ToList();

                        Util.ToolStripStatusLabelText(tsslMensagem, $"Sincronizando tipos de veículos ({ listaVeiculoTipos.Count() })...");
                        var listaVeiculoTipoConvertida = listaVeiculoTipos.Select(x => new DB.Model.VeiculoTipo(x.tipo, x.nome)).ToArray();
                        if (_db.VeiculoTipo.Any())
                            _db.VeiculoTipo.AddOrUpdate(m => m.tipo, listaVeiculoTipoConvertida);
                        else
                            _db.VeiculoTipo.AddRange(listaVeiculoTipoConvertida);
                        _db.SaveChanges();
                    }

                    // Sincronizar marcas de veículos
                    {
                        List<WSAcesso.VeiculoMarca> listaVeiculoMarca = acessoPortaria.getListaVeiculoMarcas(requisicao).ToList();

                        Util.ToolStripStatusLabelText(tsslMensagem, $"Sincronizando marcas de veículos ({ listaVeiculoMarca.Count() })...");

                        // Even with an empty list the do-while runs once, sending an empty batch,
                        // because its condition is only checked after the first pass.
                        int counter = 0;
                        // Checked once before the batches, so later batches on a first fill also
                        // use AddRange.
                        bool marcasExistentesNoBanco = _db.VeiculoMarca.Any();
                        do
                        {
                            // Progress is min((counter+1)*100, count), e.g. batch index 2 of 250
                            // brands shows 250 of 250.
                            Util.ToolStripStatusLabelText(tsslMensagem, $"Sincronizando marcas de veículos ({ Math.Min((counter + 1) * 100, listaVeiculoMarca.Count()) } de { listaVeiculoMarca.Count() })...");
                            var listaVeiculoMarcaConvertida = listaVeiculoMarca
                                .Skip(counter * 100)
                                .Take(100)
                                .Select(x => new DB.Model.VeiculoMarca(x.marca, x.nome, x.nome_ca, x.tipo))
                                .ToArray();
                            
                            if (marcasExistentesNoBanco)
                                _db.VeiculoMarca.AddOrUpdate(m => m.marca, listaVeiculoMarcaConvertida);
                            else
                                _db.VeiculoMarca.AddRange(listaVeiculoMarcaConvertida);

                            _db.SaveChanges();

                            counter++;
                        } while (counter * 100 < listaVeiculoMarca.Count);
                    }

                    // Sincronizar modelos de veículos
                    {
                        List<WSAcesso.VeiculoModelo> listaVeiculoModelo = acessoPortaria.getListaVeiculoModelos(requisicao).ToList();

                        Util.ToolStripStatusLabelText(tsslMensagem, $"Sincronizando modelos de veículos ({ listaVeiculoModelo.Count() })...");

                        int counter = 0;
                        // Same batch pattern as the brands, keyed by server model id.
                        bool modelosExistentesNoBanco = _db.VeiculoModelo.Any();
                        do
                        {
                            Util.ToolStripStatusLabelText(tsslMensagem, $"Sincronizando modelos de veículos ({ Math.Min((counter + 1) * 100, listaVeiculoModelo.Count()) } de { listaVeiculoModelo.Count() })...");
                            var listaVeiculoModeloConvertida = listaVeiculoModelo
                                .Skip(counter * 100)
                                .Take(100)
                                .Select(x => new DB.Model.VeiculoModelo(x.modelo, x.marca, x.nome, null)).ToArray();

                            if (modelosExistentesNoBanco)
                                _db.VeiculoModelo.AddOrUpdate(m => m.modelo, listaVeiculoModeloConvertida);
                            else
                                _db.VeiculoModelo.AddRange(listaVeiculoModeloConvertida);

                            _db.SaveChanges();

                            counter++;
                        } while (counter * 100 < listaVeiculoModelo.Count);
                    }

                    // Sincronizar cores de veículos
                    {
                        List<WSAcesso.VeiculoCor> listaVeiculoCores = acessoPortaria.getListaVeiculoCores(requisicao).ToList();

                        Util.ToolStripStatusLabelText(tsslMensagem, $"Sincronizando cores de veículos ({ listaVeiculoCores.Count() })...");
                        var listaVeiculoCorConvertida = listaVeiculoCores.Select(x => new DB.Model.VeiculoCor(x.cor, x.nome, x.nome_ca)).ToArray();
                        if (_db.VeiculoCor.Any())
                            _db.VeiculoCor.AddOrUpdate(m => m.cor, listaVeiculoCorConvertida);
                        else
                            _db.VeiculoCor.AddRange(listaVeiculoCorConvertida);
                        _db.SaveChanges();
                    }

                    // Sincronizar veículos
                    List<WSAcesso.Veiculo> listaVeiculo;
                    {
                        // Declared outside the block because vehicle owners are resolved a second
                        // time after residents are pulled.
                        listaVeiculo = acessoPortaria.getListaVeiculos(requisicao).ToList();

                        Util.ToolStripStatusLabelText(tsslMensagem, $"Sincronizando veículos ({ listaVeiculo.Count() })...");

                        int counter = 0;
                        bool veiculosExistentesNoBanco = _db.Veiculo.Any();
                        do
                        {
                            Util.ToolStripStatusLabelText(tsslMensagem, $"Sincronizando veículos ({ Math.Min((counter + 1) * 100, listaVeiculo.Count()) } de { listaVeiculo.Count() })...");
                            
                            // Here the owner's local id comes from the existing vehicle row, since
                            // residents from this run are not stored yet; the value is recomputed
                            // after the resident pull.
                            var listaVeiculoConvertida = listaVeiculo
                            .Skip(counter * 100)
                            .Take(100)
                            .SelectMany(
                                veicWS => _db.Veiculo.Where(x => x.veiculo == veicWS.veiculo).DefaultIfEmpty(),
                                (veicWS, veicDB) => new DB.Model.Veiculo(
                                    veiculo: veicWS.veiculo,
                                    condominio_id: GlobalVariables.ID_CONDOMINIO,
                                    tipo_id: veicWS.tipo,
                                    proprietario_morador_id: veicWS.proprietario,
                                    proprietario_morador_id_local: veicDB?.proprietario_morador_id_local,
                                    marca_id: veicWS.marca,
                                    modelo_id: veicWS.modelo,
                                    cor_id: veicWS.cor,
                                    foto: veicWS.foto,
                                    placa: veicWS.placa,
                                    ativo: veicWS.ativo,
                                    dt_insert: veicDB?.dt_insert ?? DateTime.Now,
                                    dt_update: veicDB?.dt_update ?? DateTime.Now,
                                    sincronizado: veicDB?.sincronizado ?? true,
                                    origem: veicDB?.origem ?? "WEB",
                                    pessoa_cadastro: veicDB?.pessoa_cadastro
                                )
                            ).ToArray();

                            // Vehicles are upserted by server vehicle id.
                            if (veiculosExistentesNoBanco)
                                _db.Veiculo.AddOrUpdate(m => m.veiculo, listaVeiculoConvertida);
                            else
                                _db.Veiculo.AddRange(listaVeiculoConvertida);

                            _db.SaveChanges();

                            counter++;
                        } while (counter * 100 < listaVeiculo.Count);
                    }

                    // Sincronizar tipos de morador
                    {
                        List<WSAcesso.MoradorTipo> listaMoradorTipos = acessoPortaria.getListaMoradorTipos(requisicao).ToList();

                        Util.ToolStripStatusLabelText(tsslMensagem, $"Sincronizando tipos de morador ({ listaMoradorTipos.Count() })...");
                        var listaMoradorTipoConvertida = listaMoradorTipos.Select(x => new DB.Model.MoradorTipo(x.morador_tipo, x.nome, x.grupo, x.subgrupo, x.ativo)).ToArray();
                        if (_db.MoradorTipo.Any())
                            _db.MoradorTipo.AddOrUpdate(m => m.morador_tipo, listaMoradorTipoConvertida);
                        else
                            _db.MoradorTipo.AddRange(listaMoradorTipoConvertida);
                        _db.SaveChanges();
                    }

                    // Sincronizar moradores
                    {
                        // Resident pages are only staged in the context: no SaveChanges runs
                        // inside this loop, and all pages are written by the single SaveChanges
                        // after the vehicle pass below.
                        requisicao.pagina = 1;
                        ResponseMorador responseMorador = acessoPortaria.getMoradores(requisicao);
                        int numRegistro = responseMorador.NumeroRegistro;
                        List<WSAcesso.Morador> listaMoradores = responseMorador.ListaMorador.ToList();

                        Util.ToolStripStatusLabelText(tsslMensagem, $"Sincronizando moradores ({ numRegistro })...");

                        bool moradoresExistentesNoBanco = _db.Morador.Any();
                        // Owner ids of vehicle residents, gathered over all pages for the vehicle
                        // pass after the loop.
                        List<int?> listaMoradoresProprietariosGeral = new List<int?>();
                        while (listaMoradores.Count > 0)
                        {
                            // Per page, server person and vehicle ids are collected and their
                            // local rows loaded in two queries, so each resident's local person
                            // and vehicle ids are found in memory.
                            List<int?> listaMoradoresPessoas = listaMoradores.Where(x => x.pessoa != null).Select(x => x.pessoa).ToList();
                            List<int?> listaMoradoresVeiculos = listaMoradores.Where(x => x.veiculo != null).Select(x => x.veiculo).ToList();
                            List<int?> listaMoradoresProprietarios = listaMoradores.Where(x => x.veiculo != null).Select(x => x.proprietario).ToList();

                            List<DB.Model.Pessoa> listaMorPessoas = _db.Pessoa.Where(x => listaMoradoresPessoas.Contains(x.pessoa)).ToList();
                            List<DB.Model.Veiculo> listaMorVeiculos = _db.Veiculo.Where(x => listaMoradoresVeiculos.Contains(x.veiculo)).ToList();

                            listaMoradoresProprietariosGeral.AddRange(listaMoradoresProprietarios);

                            int counter = 0;
                            do
                            {
                                // Same progress formula as the person pull: page 1, batch index 0
                                // shows min(100, total).
                                Util.ToolStripStatusLabelText(tsslMensagem, $"Sincronizando moradores ({ Math.Min((requisicao.pagina - 1) * 1000 + (counter + 1) * 100, numRegistro) } de { numRegistro })...");

                                DB.Model.Morador[] listaMoradoresConvertida = listaMoradores
                                .Skip(counter * 100)
                                .Take(100)
                                .Select(morWS =>
                                {
                                    DB.Model.Pessoa pesLocal = listaMorPessoas.FirstOrDefault(y => y.pessoa == morWS.pessoa);
                                    DB.Model.Veiculo veicLocal = listaMorVeiculos.FirstOrDefault(y => y.veiculo == morWS.veiculo);
                                    // The existing resident is looked up per row to carry over
                                    // timestamps, sync flag, origem, pessoa_cadastro,
                                    // pessoa_exclusao and ordem_telefone.
                                    DB.Model.Morador morLocal = _db.Morador.FirstOrDefault(x => x.morador == morWS.morador);

                                    // A missing ativo from the server is read as active.
                                    return new DB.Model.Morador(
                                        morador: morWS.morador,
                                        condominio_id: GlobalVariables.ID_CONDOMINIO,
                                        pessoa_id: morWS.pessoa,
                                        pessoa_id_local: pesLocal?.id_local,
                                        veiculo_id: morWS.veiculo,
                                        veiculo_id_local: veicLocal?.id_local,
                                        unidade_id: morWS.unidade,
                                        tipo: morWS.tipo,
                                        ativo: !morWS.ativo.HasValue ? true : morWS.ativo.Value,
                                        dt_insert: morLocal?.dt_insert ?? DateTime.Now,
                                        dt_update: morLocal?.dt_update ?? DateTime.Now,
                                        sincronizado: morLocal?.sincronizado ?? true,
                                        origem: morLocal?.origem ?? "WEB",
                                        pessoa_cadastro: morLocal?.pessoa_cadastro,
                                        pessoa_exclusao: morLocal?.pessoa_exclusao,
                                        ordem_telefone: morLocal?.ordem_telefone
                                    );
                                }
                                ).ToArray();

                                // The flag taken before the loop picks AddRange or AddOrUpdate for
                                // every page alike.
                                if (moradoresExistentesNoBanco)
                                    _db.Morador.AddOrUpdate(m => m.morador, listaMoradoresConvertida);
                                else
                                    _db.Morador.AddRange(listaMoradoresConvertida);

                                counter++;
                            } while (counter * 100 < listaMoradores.Count);

                            requisicao.pagina++;
                            listaMoradores = acessoPortaria.getMoradores(requisicao).ListaMorador.ToList();
                        }


                        // Vehicles from the earlier pull are upserted again, now with
                        // proprietario_morador_id_local from the resident rows the database
                        // returns for the collected owner ids. This pass uses AddOrUpdate however
                        // full the table was.
                        List<DB.Model.Morador> listaMorProprietarios = _db.Morador.Where(x => listaMoradoresProprietariosGeral.Contains(x.morador)).ToList();
                        _db.Veiculo.AddOrUpdate(m => m.veiculo,
                            listaVeiculo.SelectMany(
                                veicWS => _db.Veiculo.Where(x => x.veiculo == veicWS.veiculo).DefaultIfEmpty(),
                                (veicWS, veicDB) =>
                                {
                                    // A vehicle whose owner is not among those rows gets a null
                                    // local owner id.
                                    DB.Model.Morador morLocal = listaMorProprietarios.FirstOrDefault(y => y.morador == veicWS.proprietario);

                                    return new DB.Model.Veiculo(
                                        veiculo: veicWS.veiculo,
                                        condominio_id: GlobalVariables.ID_CONDOMINIO,
                                        tipo_id: veicWS.tipo,
                                        proprietario_morador_id: veicWS.proprietario,
                                        proprietario_morador_id_local: morLocal?.id_local,
                                        marca_id: veicWS.marca,
                                        modelo_id: veicWS.modelo,
                                        cor_id: veicWS.cor,
                                        foto: veicWS.foto,
                                        placa: veicWS.placa,
                                        ativo: veicWS.ativo,
                                        dt_insert: veicDB?.dt_insert ?? DateTime.Now,
                                        dt_update: veicDB?.dt_update ?? DateTime.Now,
                                        sincronizado: veicDB?.sincronizado ?? true,
                                        origem: veicDB?.origem ?? "WEB",
                                        pessoa_cadastro: veicDB?.pessoa_cadastro
                                    );
                                }).ToArray()
                            );
                        // Writes the staged resident pages and the vehicle upsert together.
                        _db.SaveChanges();
                    }

                    // Sincronizar Grupos de Receptoras que podem acionar esta saída
                    List<WSAcesso.Grupo> listaGrupos;
                    {
                        // Declared outside the block because its count decides below whether
                        // existing group links are cleared.
                        listaGrupos = acessoPortaria.getListaGrupos(requisicao).ToList();

                        Util.ToolStripStatusLabelText(tsslMensagem, $"Sincronizando grupos ({ listaGrupos.Count() })...");

                        _db.SaveChanges();
                    }

                    // Sincronizar receptores e suas saídas
                    {
                        List<WSAcesso.Receptor> listaReceptores = acessoPortaria.getListaReceptores(requisicao).ToList();

                        Util.ToolStripStatusLabelText(tsslMensagem, $"Sincronizando receptores ({ listaReceptores.Count() })...");

                        // Receptors are keyed by server receptor id; the third constructor
                        // argument is always 0 here.
                        var listaReceptoresConvertida = listaReceptores.Select(x => new DB.Model.Receptor(x.ica_receptor, x.ica_modulo, 0, x.receptor_tipo, x.receptor_numero, x.nome, x.ativo)).ToArray();
                        if (_db.Receptor.Any())
                            _db.Receptor.AddOrUpdate(m => m.receptor, listaReceptoresConvertida);
                        else
                            _db.Receptor.AddRange(listaReceptoresConvertida);
                        _db.SaveChanges();

                        List<WSAcesso.ReceptorSaida> listaReceptorSaidas = acessoPortaria.getListaReceptorSaidas(requisicao).ToList();

                        Util.ToolStripStatusLabelText(tsslMensagem, $"Sincronizando saídas de receptores ({ listaReceptorSaidas.Count() })...");

                        // Server field names differ from local ones, e.g. alerta_sonoro becomes
                        // som_evento and saida becomes numero.
                        var listaReceptorSaidasConvertida = listaReceptorSaidas.Select(x => new DB.Model.ReceptorSaida { receptor_saida = x.ica_receptor_saida, receptor_id = x.ica_receptor, direcao = x.direcao, nome = x.nome, numero = x.saida, aciona_rele = x.aciona_rele, rele = x.rele, receptor_saida_acionamento_id = x.ica_receptor_saida_acionamento, valida_atestado = x.valida_atestado, cofre = x.cofre, baixa_visitante = x.baixa_visitante, acionamento_autorizacao_acesso = x.acionamento_autorizacao_acesso, som_evento = x.alerta_sonoro, marca_acesso = x.marca_acesso, ativo = x.ativo }).ToArray();
                        if (_db.ReceptorSaida.Any())
                            _db.ReceptorSaida.AddOrUpdate(m => m.receptor_saida, listaReceptorSaidasConvertida);
                        else
                            _db.ReceptorSaida.AddRange(listaReceptorSaidasConvertida);
                        _db.SaveChanges();
                    }

                    // Sincronizar grupos com saídas de receptores
                    {
                        // When the server has any groups, every local output-group link is deleted
                        // and the table refilled from the server, so links removed there disappear
                        // locally; with no groups, existing links are kept and only upserted.
                        if (listaGrupos.Count() > 0)
                            _db.ReceptorSaidaGrupo.RemoveRange(_db.ReceptorSaidaGrupo.ToList());

                        _db.SaveChanges();

                        List<WSAcesso.ReceptorSaidaGrupo> listaReceptorSaidasGrupos = acessoPortaria.getListaReceptorSaidaGrupos(requisicao).ToList();

                        Util.ToolStripStatusLabelText(tsslMensagem, $"Sincronizando grupos com saídas de receptores ({ listaReceptorSaidasGrupos.Count() })...");

                        var listaReceptorSaidasGruposConvertida = listaReceptorSaidasGrupos.Select(x => new DB.Model.ReceptorSaidaGrupo(x.receptor_saida_grupo, x.receptor_saida, x.grupo)).ToArray();
                        // After the clear above this check is false and the links go in through
                        // AddRange.
                        if (_db.ReceptorSaidaGrupo.Any())
                            _db.ReceptorSaidaGrupo.AddOrUpdate(m => m.receptor_saida_grupo, listaReceptorSaidasGruposConvertida);
                        else
                            _db.ReceptorSaidaGrupo.AddRange(listaReceptorSaidasGruposConvertida);
                        _db.SaveChanges();
                    }

                    // Sincronizar botões virtuais
                    {
                        List<WSAcesso.BotaoVirtual> listaBotaoVirtuais = acessoPortaria.getListaBotaoVirtual(requisicao).ToList();

                        Util.ToolStripStatusLabelText(tsslMensagem, $"Sincronizando botões virtuais ({ listaBotaoVirtuais.Count() })...");

                        _db.SaveChanges();
                    }

                    // Sincronizar Controle de Acesso
                    if (GlobalVariables.CONTROLE_ACESSO_ATIVO)
                    {
                        // Sincronizar tipos de visitantes
                        {
                            WSAcesso.VisitanteTipo[] listaVisitanteTipos = acessoPortaria.getListaVisitanteTipos(requisicao);

                            Util.ToolStripStatusLabelText(tsslMensagem, $"Sincronizando tipos de visitante ({ listaVisitanteTipos.Count() })...");

                            _db.SaveChanges();
                        }

                        // Sincronizar Visitantes
                        {
                            // Visitors are pulled only while access control is active, with the
                            // same page and batch pattern as people.
                            requisicao.pagina = 1;
                            ResponseVisitante responseVisitante = acessoPortaria.getVisitantes(requisicao);
                            int numRegistro = responseVisitante.NumeroRegistro;
                            List<WSAcesso.Visitante> listaVisitantes = responseVisitante.ListaVisitante.ToList();

                            Util.ToolStripStatusLabelText(tsslMensagem, $"Sincronizando visitantes ({ numRegistro })...");

                            // On a first fill every visitor page goes in with AddRange, as for
                            // people.
                            bool visitantesExistentesNoBanco = _db.Visitante.Any();
                            while (listaVisitantes.Count > 0)
                            {
                                int counter = 0;
                                do
                                {
                                    Util.ToolStripStatusLabelText(tsslMensagem, $"Sincronizando visitantes ({ Math.Min((requisicao.pagina - 1) * 1000 + (counter + 1) * 100, numRegistro) } de { numRegistro })...");
                                    var listaVisitantesConvertida = listaVisitantes
                                        .Skip(counter * 100)
                                        .Take(100)
                                        .Select(visWS =>
                                    {
                                        // The local row supplies timestamps, sync flag and pessoa;
                                        // a new visitor gets the current time and sincronizado
                                        // true.
                                        DB.Model.Visitante visLocal = _db.Visitante.FirstOrDefault(x => x.visitante == visWS.visitante);

                                        return new DB.Model.Visitante
                                        {
                                            visitante = visWS.visitante,
                                            condominio_id = GlobalVariables.ID_CONDOMINIO,
                                            nome = visWS.nome,
                                            foto = visWS.foto,
                                            documento = visWS.documento,
                                            documento_tipo = visWS.documento_tipo,
                                            documento_uf_id = visWS.documento_uf,
                                            ultima_visita_unidade_id = visWS.ultima_unidade_visitada,
                                            empresa = visWS.empresa,
                                            telefone1 = visWS.telefone1,
                                            telefone2 = visWS.telefone2,
                                            visitante_tipo_id = visWS.tipo,
                                            email = visWS.email,
                                            obs_morador = visWS.obs_morador,
                                            obs_portaria = visWS.obs_portaria,
                                            ativo = visWS.ativo,
                                            autoriza_veiculo = visWS.autorizaVeiculo,
                                            dentro_condominio = visWS.dentroCondominio,
                                            dt_insert = visLocal?.dt_insert ?? DateTime.Now,
                                            dt_update = visLocal?.dt_update ?? DateTime.Now,
                                            sincronizado = visLocal?.sincronizado ?? true,
                                            veiculo_marca_modelo = visWS.ultimo_veiculo_marcamodelo,
                                            veiculo_cor = visWS.ultimo_veiculo_cor,
                                            veiculo_placa = visWS.ultimo_veiculo_placa,
                                            pessoa = visLocal?.pessoa
                                        };
                                    }).ToArray();

                                    if (visitantesExistentesNoBanco)
                                        _db.Visitante.AddOrUpdate(m => m.visitante, listaVisitantesConvertida);
                                    else
                                        _db.Visitante.AddRange(listaVisitantesConvertida);

                                    _db.SaveChanges();

                                    counter++;
                                } while (counter * 100 < listaVisitantes.Count);

                                requisicao.pagina++;
                                // An empty page ends the visitor loop.
                                listaVisitantes = acessoPortaria.getVisitantes(requisicao).ListaVisitante.ToList();
                            }
                        }
                    }
                    // Pairs of local id and server visitor id, taken after the visitor pull
                    // whether or not it ran, let the authorisation and device pulls map server
                    // visitor ids to local ids in memory.
                    var listaVisitanteIdLocal = _db.Visitante.Select(x => new { id_local = x.id_local, visitante = x.visitante }).ToArray();



                    // Sincronizar Autorizaçao de Acesso
                    if (GlobalVariables.AUTORIZACAO_ACESSO_ATIVO)
                    {
                        // Authorisations are pulled only when that feature is active, with the
                        // usual page and batch pattern.
                        requisicao.pagina = 1;
                        ResponseAutorizacaoAcesso responseAutorizacaoAcesso = acessoPortaria.getAutorizacoesAcesso(requisicao);
                        int numRegistro = responseAutorizacaoAcesso.NumeroRegistro;
                        List<WSAcesso.AutorizacaoAcesso> listaAutorizacoesAcesso = responseAutorizacaoAcesso.ListaAutorizacaoAcesso.ToList();

                        Util.ToolStripStatusLabelText(tsslMensagem, $"Sincronizando autorizações de acesso ({ numRegistro })...");

                        bool autorizacoesExistentesNoBanco = _db.AutorizacaoAcesso.Any();
                        while (listaAutorizacoesAcesso.Count > 0)
                        {
                            int counter = 0;
                            do
                            {
                                Util.ToolStripStatusLabelText(tsslMensagem, $"Sincronizando autorizações de acesso ({ Math.Min((requisicao.pagina - 1) * 1000 + (counter + 1) * 100, numRegistro) } de { numRegistro })...");
                                
                                var listaAutorizacoesAcessoConvertida = listaAutorizacoesAcesso
                                        .Skip(counter * 100)
                                        .Take(100)
                                        .Select(autWS =>
                                {
                                    // The local authorisation supplies dthora, dt_update and the
                                    // sync flag; new ones get the current time and sincronizado
                                    // true.
                                    var autLocal = _db.AutorizacaoAcesso.FirstOrDefault(x => x.autorizacao_acesso == autWS.autorizacao);
                                    // The null check keeps local visitors without a server id from
                                    // matching an authorisation whose visitante is null.
                                    var visLocal = listaVisitanteIdLocal.FirstOrDefault(x => x.visitante != null && x.visitante == autWS.visitante);

                                    // Fields the server does not send, such as reserva_id and
                                    // status, are written as null; nome fills both nome and
                                    // nome_busca.
                                    return new DB.Model.AutorizacaoAcesso(
                                        autorizacao_acesso: autWS.autorizacao,
                                        condominio_id: autWS.cond,
                                        unidade_id: autWS.unidade,
                                        area_id: autWS.area,
                                        visitante_id_local: visLocal?.id_local,
                                        visitante_id: autWS.visitante,
                                        reserva_id: null,
                                        nome: autWS.nome,
                                        nome_busca: autWS.nome,
                                        documento: autWS.documento,
                                        dt_inicio: autWS.dt_inicio,
                                        dt_fim: autWS.dt_fim,
                                        dthora: autLocal?.dthora ?? DateTime.Now,
                                        pessoa: autWS.pessoa,
                                        dt_update: autLocal?.dt_update ?? DateTime.Now,
                                        sincronizado: autLocal?.sincronizado ?? true,
                                        observacao: autWS.obs,
                                        ativo: autWS.ativo,
                                        foto: autWS.Foto,
                                        veiculo_marca_modelo: autWS.VeiMarcaModelo,
                                        veiculo_cor: autWS.VeiCor,
                                        veiculo_placa: autWS.VeiPlaca,
                                        documento_tipo: autWS.documento_tipo,
                                        visitante_tipo_id: null,
                                        interfonar: null,
                                        status: null
                                    );
                                }).ToArray();

                                if (autorizacoesExistentesNoBanco)
                                    _db.AutorizacaoAcesso.AddOrUpdate(m => m.autorizacao_acesso, listaAutorizacoesAcessoConvertida);
                                else
                                    _db.AutorizacaoAcesso.AddRange(listaAutorizacoesAcessoConvertida);

                                _db.SaveChanges();

                                counter++;
                            } while (counter * 100 < listaAutorizacoesAcesso.Count);

                            requisicao.pagina++;
                            listaAutorizacoesAcesso = acessoPortaria.getAutorizacoesAcesso(requisicao).ListaAutorizacaoAcesso.ToList();
                        }
                    }



                    // Sincronizar dispositivos
                    List<WSAcesso.Dispositivo> listaDispositivo;
                    {
                        requisicao.pagina = 1;
                        var responseDispositivo = acessoPortaria.getDispositivos(requisicao);
                        int numRegistro = responseDispositivo.NumeroRegistro;
                        // Shortcut entries are dropped from every page, including later pages
                        // fetched at the end of the loop.
                        listaDispositivo = responseDispositivo.ListaDispositivo.Where(x => x.atalho != true).ToList();

                        Util.ToolStripStatusLabelText(tsslMensagem, $"Sincronizando dispositivos ({ numRegistro })...");

                        List<int> listaDispostivoIds = listaDispositivo.Select(x => x.dispositivo).ToList();
                        // Local devices with a server id, loaded once; this list is not reloaded,
                        // so later pages compare against this snapshot.
                        List<DB.Model.Dispositivo> listaDispostivoDB = _db.Dispositivo.Where(x => x.dispositivo != null).ToList();
                        // Local and server id pairs for residents and authorisations, loaded once
                        // after those pulls, resolve device owners in memory.
                        var listaMoradorIdLocal = _db.Morador.Select(x => new { x.id_local, x.morador }).ToArray();
                        var listaAutorizacaoAcessoIdLocal = _db.AutorizacaoAcesso.Select(x => new { x.id_local, x.autorizacao_acesso }).ToArray();

                        // Limpar Erro de Duplicidade
                        var listaDuplicidadeSerialTipo = listaDispostivoDB.GroupBy(x => new { x.serial, x.tipo_id })
                            .Where(x => x.Count() > 1)
                            .ToList();
                        // Local devices sharing a serial and type are cut to one, because the
                        // upsert below matches devices by serial and type and AddOrUpdate expects
                        // at most one matching row.
                        foreach (var listaDispsDuplicados in listaDuplicidadeSerialTipo)
                        {
                            // Sort order picks the survivor: active before inactive, then the
                            // earliest of each row's latest insert or update time. Of an inactive
                            // device and two active ones last changed at 10:00 and 12:00, the one
                            // at 10:00 is kept.
                            foreach (var disp in listaDispsDuplicados
                                    .OrderByDescending(x => x.ativo)
                                    .ThenBy(x => new[] { x.dt_insert , x.dt_update}.Max())
                                    .Skip(1) // Manter apenas 1 dispositivo duplicado e remover os demais
                                    .ToList()
                                )
                            {
                                // Limpando dispositivos modulos relacionados com esse dispositivo duplicado
                                _db.DispositivoModulo.RemoveRange(
                                    _db.DispositivoModulo.Where(x => x.dispositivo_id_local == disp.id_local).ToList()
                                );
                                // Limpando ocorrencias relacionados com esse dispositivo duplicado
                                _db.Ocorrencia.RemoveRange(
                                    _db.Ocorrencia.Where(x => x.dispositivo_id_local == disp.id_local).ToList()
                                );
                                // Module links and occurrences that refer to the removed device by
                                // local id go with it, and each removal is saved at once.
                                _db.Dispositivo.Remove(disp);
                                _db.SaveChanges();
                            }
                        }

                        bool exiteAlgumDisp = _db.Dispositivo.Any();
                        while (listaDispositivo.Count > 0)
                        {
                            // Server duplicates within this page are also cut to one per serial
                            // and type, keeping an active one and, among those, the most recent by
                            // dthora or dt_update.
                            var duplicados = listaDispositivo
                                .GroupBy(x => new { x.serial, x.tipo }).Where(x => x.Count() > 1).ToList();
                            foreach (var duplicado in duplicados)
                            {
                                var removidos = duplicado.OrderByDescending(x => x.ativo).ThenByDescending(x => new[] { x.dthora, x.dt_update }.Max()).Skip(1).ToList();

                                foreach (var removido in removidos)
                                    listaDispositivo.Remove(removido);
                            }

                            // Server ids present both locally and in this page; if the server now
                            // reports another type or serial for one, the local row is deleted
                            // with its links and occurrences. Otherwise the upsert by serial and
                            // type would add a second row with the same server id.
                            var dispositivosPresentes = listaDispostivoDB.Where(x => x.dispositivo != null).Select(x => x.dispositivo ?? 0).Intersect(listaDispositivo.Select(x => x.dispositivo)).ToList();
                            foreach (var dispId in dispositivosPresentes)
                            {
                                DB.Model.Dispositivo dispDB = listaDispostivoDB.FirstOrDefault(x => x.dispositivo == dispId);
                                WSAcesso.Dispositivo dispWS = listaDispositivo.FirstOrDefault(x => x.dispositivo == dispId);

                                if (dispDB.tipo_id != dispWS.tipo || dispDB.serial != dispWS.serial)
                                {
                                    dispDB = _db.Dispositivo.FirstOrDefault(x => x.dispositivo == dispId);

                                    _db.DispositivoModulo.RemoveRange(_db.DispositivoModulo.Where(x => x.dispositivo_id_local == dispDB.id_local).ToList());
                                    _db.Ocorrencia.RemoveRange(_db.Ocorrencia.Where(x => x.dispositivo_id_local == dispDB.id_local).ToList());
                                    _db.Dispositivo.Remove(dispDB);
                                }
                            }
                            // Removals are committed before the page is upserted.
                            _db.SaveChanges();

                            // Devices without a device_id get consecutive virtual ids from the
                            // value GerarIdVirtual returns for the condominium; a start of v gives
                            // three such devices v, v+1 and v+2.
                            if (listaDispositivo.Any(x => x.device_id == null))
                            {
                                long v_id = DispositivoUtil.GerarIdVirtual(GlobalVariables.ID_CONDOMINIO);
                                foreach (var dev_s_id in listaDispositivo.Where(x => x.device_id == null).ToList())
                                    dev_s_id.device_id = v_id++;
                            }

                            int counter = 0;
                            do
                            {
                                Util.ToolStripStatusLabelText(tsslMensagem, $"Sincronizando dispositivos ({ Math.Min((requisicao.pagina - 1) * 1000 + (counter + 1) * 100, numRegistro) } de { numRegistro })...");

                                var listaDisp = listaDispositivo.Skip(counter * 100).Take(100)
                                    .Select(disp =>
                                    {
                                        // The snapshot row keeps local fields such as
                                        // dentro_condominio, pessoa, pessoa_exclusao and
                                        // pre_cadastrado through the upsert.
                                        DB.Model.Dispositivo dispDB = listaDispostivoDB.FirstOrDefault(x => x.dispositivo == disp.dispositivo);
                                        var moradorIdLocal = listaMoradorIdLocal.FirstOrDefault(x => x.morador != null && x.morador == disp.morador);
                                        var visitanteIdLocal = listaVisitanteIdLocal.FirstOrDefault(x => x.visitante != null && x.visitante == disp.visitante);
                                        var autorizacaoAcessoIdLocal = listaAutorizacaoAcessoIdLocal.FirstOrDefault(x => x.autorizacao_acesso != null && x.autorizacao_acesso == disp.autorizacao_acesso);

                                        // Empty fingerprint arrays are stored as null, so the
                                        // template rebuild, which skips null fingerprints, loads
                                        // no empty template.
                                        return new DB.Model.Dispositivo(
                                            dispositivo: disp.dispositivo,
                                            condominio_id: disp.cond,
                                            morador_id_local: moradorIdLocal?.id_local,
                                            morador_id: disp.morador,
                                            unidade_id: disp.unidade,
                                            visitante_id: disp.visitante,
                                            visitante_id_local: visitanteIdLocal?.id_local,
                                            autorizacao_acesso_id_local: autorizacaoAcessoIdLocal?.id_local,
                                            autorizacao_acesso_id: disp.autorizacao_acesso,
                                            device_id: disp.device_id,
                                            dt_inicio: disp.dt_ini,
                                            dt_fim: disp.dt_fim,
                                            tipo_id: disp.tipo,
                                            serial: disp.serial,
                                            contador: disp.contador,
                                            fingerprint1: disp.fingerprint1 != null && disp.fingerprint1.Length > 0 ? disp.fingerprint1 : null,
                                            fingerprint2: disp.fingerprint2 != null && disp.fingerprint2.Length > 0 ? disp.fingerprint2 : null,
                                            qualidade_fingerprint1: disp.qualidade_fingerprint1,
                                            qualidade_fingerprint2: disp.qualidade_fingerprint2,
                                            fingerprint_id: disp.id_digital,
                                            cartao_numero: disp.card_number,
                                            senha: disp.senha,
                                            identificador: disp.identificador,
                                            modulo_tipo_id: disp.modulo_tipo,
                                            grupo_id: disp.ica_grupo,
                                            serial_exibicao: disp.serial_exibicao,
                                            serial_wiegand: disp.serial_wiegand,
                                            dt_ultimo_acesso: disp.dt_ultimo_acesso,
                                            dentro_condominio: dispDB?.dentro_condominio ?? false,
                                            ativo: disp.ativo,
                                            dt_insert: dispDB?.dt_insert ?? DateTime.Now,
                                            dt_update: dispDB?.dt_update ?? DateTime.Now,
                                            sincronizado: dispDB?.sincronizado ?? true,
                                            pessoa: dispDB?.pessoa,
                                            pessoa_exclusao: dispDB?.pessoa_exclusao,
                                            atalho: disp.atalho ?? false,
                                            atalho_nome: disp.atalho_nome,
                                            pre_cadastrado: dispDB?.pre_cadastrado ?? false
                                        );
                                    }).ToArray();

                                // Existing tables are upserted by serial and type rather than
                                // server id, so a device re-created on the server with a new id
                                // but the same serial and type updates the local row.
                                if (exiteAlgumDisp)
                                    _db.Dispositivo.AddOrUpdate(
                                        m => new
                                        {
                                            m.serial,
                                            m.tipo_id
                                        },
                                        listaDisp);
                                else
                                    _db.Dispositivo.AddRange(listaDisp);

                                _db.SaveChanges();

                                counter++;
                            } while (counter * 100 < listaDispositivo.Count);

                            requisicao.pagina++;
                            listaDispositivo = acessoPortaria.getDispositivos(requisicao).ListaDispositivo.Where(x => x.atalho != true).ToList();
                        }
                    }



                    // Sincronizar dispositivos x módulos
                    {
                        List<WSAcesso.DispositivoModulo> listaDispositivoModulo = acessoPortaria.getListaDispositivosModulo(requisicao).ToList();

                        Util.ToolStripStatusLabelText(tsslMensagem, $"Sincronizando relação de dispositivos e módulos ({ listaDispositivoModulo.Count() })...");

                        List<int> listaDispostivoIds = listaDispositivoModulo.Select(x => x.ica_dispositivo).ToList();
                        List<DB.Model.Dispositivo> listaDispositivoDB = _db.Dispositivo.Where(x => x.dispositivo != null && listaDispostivoIds.Contains(x.dispositivo ?? 0)).ToList();

                        // Links whose device is not stored locally are dropped, since each new row
                        // needs that device's local id.
                        listaDispositivoModulo = listaDispositivoModulo.Where(disModWs => listaDispositivoDB.Any(disDB => disDB.dispositivo == disModWs.ica_dispositivo)).ToList();

                        List<int> listaDispositivoModuloIds = listaDispositivoModulo.Select(x => x.ica_dispositivos_modulo).ToList();
                        var listaDispositivoModuloDB = _db.DispositivoModulo.Where(x => x.dispositivo_modulo != null && listaDispositivoModuloIds.Contains(x.dispositivo_modulo ?? 0)).ToList();

                        // Server links whose local copy still has unsent changes are skipped, so a
                        // local link with sincronizado false and server id 7 keeps its local
                        // values until it is uploaded.
                        listaDispositivoModulo = listaDispositivoModulo
                            .Where(disModWs => !listaDispositivoModuloDB
                                .Where(disModDb => !disModDb.sincronizado) // Caso não haja envio da informação local pro servidor, então realizar o upload
                                .Select(disModDb => disModDb.dispositivo_modulo)
                                .Contains(disModWs.ica_dispositivos_modulo)).ToList();

                        int counter = 0;
                        bool exiteAlgum = _db.DispositivoModulo.Any();
                        do
                        {
                            Util.ToolStripStatusLabelText(tsslMensagem, $"Sincronizando relacionamento entre dispositivos e módulos ({ Math.Min((counter + 1) * 100, listaDispositivoModulo.Count()) } de { listaDispositivoModulo.Count() })...");

                            var listaDispositivoModuloConvertida = listaDispositivoModulo.Skip(counter * 100).Take(100)
                                .Select(dispMod =>
                                {
                                    var dispMo_DB = listaDispositivoModuloDB.FirstOrDefault(x => x.dispositivo_modulo == dispMod.ica_dispositivos_modulo);
                                    var disp_DB = listaDispositivoDB.FirstOrDefault(x => x.dispositivo == dispMod.ica_dispositivo);

                                    // Downloaded links always start with salvo_modulo false and
                                    // modulo_id_local 0; the server module id goes into modulo_id.
                                    return new DB.Model.DispositivoModulo(
                                        dispositivo_modulo: dispMod.ica_dispositivos_modulo,
                                        dispositivo_id: dispMod.ica_dispositivo,
                                        dispositivo_id_local: disp_DB.id_local,
                                        modulo_id: dispMod.ica_modulo,
                                        modulo_id_local: 0,
                                        equipamento_dispositivo_id: dispMod.equipamento_dispositivo_id,
                                        salvo_modulo: false, // Será colocado como ativo apenas ao realizar a confirmação do salvamento no módulo
                                        numero_tentativas: dispMod.numero_tentativas ?? 0,
                                        status: dispMod.int_status,
                                        ultima_operacao: dispMod.int_operacao,
                                        dt_salvo_modulo: (dispMo_DB != null && !dispMo_DB.sincronizado) ? dispMo_DB.dt_salvo_modulo : dispMod.dt_atz_modulo,
                                        dt_insert: dispMo_DB?.dt_insert ?? DateTime.Now,
                                        dt_update: dispMo_DB?.dt_update ?? DateTime.Now,
                                        sincronizado: true, // Mantig pois poderá ser algum bloqueio local ou algo equivalente
                                        pessoa: dispMo_DB?.pessoa,
                                        erro_id: dispMod.erro_id,
                                        erro_mensagem: dispMod.erro_msg,
                                        extra: dispMo_DB?.extra ?? false
                                    );
                                }).ToArray();

                            if (exiteAlgum)
                                _db.DispositivoModulo.AddOrUpdate(m => m.dispositivo_modulo, listaDispositivoModuloConvertida);
                            else
                                _db.DispositivoModulo.AddRange(listaDispositivoModuloConvertida);

                            _db.SaveChanges();

                            counter++;
                        } while (counter * 100 < listaDispositivoModulo.Count);
                    }



                    // Sincronizar dispositivos x usuario
                    {
                        // Resident and visitor server ids in the links are mapped to local ids
                        // through two queries limited to the ids present, and existing links are
                        // matched by their server id.
                        List<WSAcesso.DispositivoControlId> listaDispositivoControlId = acessoPortaria.getListaDispositivoControlIds(requisicao).ToList();

                        Util.ToolStripStatusLabelText(tsslMensagem, $"Sincronizando relação de dispositivos e usuários ({ listaDispositivoControlId.Count() })...");

                        List<int?> listaMoradorIds = listaDispositivoControlId.Select(x => x.morador).ToList();
                        var listaMoradorDB = _db.Morador.Where(x => x.morador != null && listaMoradorIds.Contains(x.morador ?? 0)).ToList();

                        List<int?> listaVisitanteIds = listaDispositivoControlId.Select(x => x.visitante).ToList();
                        var listaVisitanteDB = _db.Visitante.Where(x => x.visitante != null && listaVisitanteIds.Contains(x.visitante ?? 0)).ToList();

                        List<int> listaDispositivoControlId_Ids = listaDispositivoControlId.Select(x => x.ica_dispositivo_control_id).ToList();
                        var listaDispositivoControlIdDB = _db.MoradorModulo.Where(x => x.morador_modulo != null && listaDispositivoControlId_Ids.Contains(x.morador_modulo ?? 0)).ToList();

                        int counter = 0;
                        bool exiteAlgum = _db.MoradorModulo.Any();
                        do
                        {
                            Util.ToolStripStatusLabelText(tsslMensagem, $"Sincronizando relacionamento entre usuários e módulos ({ Math.Min((counter + 1) * 100, listaDispositivoControlId.Count()) } de { listaDispositivoControlId.Count() })...");

                            var listaDispositivoControlIdConvertida = listaDispositivoControlId.Skip(counter * 100).Take(100)
                                .Select(dispControlId =>
                                {
                                    var dispCo_DB = listaDispositivoControlIdDB.FirstOrDefault(x => x.morador_modulo == dispControlId.ica_dispositivo_control_id);
                                    var mor_DB = listaMoradorDB.FirstOrDefault(x => x.morador == dispControlId.morador);
                                    var vis_DB = listaVisitanteDB.FirstOrDefault(x => x.visitante == dispControlId.visitante);

                                    // userid_controlid is stored as text; the sync flag,
                                    // timestamps and pessoa come from the existing link, and
                                    // module and authorisation fields are written as null.
                                    return new DB.Model.MoradorModulo(
                                       dispositivo_controlid: dispControlId.ica_dispositivo_control_id,
                                       condominio_id: GlobalVariables.ID_CONDOMINIO,
                                       morador_id: dispControlId.morador,
                                       morador_id_local: mor_DB?.id_local,
                                       visitante_id: dispControlId.visitante,
                                       visitante_id_local: vis_DB?.id_local,
                                       userid_controlid: dispControlId.userid_controlid.ToString(),
                                       dt_insert: dispCo_DB?.dt_insert ?? DateTime.Now,
                                       dt_update: dispCo_DB?.dt_update ?? DateTime.Now,
                                       sincronizado: dispCo_DB?.sincronizado ?? true,
                                       pessoa: dispCo_DB?.pessoa,
                                       modulo_id: null,
                                       modulo_id_local: null,
                                       autorizacao_acesso_id: null,
                                       autorizacao_acesso_id_local: null
                                    );
                                }).ToArray();

                            if (exiteAlgum)
                                _db.MoradorModulo.AddOrUpdate(m => m.morador_modulo, listaDispositivoControlIdConvertida);
                            else
                                _db.MoradorModulo.AddRange(listaDispositivoControlIdConvertida);

                            _db.SaveChanges();

                            counter++;
                        } while (counter * 100 < listaDispositivoControlId.Count);
                    }



                    // Sincronizar Ocorrência (Controle de Acesso)
                    if (GlobalVariables.CONTROLE_ACESSO_ATIVO)
                    {
                        requisicao.pagina = 1;
                        ResponseOcorrencia responseOcorrencia = acessoPortaria.getOcorrencias(requisicao);
                        int numRegistro = responseOcorrencia.NumeroRegistro;
                        List<WSAcesso.Ocorrencia> listaOcorrencia = responseOcorrencia.ListaOcorrencia.ToList();

                        Util.ToolStripStatusLabelText(tsslMensagem, $"Sincronizando ocorrências ({ numRegistro })...");

                        bool exiteAlgum = _db.Ocorrencia.Any();
                        while (listaOcorrencia.Count > 0)
                        {
                            List<int> listaOcorrenciaIds = listaOcorrencia.Select(x => x.ocorrencia).ToList();
                            _db.Ocorrencia.Where(x => x.ocorrencia != null && listaOcorrenciaIds.Contains(x.ocorrencia ?? 0)).ToList();
                            int counter = 0;
                            do
                            {
                                Util.ToolStripStatusLabelText(tsslMensagem, $"Sincronizando ocorrências ({ Math.Min((requisicao.pagina - 1) * 1000 + (counter + 1) * 100, numRegistro) } de { numRegistro })...");
                                _db.SaveChanges();

                                counter++;
                            } while (counter * 100 < listaOcorrencia.Count);

                            requisicao.pagina++;
                            listaOcorrencia = acessoPortaria.getOcorrencias(requisicao).ListaOcorrencia.ToList();
                        }
                    }



                    // Salvar última atualização de sincronismo
                    _db.Parametro.AddOrUpdate(
                        m => m.chave,
                        new Parametro("ultima_sincronizacao", dtHoraRetorno.ToString("s"))
                        );
                    // The server time read at the start is saved under ultima_sincronizacao only
                    // after every step above succeeded; an exception skips this, so the next run
                    // starts from the previous point again.
                    _db.SaveChanges();

                    LogManager.Add(null, LogTipo.SUCESSO, $"Sincronização de dados realizada com sucesso", DateTime.Now);
                    // Clears the status label once the whole run has finished.
                    Util.ToolStripStatusLabelText(tsslMensagem, "");

                    //Enviando Status
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            WSAcessoV3 serviceController = new WSAcessoV3();
                            // Success is reported in the background as a sinc-status log with
                            // message 1; the failure path sends 2 followed by the error text.
                            serviceController.enviaLogV1(new Requisicao { token = GlobalVariables.Token, usuario = GlobalVariables.PessoaLogada?.pessoa }, new WSAcesso.LogIntegracao { objetoTipo = "sinc-status", mensagem = "1" });
                        }
                        catch (Exception exc)
                        {
                            LogManager.Add(null, LogTipo.EXCECAO, $"{exc.Message} ----- {exc.StackTrace}");
                        }
                    }).DoNotAwait();
                }

            }
            catch (Exception e)
            {
                // The failure is logged locally and reported; execution then falls through to the
                // rebuild below, as on the goto path.
                LogManager.AddLogExcecao(null, $"Erro ao sincronizar dados", e);

                //Enviando Anormalidade
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        WSAcessoV3 serviceController = new WSAcessoV3();
                        serviceController.enviaLogV1(new Requisicao { token = GlobalVariables.Token, usuario = GlobalVariables.PessoaLogada?.pessoa }, new WSAcesso.LogIntegracao { objetoTipo = "sinc-status", mensagem = $"2-{e.Message} ----- {e.StackTrace}" });
                    }
                    catch (Exception exc)
                    {
                        LogManager.Add(null, LogTipo.EXCECAO, $"{exc.Message} ----- {exc.StackTrace}");
                    }
                }).DoNotAwait();
            }


            // Reached by normal completion, by the goto when the server time is missing, and after
            // any sync exception.
            ReconstruirTemplates:
            try
            {
                // A new context reads whatever the sync committed.
                using (IntegradorDbContext _db = new IntegradorDbContext())
                {
                    // The join by local resident id keeps only devices owned by a resident; the
                    // filter keeps active devices with a first fingerprint whose resident has a
                    // local person, each entry carrying the person's name and health certificate
                    // flag.
                    var biometriaTemplateDispositivoMorador = _db.Dispositivo
                        .Join(_db.Morador,
                            disp => disp.morador_id_local,
                            mor => mor.id_local,
                            (disp, mor) => new { disp, mor })
                        .Where(x => x.disp.ativo && x.disp.fingerprint1 != null && x.mor.pessoa_id_local != null)
                        .Select(x => new GlobalVariables.BiometriaComparacao()
                        {
                            id_dispositivo = x.disp.id_local,
                            template = x.disp.fingerprint1,
                            atestado_medico = x.mor.pessoa.atestado_saude,
                            id_morador = x.mor.morador,
                            nome = x.mor.pessoa.nome
                        }).ToList();

                    // Same query for the second fingerprint, so a device with both fingerprints
                    // yields two entries sharing id_dispositivo.
                    var biometriaTemplateDispositivoMorador2 = _db.Dispositivo
                        .Join(_db.Morador,
                            disp => disp.morador_id_local,
                            mor => mor.id_local,
                            (disp, mor) => new { disp, mor })
                        .Where(x => x.disp.ativo && x.disp.fingerprint2 != null && x.mor.pessoa_id_local != null)
                        .Select(x => new GlobalVariables.BiometriaComparacao()
                        {
                            id_dispositivo = x.disp.id_local,
                            template = x.disp.fingerprint2,
                            atestado_medico = x.mor.pessoa.atestado_saude,
                            id_morador = x.mor.morador,
                            nome = x.mor.pessoa.nome
                        }).ToList();

                    // A new list is filled and then assigned instead of clearing the old one, so
                    // readers never see it while it fills.
                    var listaBiometriaTemplates = new List<GlobalVariables.BiometriaComparacao>();
                    listaBiometriaTemplates.AddRange(biometriaTemplateDispositivoMorador);
                    listaBiometriaTemplates.AddRange(biometriaTemplateDispositivoMorador2);
                    GlobalVariables.ListaBiometriaTemplates = listaBiometriaTemplates;
                    
                    // Condominium data is reloaded here too, so the goto and failure paths also
                    // refresh it.
                    CarregarDadosCondominio();

                    LogManager.DeleteLogs();

                    // If the open child form is exactly ControleAcesso or VisitantesAgendados,
                    // since GetType does not match subclasses, its reload method runs through
                    // Invoke on the thread that owns that form.
                    if (formAtual != null)
                    {
                        if (formAtual.GetType() == typeof(ControleAcesso))
                        {
                            ((ControleAcesso)formAtual).Invoke(new CarregarDadosCallback(((ControleAcesso)formAtual).CarregarControleAcesso));
                        }
                        else if (formAtual.GetType() == typeof(VisitantesAgendados))
                        {
                            ((VisitantesAgendados)formAtual).Invoke(new CarregarDadosCallback(((VisitantesAgendados)formAtual).Carregar));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Rebuild errors are only logged; the global template list keeps its previous
                // contents if either query fails, because it is replaced only after both succeed.
                LogManager.Add(null, LogTipo.EXCECAO, $"{e.Message} ----- {e.StackTrace}");
            }
        }
    }
}
