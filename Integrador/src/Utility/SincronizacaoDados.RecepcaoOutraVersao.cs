/*
 * Applies the server's replies from a synchronisation round to the local database through the
 * Entity Framework context IntegradorContext. Two patterns recur. The Salvar…Sincronizados and
 * similar methods take pairs of a local id (id_integrador) and a server id
 * (sincronizado_servidor), find the local row and write the server key onto it, often also setting
 * sincronizado. The Atualizar… methods take full server records and upsert them with AddOrUpdate,
 * keeping local-only fields such as id_local, dt_insert and origem from any row already there.
 * Several methods finish by writing static fields on SincronizacaoController (the
 * dataTabelaUltimaInsercao… marks and executarAS), which store how far the sync has got, so those
 * writes come after SaveChanges.
 */
using AForge.Video;
using CIDBio;
using ExcelParsers;
using Integrador.Receptor;
using Integrador.Sincronismo.Models.DatasTabelas;
using Integrador.Utility;
using IntegradorLibrary.HID;
using MiveMex;
using MiveMex.DB.Model;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.Migrations;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO.Ports;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;

namespace Integrador.Utility
{
    public static partial class SincronizacaoDados
    {


        /// <summary>
        /// For each pair, loads the Dispositivo whose id_local equals id_integrador and stores the
        /// server id in its dispositivo column. Pairs with no local row are logged, skipped and not
        /// counted. For example, pairs (5→120) and (6→no row) give a count of 1 and one updated
        /// row. Everything waits for the single SaveChanges after the loop. Any exception, from a
        /// lookup or from the save, is logged and swallowed, so none of the batch is stored and the
        /// caller sees a normal return.
        /// </summary>
        public static void SalvarDispositivosSincronizados(List<Integrador.Sincronismo.Models.DispositivosIds> dispositivosSincronizados)
        {
            // Used only for the log line after the save.
            int contDispSalvos = 0;

            // Changes are tracked here until the SaveChanges below, which writes them all at once.
            IntegradorContext dbContext = new IntegradorContext();

            try
            {

                foreach (Integrador.Sincronismo.Models.DispositivosIds dispSincronizado in dispositivosSincronizados)
                {
                    // Runs one database query per pair. The local key id_local is what ties the
                    // server reply back to the row.
                    Dispositivo dispBd = dbContext.Dispositivo.FirstOrDefault(x => x.id_local == dispSincronizado.id_integrador);

                    if (dispBd == null)
                    {
                        IntegradorLog.Write("WS Dispositivo.FirstOrDefault(x => x.id_local == " + dispSincronizado.id_integrador + ") null");
                        continue;
                    }

                    // Only the server-id column changes. id_local stays as it was, so a repeated
                    // call with the same pair gives the same result.
                    dispBd.dispositivo = dispSincronizado.sincronizado_servidor;
                    // AddOrUpdate (System.Data.Entity.Migrations) matches on the entity key, so
                    // this already-loaded row is updated rather than inserted.
                    dbContext.Dispositivo.AddOrUpdate(dispBd);

                    contDispSalvos++;
                }

                // A single save for the whole list. If it fails, the rows changed above are lost
                // together.
                dbContext.SaveChanges();

                IntegradorLog.Write("WS " + contDispSalvos + " Dispositivos salvos");
            }
            catch (Exception e)
            {
                // The exception is only logged and never rethrown, so callers can't tell a failed
                // save from a successful one.
                IntegradorLog.Write("WS SalvarDispositivosSincronizados Exception dbContext.SaveChanges", e);
            }
        }

        /// <summary>
        /// Same flow as SalvarDispositivosSincronizados, but for DispositivoModulo: the server id
        /// goes into dispositivo_id. Rows are found by id_local, missing ones are logged and
        /// skipped, there is one save at the end, and exceptions are logged and swallowed.
        /// </summary>
        public static void SalvarDispositivosModSincronizados(List<Integrador.Sincronismo.Models.DispositivoModuloIds> dispositivosModSincronizados)
        {
            int contDispModSalvos = 0;

            IntegradorContext dbContext = new IntegradorContext();

            try
            {
                foreach (Integrador.Sincronismo.Models.DispositivoModuloIds dispositivoModuloId in dispositivosModSincronizados)
                {
                    // One query per pair, matched on the local id.
                    DispositivoModulo dispMudBd = dbContext.DispositivoModulo.FirstOrDefault(x => x.id_local == dispositivoModuloId.id_integrador);

                    if (dispMudBd == null)
                    {
                        IntegradorLog.Write("WS DispositivoModulo.FirstOrDefault(x => x.id_local == " + dispositivoModuloId.id_integrador + ") null");
                        continue;
                    }

                    // The server key lands in dispositivo_id, not in a column named after the
                    // module.
                    dispMudBd.dispositivo_id = dispositivoModuloId.sincronizado_servidor;
                    dbContext.DispositivoModulo.AddOrUpdate(dispMudBd);

                    contDispModSalvos++;
                }

                // Nothing in the batch reaches the database unless this single save succeeds.
                dbContext.SaveChanges();

                IntegradorLog.Write("WS " + contDispModSalvos + " DispositivosModulos salvos");
            }
            catch (Exception e)
            {
                IntegradorLog.Write("WS SalvarDispositivosModSincronizados Exception dbContext.SaveChanges", e);
            }
        }

        /// <summary>
        /// Unlike the id-pair methods, the incoming ints are matched against the ocorrencia column
        /// itself. Each match then has ocorrencia overwritten with its own id_local and is flagged
        /// sincronizado. For example, a row with ocorrencia 42 and id_local 7 ends with ocorrencia
        /// 7, so a second call passing 42 finds nothing and only logs. Missing ids are skipped,
        /// there is one save, and exceptions are logged and swallowed.
        /// </summary>
        public static void SalvarOcorrenciasSincronizadas(List<int> ocorenciasSincronizadasIds)
        {
            int contOcQnt = 0;

            IntegradorContext dbContext = new IntegradorContext();

            try
            {
                foreach (int ocorenciaId in ocorenciasSincronizadasIds)
                {
                    // Looks the row up by the value received, not by id_local.
                    Ocorrencia ocorrencia = dbContext.Ocorrencia.FirstOrDefault(x => x.ocorrencia == ocorenciaId);

                    if (ocorrencia == null)
                    {
                        IntegradorLog.Write("WS Ocorrencia.FirstOrDefault(x => x.ocorrencia == " + ocorenciaId + ") null");
                        continue;
                    }

                    // Copies the local key into ocorrencia. The row can no longer be found by the
                    // old value.
                    ocorrencia.ocorrencia = ocorrencia.id_local;
                    ocorrencia.sincronizado = true;
                    dbContext.Ocorrencia.AddOrUpdate(ocorrencia);

                    contOcQnt++;
                }

                // A single save covers every matched row.
                dbContext.SaveChanges();

                IntegradorLog.Write("WS " + contOcQnt + " Ocorrencias salvas");
            }
            catch (Exception e)
            {
                IntegradorLog.Write("WS SalvarOcorrenciasSincronizadas Exception dbContext.SaveChanges", e);
            }
        }

        /// <summary>
        /// Matches each received Evento to the local row with the same evento value and flags it
        /// sincronizado. Missing events are logged and skipped, there is one save, and exceptions
        /// are logged and swallowed.
        /// </summary>
        public static void SalvarEventosSincronizados(List<Evento> eventosSincronizados)
        {
            int contEvetQnt = 0;

            IntegradorContext dbContext = new IntegradorContext();

            try
            {
                foreach (Evento evento in eventosSincronizados)
                {
                    // One query per event, keyed on the evento value sent back by the server.
                    Evento eventoBD = dbContext.Evento.FirstOrDefault(x => x.evento == evento.evento);

                    if (eventoBD == null)
                    {
                        IntegradorLog.Write("WS Evento.FirstOrDefault(x => x.evento == " + evento.evento + ") null");
                        continue;
                    }

                    eventoBD.evento = evento.evento;

                    // The sincronizado flag is the change that matters for events.
                    eventoBD.sincronizado = true;

                    dbContext.Evento.AddOrUpdate(eventoBD);

                    contEvetQnt++;
                }

                // All flagged events are written here together.
                dbContext.SaveChanges();

                IntegradorLog.Write("WS " + contEvetQnt + " Eventos salvos");
            }
            catch (Exception e)
            {
                IntegradorLog.Write("WS SalvarEventosSincronizados Exception dbContext.SaveChanges", e);
            }
        }

        /// <summary>
        /// Modules are matched on the pair nome and ip, not on a local id. If two local rows share
        /// both values, only the first one found is updated. The server's ica_modulo is stored in
        /// the modulo column. Single save; exceptions are logged and swallowed.
        /// </summary>
        public static void SalvarModulosSincronizados(List<Integrador.Sincronismo.Models.Modulo> modulosEnvWS)
        {
            int contModQnt = 0;

            IntegradorContext dbContext = new IntegradorContext();

            try
            {
                foreach (Integrador.Sincronismo.Models.Modulo modulo in modulosEnvWS)
                {
                    // Both nome and ip must be equal. A module whose ip changed on either side is
                    // logged as null and skipped.
                    Modulo modBD = dbContext.Modulo.FirstOrDefault(x => x.nome == modulo.nome && x.ip == modulo.ip);

                    if (modBD == null)
                    {
                        IntegradorLog.Write("WS Modulo.FirstOrDefault(x.nome == " + modulo.nome + " && x.ip == " + modulo.ip + ") null");
                        continue;
                    }

                    // Stores the server's module id on the local row.
                    modBD.modulo = modulo.ica_modulo;
                    dbContext.Modulo.AddOrUpdate(modBD);

                    contModQnt++;
                }

                dbContext.SaveChanges();

                IntegradorLog.Write("WS " + contModQnt + " Modulos salvas");
            }
            catch (Exception e)
            {
                IntegradorLog.Write("WS SalvarModulosSincronizados Exception dbContext.SaveChanges", e);
            }
        }

        /// <summary>
        /// Writes the server key from each pair into autorizacao_acesso on the row whose id_local
        /// equals id_integrador, and flags it sincronizado. Missing rows are skipped, there is one
        /// save, and exceptions are logged and swallowed.
        /// </summary>
        public static void SalvarAutorizacoesAcessoSincronizados(List<Integrador.Sincronismo.Models.AutorizacoesIds> autorizacoesIds)
        {
            int contAutQnt = 0;

            IntegradorContext dbContext = new IntegradorContext();

            try
            {
                foreach (Integrador.Sincronismo.Models.AutorizacoesIds autorizacaoAcessoId in autorizacoesIds)
                {
                    // One query per pair, matched on the local id.
                    AutorizacaoAcesso autorizacaoAcesso = dbContext.AutorizacaoAcesso.FirstOrDefault(x => x.id_local == autorizacaoAcessoId.id_integrador);

                    if (autorizacaoAcesso == null)
                    {
                        IntegradorLog.Write("WS SalvarAutorizacoesAcessoSincronizados autorizacaoAcessoId.FirstOrDefault(x => x.id_local == " + autorizacaoAcessoId.id_integrador + ") null");
                        continue;
                    }

                    // After this, the row can be found by its server key, which
                    // AtualizarAutorizacoesAcesso uses as its lookup.
                    autorizacaoAcesso.autorizacao_acesso = autorizacaoAcessoId.sincronizado_servidor;
                    autorizacaoAcesso.sincronizado = true;
                    dbContext.AutorizacaoAcesso.AddOrUpdate(autorizacaoAcesso);

                    contAutQnt++;
                }

                dbContext.SaveChanges();

                // The count includes only rows that were found, not every pair received.
                IntegradorLog.Write("WS " + contAutQnt + " Nova(s) Autorizacoes salvas no DB");
            }
            catch (Exception e)
            {
                IntegradorLog.Write("WS SalvarAutorizacoesAcessoSincronizados Exception dbContext.SaveChanges", e);
            }
        }


        /// <summary>
        /// Upserts the server's access authorizations, then has AtualizarZonaTempo handle time
        /// zones, using a cutoff taken from dtAut. For each server record, the local row with the
        /// same server key is looked up; a full replacement entity is built from server values plus
        /// the kept local fields, then passed to AddOrUpdate. For authorizations that already
        /// existed, every local ZonaTempo is switched to inactive before the save. There is no try
        /// block, so a failure propagates to the caller and nothing is saved.
        /// </summary>
        public static void AtualizarAutorizacoesAcesso(List<Integrador.Sincronismo.Models.AutorizacaoAcesso> listaAutWS, string dtAut)
        {
            DateTime ultimaSincAut = DateTime.Now;

            // An empty or unparseable dtAut falls back to the current time, which the next line
            // also moves back one second.
            if (!DateTime.TryParse(dtAut, out ultimaSincAut))
                ultimaSincAut = DateTime.Now;
            ultimaSincAut = ultimaSincAut.AddSeconds(-1); //tira um segundo pra garantir inclusão de zona tempo que estão, por acaso, com a mesma data/hora

            IntegradorContext dbContext = new IntegradorContext();

            // Starts empty and is handed to AtualizarZonaTempo after the loop.
            List<ZonaTempo> listaZonTempWS = new List<ZonaTempo>();

            // Loads just the visitor's local and server ids once, into memory, so the
            // per-authorization lookup below doesn't query the database each time.
            var listaVisitanteIdLocal = dbContext.Visitante.Select(h => new { id_local = h.id_local, visitante = h.visitante }).ToArray();

            foreach (Integrador.Sincronismo.Models.AutorizacaoAcesso autWS in listaAutWS)
            {
                // Matches on the server key stored by SalvarAutorizacoesAcessoSincronizados. A
                // null result means the authorization is new locally.
                AutorizacaoAcesso autDB = dbContext.AutorizacaoAcesso.FirstOrDefault(x => x.autorizacao_acesso == autWS.autorizacao);

                // The visitor's local id is found by matching the server visitor id in the array.
                // It is null when the record has no visitor or the visitor isn't stored locally.
                // dthora and sincronizado are kept from the existing row; a new row gets the
                // current time and true. The name is passed twice, the second time with accents
                // removed.
                AutorizacaoAcesso autNova = new AutorizacaoAcesso(autWS.autorizacao, autWS.cond, 
                    autWS.unidade, autWS.area, listaVisitanteIdLocal.FirstOrDefault(x => x.visitante.HasValue && x.visitante == autWS.visitante)?.id_local, autWS.visitante, autWS.reserva, autWS.nome, Util.RemoverAcentos(autWS.nome), autWS.documento, autWS.dt_inicio, autWS.dt_fim,
                    autDB != null ? autDB.dthora : DateTime.Now, autWS.pessoa, DateTime.Now, autDB != null ? autDB.sincronizado : true, autWS.obs, autWS.ativo, autWS.Foto, autWS.VeiMarcaModelo, 
                    autWS.VeiCor, autWS.VeiPlaca, autWS.documento_tipo, autWS.visitante_tipo, autWS.interfonar, autWS.status);

                // The new entity replaces the stored one when the key matches, otherwise it is
                // inserted.
                dbContext.AutorizacaoAcesso.AddOrUpdate(autNova);

                // A new authorization has no local time zones to switch off, so the rest of the
                // loop is skipped.
                if (autDB == null)
                    continue;

                // Collects every time zone that belongs to this authorization.
                List<ZonaTempo> listaZonTempDB = dbContext.ZonaTempo.Where(x => x.autorizacao == autDB.autorizacao_acesso).ToList();

                foreach (ZonaTempo zonTemp in listaZonTempDB)  //delete das zonas existentes (se tem no WS, depois insere mesmo se nao alterar, se tiver no WS atualiza as que estão desatualizadas)
                    zonTemp.ativo = false;

                listaZonTempWS.AddRange(listaZonTempWS);
            }

            // Writes the upserted authorizations and the deactivated zones together.
            dbContext.SaveChanges();

            // Runs after the save and gets the cutoff computed at the top: the parsed dtAut, or
            // now, minus one second.
            AtualizarZonaTempo(listaZonTempWS, ultimaSincAut);
        }

        /// <summary>
        /// For each area id, expands it into a list of area ids through
        /// ReceptorService.GetAreaRecursivoDB. That list goes to
        /// ReceptorService.VeificarReceptorSaidaPrincipalAbertura, and the returned count is
        /// logged. Any exception is logged and ends the loop, so areas after the failing one aren't
        /// processed.
        /// </summary>
        public static void RecAreaSendoLiberada(List<int?> novaLiberacao)
        {
            // Overwritten on each pass, so it only ever holds the current area's count.
            int contAreasLib = 0;

            IntegradorContext dbContext = new IntegradorContext();

            try
            {
                // The list holds int? but the loop variable is int. A null element throws during
                // conversion, and the catch below ends the whole loop.
                foreach (int area in novaLiberacao)
                {
                    // The expanded list is counted for the log and then turned into a list for the
                    // next call.
                    IEnumerable<int?> listAreaIds = ReceptorService.GetAreaRecursivoDB(dbContext, area);

                    IntegradorLog.Write("WS Autorizacoes Atualizando Receptor (" + listAreaIds.Count() + ") area " + area);

                    // Uses the call's default flags, unlike ReceptorSaidaAbrirAreaIds, which
                    // passes two false arguments.
                    contAreasLib = ReceptorService.VeificarReceptorSaidaPrincipalAbertura(listAreaIds.ToList(), dbContext);       //AutorizacaoAcesso / Visitante


                    IntegradorLog.Write("WS Atualizadas " + contAreasLib + " aberturas de porta/receptor");
                }
            }
            catch (Exception e)
            {
                IntegradorLog.Write("WS RecAreaSendoLiberada Exception", e);
            }
        }

        /// <summary>
        /// Returns how many of the given receptor outputs led
        /// VeificarReceptorSaidaPrincipalAbertura to report a result above zero. Ids with no row,
        /// or with ativo false, are skipped. The area list for each output starts with the
        /// expansion of its servidor_id, then adds the expansion of every linked ReceptorSaidaArea
        /// except area -1. For example, with three ids where one is missing, one is inactive and
        /// one yields 2, the result is 1. There is no try block, so exceptions propagate.
        /// </summary>
        public static int ReceptorSaidaAbrirAreaIds(List<int> listReceptorSaidaIds)
        {
            int contReceptorSaidaAbertura = 0;

            IntegradorContext dbContext = new IntegradorContext();

            foreach (int receptorSaida in listReceptorSaidaIds)
            {
                // One query per id, matched on the receptor_saida key.
                ReceptorSaida recSai = dbContext.ReceptorSaida.FirstOrDefault(x => x.receptor_saida == receptorSaida);

                if (recSai == null)
                    continue;
                else
                    if (recSai.ativo == false)
                    continue;

                // Loads every area linked to this output before the per-area expansion below.
                List<ReceptorSaidaArea> listaReceptorSaidaArea = dbContext.ReceptorSaidaArea.Where(x => x.receptor_saida_id == recSai.receptor_saida).ToList();


                // The starting set comes from this output's servidor_id, whatever its linked areas
                // are.
                IEnumerable<int?> listAreaIds = ReceptorService.GetAreaRecursivoDB(dbContext, new List<int>() { recSai.servidor_id });

                foreach (ReceptorSaidaArea recSaiAre in listaReceptorSaidaArea)
                {
                    // An area of -1 is skipped and never expanded.
                    if (recSaiAre.area == -1)
                        continue;

                    // Each linked area gets its own lookup, so an output with n linked areas makes
                    // n + 1 expansion calls.
                    IEnumerable<int?> listAreaFilhosIds = ReceptorService.GetAreaRecursivoDB(dbContext, new List<int>() { recSaiAre.area });

                    // Every non-null id the lookup yields is added, including all child areas.
                    if (listAreaFilhosIds?.Any(x => x != null) == true)
                        listAreaIds = listAreaIds.Concat(listAreaFilhosIds.Where(x => x != null));
                }

                // Concat only builds a chain until this ToList materialises it. The output is
                // counted once, however large the returned value is.
                if (ReceptorService.VeificarReceptorSaidaPrincipalAbertura(listAreaIds.ToList(), dbContext, false, false) > 0)
                {
                    IntegradorLog.Write("WS VeificarReceptorSaidaPrincipalAbertura (ReceptorSaidaAbrirAreaIds) " + receptorSaida);
                    contReceptorSaidaAbertura++;
                }
            }

            // Counts outputs, not areas or openings.
            return contReceptorSaidaAbertura;
        }

        /// <summary>
        /// Marca os destinos de visitante como sincronizados
        /// </summary>
        /// <param name="listaVisitanteDestinoSincSemVisitanteIdLocal"></param>
        /// <param name="dataUltimasUnidades"></param>
        public static void SalvarDestinosSincronismo(List<int?> listaVisitanteDestinoSincSemVisitanteIdLocal, string dataUltimasUnidades)
        {
            // Matched on id_local, with only the sincronizado flag set. There is no try block, so
            // a failure propagates and leaves executarAS untouched.
            IntegradorContext dbContext = new IntegradorContext();

            foreach (int? visitanteDestinoId in listaVisitanteDestinoSincSemVisitanteIdLocal)
            {
                // The element is int?, so a null id simply matches no row and is logged as
                // missing.
                VisitanteDestino visitanteDestino = dbContext.VisitanteDestino.FirstOrDefault(x => x.id_local == visitanteDestinoId);

                if (visitanteDestino == null)
                {
                    IntegradorLog.Write("WS " + visitanteDestinoId + "  // SalvarDestinosSincronismo visitanteDestino == null ");
                    continue;
                }

                visitanteDestino.sincronizado = true;

                dbContext.VisitanteDestino.AddOrUpdate(visitanteDestino);
            }

            // One save for every flagged destination.
            dbContext.SaveChanges();
            // Set only after the save has succeeded.
            SincronizacaoController.executarAS = true;
        }

        /// <summary>
        /// For each pair, the Pessoa with id_local equal to id_integrador gets the server key in
        /// pessoa and is flagged sincronizado. After the save, the persons sync mark is set from
        /// dataUltimasPessoas. There is no try block.
        /// </summary>
        public static void SalvarPessoasSincronizados(List<Integrador.Sincronismo.Models.PessoaIds> listaPesIds, string dataUltimasPessoas)
        {
            IntegradorContext dbContext = new IntegradorContext();

            foreach (Integrador.Sincronismo.Models.PessoaIds pesId in listaPesIds)
            {
                // One query per pair. Missing persons are logged and skipped.
                Pessoa bdPes = dbContext.Pessoa.FirstOrDefault(x => x.id_local == pesId.id_integrador);

                if (bdPes == null)
                {
                    IntegradorLog.Write("WS " + pesId.id_integrador + "  // SalvarPessoasSincronizados == null ");
                    continue;
                }

                bdPes.sincronizado = true;
                // After this, AtualizarPessoas can find the row by its server key in pessoa.
                bdPes.pessoa = pesId.sincronizado_servidor;

                dbContext.Pessoa.AddOrUpdate(bdPes);
            }

            // Runs before the mark is written, so a failed save leaves the previous mark in place.
            dbContext.SaveChanges();
            // When parsing fails, dt stays DateTime.MinValue, and that value's text is what gets
            // stored.
            DateTime.TryParse(dataUltimasPessoas, out DateTime dt);
            // Stores the parsed date re-formatted as text by DateTime.ToString, not the string
            // that came in.
            SincronizacaoController.dataTabelaUltimaInsercaoPessoa = dt.ToString();
        }

        /// <summary>
        /// Asynchronous counterpart of AtualizarPessoas. The per-person upserts and the date mark
        /// are the same, except that raw is stored as sent. After the mark is written, it awaits
        /// the facial base check, calls thread7ZerarNaMa and starts a separate thread that sends
        /// mobile persons. The same dbContext is passed to the background task and to that thread.
        /// Exceptions in the upsert part propagate, while failures in the tail are logged.
        /// </summary>
        public static async Task AtualizarPessoasAsync(IEnumerable<Integrador.Sincronismo.Models.Pessoa> listaPesWS, string dtPeWS, string dtVeWS, Dictionary<int, string> listFacialFotosLocal)
        {
            IntegradorContext dbContext = new IntegradorContext();

            // Collects the server ids of linked residents and vehicle owners across all persons.
            List<int?> listaMoradoresProprietariosGeral = new List<int?>();

            foreach (Integrador.Sincronismo.Models.Pessoa perWS in listaPesWS)
            {        //Ato: apenas a pessoa eh populada no envio (WS); Se "apar_" null, sera populada somente no progress db (progress.WSPessoa)

                // Matched on the server key pessoa. A null result means a new local person.
                Pessoa bdPes = dbContext.Pessoa.FirstOrDefault(x => x.pessoa == perWS.pessoa);

                // id_local, foto_atz and dt_insert are kept from the existing row, or become null,
                // true and now for a new one. Every other field comes from the server record.
                Pessoa pesNova = new Pessoa(perWS.pessoa, bdPes?.id_local, perWS.cond, perWS.nome, Util.RemoverAcentos(perWS.nome), perWS.raw, perWS.apar_pessoa, perWS.apar_nome, Util.RemoverAcentos(perWS.apar_nome), perWS.apar_cpf, perWS.apar_fone1, perWS.apar_fone2,
                    perWS.apar_email, perWS.grupo, perWS.tipo, perWS.foto, perWS.ativo, perWS.integrador, perWS.pre_cadastro, perWS.pre_cad_obs, perWS.pre_cad_dt_inicio, perWS.pre_cad_dt_fim, perWS.dt_hora_inclusao_relogio, perWS.dt_hora_update_relogio, perWS.apar_pessoa, perWS.foto_mobile, 
                    bdPes != null ? bdPes.foto_atz : true, bdPes != null ? bdPes.dt_insert : DateTime.Now, DateTime.Now, DateTime.Now, true, perWS.integradora,
                    perWS.senha, perWS.auth_mode, perWS.foto, perWS.foto_alteracao, perWS.foto_atz, perWS.tipo_vaga, perWS.processada, perWS.nao_cadastrar_face, perWS.cnh, perWS.cnh_expiracao);

                dbContext.Pessoa.AddOrUpdate(pesNova);
                
                // Both lists are rebuilt for each person and added to the overall list at the end
                // of the loop.
                List<int?> listaMoradoresPessoas = new List<int?>();
                List<int?> listaMoradoresVeiculos = new List<int?>();

                List<Pessoa> listaMorPessoas = new List<Pessoa>(); List<Veiculo> listaMorVeiculos = new List<Veiculo>();

                // Finds persons linked to this one through apar_pessoa with a single- or
                // titular-resident link type. ToList finishes the query before the loop runs its
                // own queries.
                foreach (PessoaSimples morPes in dbContext.Pessoa.Where(x => x.apar_pessoa == perWS.pessoa && x.apar_pessoa != null &&
                    (x.apar_tipo == (int)Pessoa.AparTipoAssociacao.MoradorPessoaUnico || x.apar_tipo == (int)Pessoa.AparTipoAssociacao.MoradorPessoaTitular))
                    .Select(y => new PessoaSimples { pessoa = y.pessoa, id_local = y.id_local }).ToList())
                {
                    listaMoradoresPessoas.Add(morPes.pessoa);

                    // Reloads the full entity, because the projection above carries only pessoa
                    // and id_local.
                    Pessoa bdPesAp = dbContext.Pessoa.FirstOrDefault(x => x.pessoa != null && x.pessoa == morPes.pessoa);

                    if (bdPesAp == null)
                        continue;

                    listaMorPessoas.Add(bdPesAp);
                }

                // A null or empty vehicle list skips the vehicle-link lookup entirely, leaving the
                // vehicle list empty.
                if (perWS.pesVei?.Count() > 0)
                {
                    foreach (PessoaSimples morVei in dbContext.Pessoa.Where(x => x.apar_pessoa == perWS.pessoa && x.apar_pessoa != null &&
                        (x.apar_tipo == (int)Pessoa.AparTipoAssociacao.Veiculo)).Select(y => new PessoaSimples { pessoa = y.pessoa, id_local = y.id_local }).ToList())
                    {
                        listaMoradoresVeiculos.Add(morVei.pessoa);

                        // The vehicle is found through its pessoa_cadastro, which points to the
                        // linked person's server id.
                        Veiculo bdVeiAp = dbContext.Veiculo.FirstOrDefault(x => x.pessoa_cadastro != null && x.pessoa_cadastro == morVei.pessoa);

                        if (bdVeiAp == null)
                            continue;

                        listaMorVeiculos.Add(bdVeiAp);
                    }
                }

                // Upserts each server resident. Local person and vehicle ids are taken from the
                // lists above and are null when the link isn't there.
                foreach (Integrador.Sincronismo.Models.Morador morWS in perWS.pessoaMoradores)
                {
                    Pessoa pes = listaMorPessoas.FirstOrDefault(y => y.pessoa == morWS.pessoa);
                    Veiculo veic = listaMorVeiculos.FirstOrDefault(y => y.veiculo == morWS.veiculo);

                    // Matched on the server morador key, to decide which local fields to keep.
                    Morador morador = dbContext.Morador.FirstOrDefault(x => x.morador == morWS.morador);
                    
                    // cond must have a value, because .Value on a null throws and ends the method.
                    // ativo defaults to true. dt_insert, dt_update, sincronizado and origem are
                    // kept from an existing row; a new one gets now, now, true and "WEB".
                    Morador morNova = new Morador(morWS.morador, morWS.cond.Value, morWS.pessoa, pes?.id_local, morWS.veiculo, veic?.id_local, morWS.unidade, morWS.tipo, morWS.ativo.HasValue ? morWS.ativo.Value : true,
                            morador != null ? morador.dt_insert : DateTime.Now, morador != null ? morador.dt_update : DateTime.Now, morador != null ? morador.sincronizado : true,
                            morador != null ? morador.origem : "WEB", morWS.origem_pessoa, morador?.pessoa_exclusao, morWS.ordem_telefone);

                    dbContext.Morador.AddOrUpdate(morNova);
                }


                List<Veiculo> listVeiculosDB = dbContext.Veiculo.Where(x => listaMoradoresVeiculos.Contains(x.pessoa_cadastro)).ToList();

                foreach (Integrador.Sincronismo.Models.Veiculo veicWS in perWS.pesVei)
                {
                    // DefaultIfEmpty().First() gives null when no vehicle matches, in the same way
                    // as FirstOrDefault.
                    Veiculo veicDB = listVeiculosDB.Where(x => x.veiculo == veicWS.veiculo).DefaultIfEmpty().First();

                    // This query reads the database, so residents added above for this person but
                    // not yet saved aren't found, and their local owner id stays null.
                    Morador morador = dbContext.Morador.FirstOrDefault(y => y.morador == veicWS.proprietario);

                    // Server fields are combined with the kept local timestamps, sincronizado,
                    // origem and pessoa_cadastro. A new vehicle gets now, true, "WEB" and null.
                    Veiculo veicNovo = new Veiculo(veicWS.veiculo, veicWS.cond.Value, veicWS.tipo,
                        veicWS?.proprietario, morador?.id_local, veicWS.marca, veicWS.modelo, veicWS.cor, veicWS.foto, veicWS.placa, veicWS.ativo,
                        veicDB != null ? veicDB.dt_insert : DateTime.Now, veicDB != null ? veicDB.dt_update : DateTime.Now, veicDB != null ? veicDB.sincronizado : true,
                        veicDB != null ? veicDB.origem : "WEB", veicDB != null ? veicDB.pessoa_cadastro : null);
                    
                    dbContext.Veiculo.AddOrUpdate(veicNovo);
                }

                // Saves once per person, so persons processed before a later exception remain
                // stored.
                dbContext.SaveChanges();

                listaMoradoresProprietariosGeral.AddRange(listaMoradoresPessoas); listaMoradoresProprietariosGeral.AddRange(listaMoradoresVeiculos);
            }
            
            List<Morador> listaMorProprietarios = dbContext.Morador.Where(x => listaMoradoresProprietariosGeral.Contains(x.pessoa_cadastro)).ToList();

            // A null date falls back to the fixed string. An unparseable one leaves
            // DateTime.MinValue.
            DateTime.TryParse(dtPeWS ?? "2018-01-01 ", out DateTime dt);
            DateTime.TryParse(dtVeWS ?? "2018-01-01 ", out DateTime dt2);


            // The later of the persons and vehicles marks wins, so the next sync starts from
            // whichever table got furthest.
            if (dt < dt2)
                dt = dt2;

            // Written after all per-person saves and before the facial step, so a failure in that
            // step does not undo the mark.
            SincronizacaoController.dataTabelaUltimaInsercaoPessoa = dt.ToString();

            #region thread 5
            try
            {
                // Waits for the facial base check to finish before thread7ZerarNaMa and the mobile
                // send.
                await VerificarBaixarBaseDadosAsync(listFacialFotosLocal, dbContext);

                // Any exception from thread7ZerarNaMa is discarded, so it never stops the mobile
                // send.
                try
                { SincronizacaoController.thread7ZerarNaMa(true); }
                catch
                { }
                
                // The new thread isn't joined, so this method returns while the send may still be
                // running on the shared context.
                Thread threadEnviarPessoasMobileWeb = new Thread(() => IntegradorHTTP.APIIntegra.EnviarPessoasMobile(false, dbContext));
                threadEnviarPessoasMobileWeb.Start();
            }
            catch (Exception e)
            {
                IntegradorLog.Write("Exception AtualizarPessoasAsync => Tentativa Baixar base de Dados Facial. ", e);
            }
            #endregion
        }

        /// <summary>
        /// Atualiza pessoas, moradores e veiculos
        /// </summary>
        /// <param name="listaPesWS"></param>
        /// <param name="dtPeWS"></param>
        /// <param name="dtVeWS"></param>
        public static void AtualizarPessoas(IEnumerable<Integrador.Sincronismo.Models.Pessoa> listaPesWS, string dtPeWS, string dtVeWS)
        {
            // The per-person flow is the same as in AtualizarPessoasAsync. The differences are
            // that raw is normalised before storing and that the facial download, thread7ZerarNaMa
            // and mobile send don't run. Nothing here catches exceptions.
            IntegradorContext dbContext = new IntegradorContext();

            List<int?> listaMoradoresProprietariosGeral = new List<int?>();

            foreach (Integrador.Sincronismo.Models.Pessoa perWS in listaPesWS)
            {        //Ato: apenas a pessoa eh populada no envio (WS); Se "apar_" null, sera populada somente no progress db (progress.WSPessoa)

                // raw is computed here and passed to the Pessoa constructor below.
                string numerico = Util.EntendeNumericoNulo(perWS.raw, 14);

                // Keeps the server value when the helper returns an empty string, so raw is never
                // blanked by a non-numeric value.
                string raw = numerico != "" ? numerico : perWS.raw;

                // Matched on the server key pessoa to keep id_local, foto_atz and dt_insert.
                Pessoa bdPes = dbContext.Pessoa.FirstOrDefault(x => x.pessoa == perWS.pessoa);

                Pessoa pesNova = new Pessoa(perWS.pessoa, bdPes?.id_local, perWS.cond, perWS.nome, Util.RemoverAcentos(perWS.nome), raw, perWS.apar_pessoa, perWS.apar_nome, Util.RemoverAcentos(perWS.apar_nome), perWS.apar_cpf, perWS.apar_fone1, perWS.apar_fone2,
                    perWS.apar_email, perWS.grupo, perWS.tipo, perWS.foto, perWS.ativo, perWS.integrador, perWS.pre_cadastro, perWS.pre_cad_obs, perWS.pre_cad_dt_inicio, perWS.pre_cad_dt_fim, perWS.dt_hora_inclusao_relogio, perWS.dt_hora_update_relogio, perWS.apar_pessoa, perWS.foto_mobile,
                    bdPes != null ? bdPes.foto_atz : true, bdPes != null ? bdPes.dt_insert : DateTime.Now, DateTime.Now, DateTime.Now, true, perWS.integradora,
                    perWS.senha, perWS.auth_mode, perWS.foto, perWS.foto_alteracao, perWS.foto_atz, perWS.tipo_vaga, perWS.processada, perWS.nao_cadastrar_face, perWS.cnh, perWS.cnh_expiracao);

                dbContext.Pessoa.AddOrUpdate(pesNova);
                
                List<int?> listaMoradoresPessoas = new List<int?>();
                List<int?> listaMoradoresVeiculos = new List<int?>();

                List<Pessoa> listaMorPessoas = new List<Pessoa>(); List<Veiculo> listaMorVeiculos = new List<Veiculo>();

                // Same resident-link query as the async version, materialised before the loop
                // issues its own queries.
                foreach (PessoaSimples morPes in dbContext.Pessoa.Where(x => x.apar_pessoa == perWS.pessoa && x.apar_pessoa != null &&
                    (x.apar_tipo == (int)Pessoa.AparTipoAssociacao.MoradorPessoaUnico || x.apar_tipo == (int)Pessoa.AparTipoAssociacao.MoradorPessoaTitular))
                    .Select(y => new PessoaSimples { pessoa = y.pessoa, id_local = y.id_local }).ToList())
                {
                    listaMoradoresPessoas.Add(morPes.pessoa);

                    Pessoa bdPesAp = dbContext.Pessoa.FirstOrDefault(x => x.pessoa != null && x.pessoa == morPes.pessoa);

                    if (bdPesAp == null)
                        continue;

                    listaMorPessoas.Add(bdPesAp);
                }

                // A null or empty vehicle list skips this lookup.
                if (perWS.pesVei?.Count() > 0)
                {
                    foreach (PessoaSimples morVei in dbContext.Pessoa.Where(x => x.apar_pessoa == perWS.pessoa && x.apar_pessoa != null &&
                        (x.apar_tipo == (int)Pessoa.AparTipoAssociacao.Veiculo)).Select(y => new PessoaSimples { pessoa = y.pessoa, id_local = y.id_local }).ToList())
                    {
                        listaMoradoresVeiculos.Add(morVei.pessoa);
                        
                        Veiculo bdVeiAp = dbContext.Veiculo.FirstOrDefault(x => x.pessoa_cadastro != null && x.pessoa_cadastro == morVei.pessoa);

                        if (bdVeiAp == null)
                            continue;

                        listaMorVeiculos.Add(bdVeiAp);
                    }
                }

                // cond must have a value for each resident, as .Value throws on null.
                foreach (Integrador.Sincronismo.Models.Morador morWS in perWS.pessoaMoradores)
                {
                    Pessoa pes = listaMorPessoas.FirstOrDefault(y => y.pessoa == morWS.pessoa);
                    Veiculo veic = listaMorVeiculos.FirstOrDefault(y => y.veiculo == morWS.veiculo);

                    Morador morador = dbContext.Morador.FirstOrDefault(x => x.morador == morWS.morador);

                    Morador morNova = new Morador(morWS.morador, morWS.cond.Value, morWS.pessoa, pes?.id_local, morWS.veiculo, veic?.id_local, morWS.unidade, morWS.tipo, morWS.ativo.HasValue ? morWS.ativo.Value : true,
                      morador != null ? morador.dt_insert : DateTime.Now, morador != null ? morador.dt_update : DateTime.Now, morador != null ? morador.sincronizado : true,
                      morador != null ? morador.origem : "WEB", morWS.origem_pessoa, morador?.pessoa_exclusao, morWS.ordem_telefone);

                    dbContext.Morador.AddOrUpdate(morNova);
                }

                // Limited to vehicles registered by this person's linked vehicle persons.
                List<Veiculo> listVeiculosDB = dbContext.Veiculo.Where(x => listaMoradoresVeiculos.Contains(x.pessoa_cadastro)).ToList();

                foreach (Integrador.Sincronismo.Models.Veiculo veicWS in perWS.pesVei)
                {
                    Veiculo veicDB = listVeiculosDB.Where(x => x.veiculo == veicWS.veiculo).DefaultIfEmpty().First();

                    // Reads saved rows only, so residents added in this pass give a null local
                    // owner.
                    Morador morador = dbContext.Morador.FirstOrDefault(y => y.morador == veicWS.proprietario);

                    Veiculo veicNovo = new Veiculo(veicWS.veiculo, veicWS.cond.Value, veicWS.tipo,
                        veicWS?.proprietario, morador?.id_local, veicWS.marca, veicWS.modelo, veicWS.cor, veicWS.foto, veicWS.placa, veicWS.ativo,
                        veicDB != null ? veicDB.dt_insert : DateTime.Now, veicDB != null ? veicDB.dt_update : DateTime.Now, veicDB != null ? veicDB.sincronizado : true,
                        veicDB != null ? veicDB.origem : "WEB", veicDB != null ? veicDB.pessoa_cadastro : null);

                    dbContext.Veiculo.AddOrUpdate(veicNovo);
                }

                // One save per person, with the same partial-progress behaviour as the async
                // version.
                dbContext.SaveChanges();

                listaMoradoresProprietariosGeral.AddRange(listaMoradoresPessoas); listaMoradoresProprietariosGeral.AddRange(listaMoradoresVeiculos);
            }

            List<Morador> listaMorProprietarios = dbContext.Morador.Where(x => listaMoradoresProprietariosGeral.Contains(x.pessoa_cadastro)).ToList();

            // Same fallback and "later mark wins" rule as in AtualizarPessoasAsync.
            DateTime.TryParse(dtPeWS ?? "2018-01-01 ", out DateTime dt);
            DateTime.TryParse(dtVeWS ?? "2018-01-01 ", out DateTime dt2);
            
            if (dt < dt2)
                dt = dt2;

            SincronizacaoController.dataTabelaUltimaInsercaoPessoa = dt.ToString();
        }

        /// <summary>
        /// For each pair, the Area whose id_local equals id_integrador has its current area value
        /// moved to area_antiga, and the server id written to area. This happens only while
        /// area_antiga is still empty, so repeated calls don't overwrite the saved old value. For
        /// example, area 15 with server id 300 becomes area_antiga 15 and area 300. Each area is
        /// saved separately, and there is no try block.
        /// </summary>
        public static void SalvarAreasSincronizados(List<Integrador.Sincronismo.Models.AreaIds> listaAreaIds, string strDateTimeEnvio)
        {
            IntegradorContext dbContext = new IntegradorContext();

            foreach (Integrador.Sincronismo.Models.AreaIds areaIds in listaAreaIds)
            {
                Area areaBd = dbContext.Area.FirstOrDefault(x => x.id_local == areaIds.id_integrador);

                if (areaBd == null)
                {
                    IntegradorLog.Write("SincronizacaoDados => SalvarAreasSincronizados areaBd == null ");
                    continue;
                }

                // Once area_antiga is set, later pairs for the same row are ignored.
                if (!areaBd.area_antiga.HasValue)
                {
                    areaBd.area_antiga = areaBd.area;
                    areaBd.area = areaIds.sincronizado_servidor;
                    dbContext.Area.AddOrUpdate(areaBd);
                }
                

                // Inside the loop, so every area is stored as soon as it is handled, and earlier
                // ones survive a later failure.
                dbContext.SaveChanges();
            }
        }

        /// <summary>
        /// Applies server areas to the local table. An existing area is never refreshed with server
        /// values: it is left alone when the server says active, and removed when inactive. An area
        /// not stored locally is inserted whatever its active flag, so an inactive new area is
        /// added with ativo false. A null parent becomes the guidDefault config value. After the
        /// save, AtualizarAreaMoradores always runs, and the areas mark is set from dtArWS.
        /// </summary>
        public static void AtualizarAreas(IEnumerable<Integrador.Sincronismo.Models.Area> listaArea, string dtArWS)
        {
            bool sincronizouAreas = false; 

            IntegradorContext dbContext = new IntegradorContext();

            // Loads all local areas once, so the per-record match below happens in memory.
            List<Area> listaDBArea = dbContext.Area.ToList();

            foreach (Integrador.Sincronismo.Models.Area areaWS in listaArea)
            {
                // Matched on the area key. The result is null when the area isn't stored locally.
                Area areaDB = listaDBArea.Where(aDB => aDB.area == areaWS.area).DefaultIfEmpty().First();

                if (areaDB != null)
                {
                    // The area is tracked, so this parent fill-in is saved even when the area is
                    // then skipped as active.
                    if (areaDB.area_pai == null)
                        areaDB.area_pai = Utilities.getConfig("guidDefault").valor;

                    // ativo is cast from a nullable, so a record without a value throws here and
                    // nothing in the batch is saved.
                    if ((bool)areaWS.ativo)
                        continue;

                    // A local area that the server marks inactive is deleted, not deactivated.
                    dbContext.Area.Remove(areaDB);

                    sincronizouAreas = true;
                    continue;
                }

                // Changes the incoming server object so the default parent reaches the
                // constructor.
                if (areaWS.area_pai == null)
                    areaWS.area_pai = Utilities.getConfig("guidDefault").valor;

                // The ternary yields the same value as the cast, so a new area's ativo mirrors the
                // server's.
                Area areaNova = new Area(areaWS.area, areaWS.area_pai, areaWS.nome, areaWS.obs, areaWS.unidade, areaWS.tipo, (bool)areaWS.ativo ? true : false);
                
                dbContext.Area.AddOrUpdate(areaNova);

                sincronizouAreas = true;
            }

            // Inserts and removals are written in one save before the follow-up steps.
            dbContext.SaveChanges();

            // thread7ZerarNaMa runs only when something was inserted or removed, and its
            // exceptions are discarded.
            if (sincronizouAreas)
            {
                try
                { SincronizacaoController.thread7ZerarNaMa(true); }
                catch
                { }
            }

            AtualizarAreaMoradores();  // feito antes do primeiro envio//thread 12

            // Stored as the raw string received, without the parsing that the persons mark goes
            // through.
            SincronizacaoController.dataTabelaUltimaInsercaoArea = dtArWS;        //decide executar thread7 - enviar Unidades
        }
        
        /// <summary>
        /// Area Recursivo
        /// </summary>
        public static void AtualizarAreaMoradores()   // feito antes do primeiro envio//thread 12
        {
            // Rebuilds AreaMorador rows from scratch for every resident with a unit. The
            // resident's unit area is run through Utilities.ListarAreas against the full area
            // table, and each resulting area gets an AreaMorador (area, unit, resident id as text)
            // that is upserted. Residents with no unit, and results without an area, are logged
            // and skipped. One save at the end.
            IntegradorContext dbContext = new IntegradorContext();

            List<int?> listaAreaMoradores = new List<int?>();

            // The area table is loaded once and reused for every resident.
            List<Area> listDBArea = dbContext.Area.ToList();

            IntegradorLog.WriteFile("SC 11.1 - (AreaMoradores) - Inicio Processamento => Listando Areas...");

            foreach (var conteQR in Utilities.ListarAreas(listDBArea))
                listaAreaMoradores.Add(conteQR.area);

            IntegradorLog.WriteFile("SC 11.2 - (AreaMoradores) - Inicio Processamento => Listando Moradores por Area...");

            // Streams the resident table directly rather than materialising it first.
            foreach (var conteQR in dbContext.Morador ?? null)
            {
                // The resident's server id is stored as text in AreaMorador.
                string strMor = conteQR.morador.ToString();
                int? uni = conteQR.unidade; 

                // A resident without a unit can't be placed in any area.
                if (uni == null)
                {
                    IntegradorLog.WriteFile("SC 11.3 - (AreaMoradores) - Processamento => Unidade null");
                    continue;
                }
                
                // Only the resident's unit area is passed in, as a one-element list, or an empty
                // one when the unit isn't an area.
                foreach (AreaMorador are in Utilities.ListarAreas(listDBArea?.Where(aDB => aDB.area == uni)?.ToList())??null)
                {
                    // Null items and items with no area are skipped before the int cast below,
                    // which would throw on a null area.
                    if (are == null)
                        continue;
                    else if (are?.area == null)
                    {
                        IntegradorLog.WriteFile("SC 11.4 - (AreaMoradores) - Processamento Sem Area => are.area == null");
                        continue;
                    }

                    // Built with the area found, the unit and the resident id as text.
                    AreaMorador areNova = new AreaMorador((int)are.area, uni, strMor);

                    // Inserted or replaced according to the AreaMorador key.
                    dbContext.AreaMorador.AddOrUpdate(areNova);

                    IntegradorLog.WriteFile("SC 11.4 - (AreaMoradores) - Processamento Novo DB => id " + areNova.area_morador);
                }
            }
            
            IntegradorLog.WriteFile("SC 11.0.1 - (AreaMoradores) - Executa Atualização Area Moradores DB");

            // All AreaMorador upserts for every resident are written in this single save.
            dbContext.SaveChanges();
            
            IntegradorLog.WriteFile("SC 11.0.2 - (AreaMoradores) - Salvando Atualização de Dados de Moradores por Areas");
        }

        /// <summary>
        /// For each pair, the UnidadeOcupante with id_local equal to id_integrador gets the server
        /// key in unidade_ocupante. No sincronizado flag is set, missing rows are logged, there is
        /// one save, and there is no try block.
        /// </summary>
        public static void SalvarUnidadeOcupantesSincronizados(List<Integrador.Sincronismo.Models.UnidadeOcupanteIds> unidadesOcupantesIds)
        {
            IntegradorContext dbContext = new IntegradorContext();

            foreach (Integrador.Sincronismo.Models.UnidadeOcupanteIds unidadeOcupantesId in unidadesOcupantesIds)
            {
                // One query per pair, matched on the local id.
                UnidadeOcupante unidadeOcupantesDB = dbContext.UnidadeOcupante.FirstOrDefault(x => x.id_local == unidadeOcupantesId.id_integrador);

                if (unidadeOcupantesDB == null)
                {
                    IntegradorLog.Write("WS _ " + unidadeOcupantesId + "  // SalvarUnidadeOcupantesSincronizados Id_integrador == null : " + unidadeOcupantesId.id_integrador + " || sin_serve : " + unidadeOcupantesId.sincronizado_servidor);
                    continue;
                }

                unidadeOcupantesDB.unidade_ocupante = unidadeOcupantesId.sincronizado_servidor;
                dbContext.UnidadeOcupante.AddOrUpdate(unidadeOcupantesDB);
            }

            // A failure here propagates, and none of the pairs is stored.
            dbContext.SaveChanges();
        }

        /// <summary>
        /// Atualiza UnidadesOcupante(unidade ocupada por pessoa)
        /// </summary>
        /// <param name="listaUnidadeOcupanteWS">unidade ocupada por pessoa</param>        
        public static void AtualizarUnidadesOcupante(IEnumerable<Integrador.Sincronismo.Models.UnidadeOcupante> listaUnidadeOcupanteWS, string dtUoWS, string dtPeWS)
        {
            // Hold the server ids of every resident and visitor occupant, used by the destination
            // cleanup below.
            List<int?> listaUnidadeOcupanteMoradores = new List<int?>();
            List<int?> listaUnidadeOcupanteVisitantes = new List<int?>();

            DateTime.TryParse(dtUoWS ?? "2018-01-01 ", out DateTime dtUo);
            
            try
            {
                // Created inside the try so that a connection failure also takes the early-return
                // path.
                IntegradorContext dbContext = new IntegradorContext();

                // Loaded once as id pairs, so each occupant's local id is resolved in memory.
                var listaMoradoresIdLocal = dbContext.Morador.Select(h => new { id_local = h.id_local, morador = h.morador }).ToArray();

                var listaVisitantesIdLocal = dbContext.Visitante.Select(h => new { id_local = h.id_local, visitante = h.visitante }).ToArray();

                foreach (var unidadeOcupanteWS in listaUnidadeOcupanteWS)   //Inserir ou Atualizar UnidadeOcupante
                {
                    UnidadeOcupante unidadeOcupanteDB = dbContext.UnidadeOcupante.FirstOrDefault(x => x.unidade_ocupante == unidadeOcupanteWS.unidade_ocupante);

                    // The (int?) cast makes FirstOrDefault return null rather than 0 when the
                    // occupant isn't stored locally. The final argument is always true.
                    UnidadeOcupante unidadeOcupanteNovo = new UnidadeOcupante (unidadeOcupanteWS.unidade_ocupante,unidadeOcupanteWS.unidade, unidadeOcupanteWS.ocupante,
                        listaMoradoresIdLocal.Where(x => x.morador == unidadeOcupanteWS.ocupante).Select(x => (int?)x.id_local).FirstOrDefault(),
                        unidadeOcupanteWS.ocupante_visitante,
                        listaVisitantesIdLocal.Where(x => x.visitante == unidadeOcupanteWS.ocupante_visitante).Select(x => (int?)x.id_local).FirstOrDefault(),

                        unidadeOcupanteWS.dt_ocupacao, unidadeOcupanteWS.dt_liberacao, unidadeOcupanteWS.dt_hora, unidadeOcupanteWS.dt_update, true);

                    // Inserted or replaced according to the UnidadeOcupante key.
                    dbContext.UnidadeOcupante.AddOrUpdate(unidadeOcupanteNovo);

                }

                // All upserts are written here, before the occupant ids are read back.
                dbContext.SaveChanges();

                
                // Reads the whole table after the save, not just this batch. Null and 0 mean "no
                // occupant" and are left out.
                foreach (var conteQR in from u in dbContext.UnidadeOcupante where u.ocupante != null && u.ocupante != 0 select u.ocupante)
                    listaUnidadeOcupanteMoradores.Add(conteQR);

                // Same rule for visitor occupants.
                foreach (var conteQR in from u in dbContext.UnidadeOcupante where u.ocupante_visitante != null && u.ocupante_visitante != 0 select u.ocupante_visitante)
                    listaUnidadeOcupanteVisitantes.Add(conteQR);
            }
            catch (Exception e)
            {
                // A failure here returns before the cleanup and before the sync marks advance,
                // so the rows are fetched again on the next run.
                IntegradorLog.WriteFile("_1 Exception" + e.Message + " .... " + e.InnerException?.Message);
                return;
            }

            try
            {
                // The residents and visitors passes each have their own try, so a failure in one
                // doesn't stop the other.
                ApagarDestinosMoradorWeb(listaUnidadeOcupanteMoradores, dtPeWS);
            }
            catch (Exception e)
            {
                IntegradorLog.WriteFile("_2 Exception" + e.Message + " .... " + e.InnerException?.Message);
            }

            try
            {
                // Visitor mode, with the visitor occupant ids collected above.
                ApagarDestinosMoradorWeb(listaUnidadeOcupanteVisitantes, dtPeWS, true);
            }
            catch (Exception e)
            {
                IntegradorLog.WriteFile("_3 Exception" + e.Message + " .... " + e.InnerException?.Message);
            }


            // The sync marks are advanced even when the destination cleanup above failed.
            SincronizacaoController.dataTabelaUltimaInsercaoUandcupa = dtUoWS;

            // A null date gives the fixed fallback. An unparseable one gives DateTime.MinValue,
            // whose text is what gets stored.
            DateTime.TryParse(dtPeWS ?? "2018-01-01", out DateTime dtPe);

            SincronizacaoController.dataTabelaUltimaInsercaoPessoa = dtPe.ToString();
        }

        /// <summary>
        /// Deletes VisitanteDestino rows that point at one of the given ids through
        /// destino_morador, have no autorizado_por, and have no prestador, comercio or outros
        /// destination. In the default mode, only destinations whose dt_inicio is later than now
        /// are deleted. With comVisitante, the visitor must also be an occupant whose row's dt_hora
        /// is after dtPe and who has no dt_liberacao. An empty or null list returns at once. There
        /// is one save, and the number of rows affected is logged.
        /// </summary>
        public static void ApagarDestinosMoradorWeb(List<int?> listaUnidadeOcupanteMoradores, string dtPe, bool comVisitante = false)
        {
            // Without ids, the Contains filters below could match nothing, so the method returns
            // before running any query.
            if (listaUnidadeOcupanteMoradores == null || listaUnidadeOcupanteMoradores.Count == 0) 
            {

                IntegradorLog.Write("WS _ listaUnidadeOcupanteMoradores == null || listaUnidadeOcupanteMoradores.Count == 0 retornar");
                return;
            }
            
            IntegradorContext dbContext = new IntegradorContext();
            // local and lol only build log text. In residents mode, local starts with "12".
            List<VisitanteDestino> listVisitanteDestino = null; string local = "", lol = "";
            
            // The parsed dtPe is only used in visitor mode, as the lower bound on dt_hora.
            DateTime.TryParse(dtPe ?? "2018-01-01", out DateTime dt);
            
            #region excluir destino morador nao usado
            if (comVisitante)
            {
                // Visitors counted as still present are those whose occupation row is newer than
                // dt and has no dt_liberacao.
                List<int?> listVisitanteID = dbContext.UnidadeOcupante.Where(x => x.ocupante_visitante != null && x.dt_hora > dt
                  && x.dt_liberacao == null).Select(y => (int?)y.ocupante_visitante).ToList();

                //Sincronismo buscar visitante que estão em unidade ocupante
                listVisitanteDestino = dbContext.VisitanteDestino.Where(x => 
                    x.autorizado_por == null
                    && x.destino_prestador == null
                    && x.destino_comercio == null
                    && x.destino_outros == null
                    && listaUnidadeOcupanteMoradores.Contains(x.destino_morador)
                    && listVisitanteID.Contains(x.visitante)   //visitante de destino para morador cadastrada em unidade_ocupante, diferente de autorizado
)
                          .ToList();
            }
            else
            {
                local = "12";
                // In residents mode, only destinations that start in the future are candidates.
                listVisitanteDestino = dbContext.VisitanteDestino.Where(x => 
                    x.autorizado_por == null
                    && x.destino_prestador == null
                    && x.destino_comercio == null
                    && x.destino_outros == null
                                            
                    && x.dt_inicio > DateTime.Now
                    && listaUnidadeOcupanteMoradores.Contains(x.destino_morador)).ToList();
            }
            #endregion

            // Nothing matched, so nothing is deleted and no save runs.
            if (listVisitanteDestino == null || listVisitanteDestino.Count <= 0)
            {
                IntegradorLog.Write("WS _ listVisitanteDestino == null || listVisitanteDestino.Count <= 0 retornar");
                return;
            }

            foreach (VisitanteDestino visitanteDestino in listVisitanteDestino)
            {
                // Marked for deletion here. Rows are only removed by the save below.
                dbContext.VisitanteDestino.Remove(visitanteDestino);

                local += ", " + visitanteDestino.visitante_destino + "//////" + visitanteDestino?.visitante + "/" + visitanteDestino?.visitante_id_local + "////" +
                       visitanteDestino?.destino_morador + " - " + !(listaUnidadeOcupanteMoradores.Contains(visitanteDestino.destino_morador)) + " - " + listaUnidadeOcupanteMoradores.Count
                       + " - " + (visitanteDestino.dt_inicio != null) + (visitanteDestino.dt_inicio > DateTime.Now) + " - " + (visitanteDestino.autorizado_por?.ToString() ?? "") + " - " + visitanteDestino.destino_codigo +
                        visitanteDestino.finalizada + " - " + visitanteDestino.destino_unidade + visitanteDestino.destino_nome;
            }

            // SaveChanges returns the number of rows it wrote, which is logged against the number
            // of candidates.
            lol = dbContext.SaveChanges() + " de " + listVisitanteDestino.Count + " Liberação(ões) finalizadas "; 

            IntegradorLog.Write("WS _ Unidade Ocupante deletando Visitante Destino comVisitante // " + comVisitante + " _ " + local + " _ " + lol );
        }

        /// <summary>
        /// Salva lista de nova liberacao
        /// </summary>
        /// <param name="visitanteDestinosByteArray"></param>
        public static void VisitanteDestinoSincronizados(List<Integrador.Sincronismo.Models.VisitanteDestinoIds> visitanteDestinosByteArray)
        {
            try
            {
                // Everything, including creating the context, runs inside the try, so any failure
                // goes to the logging catch.
                IntegradorContext dbContext = new IntegradorContext();

                foreach (Integrador.Sincronismo.Models.VisitanteDestinoIds visitanteDestinoIds in visitanteDestinosByteArray)
                {
                    // Matched on the local id sent back by the server.
                    VisitanteDestino visDest = dbContext.VisitanteDestino.FirstOrDefault(x => x.id_local == visitanteDestinoIds.id_integrador);

                    if (visDest == null)
                    {
                        IntegradorLog.Write("WS ------ _ visDest == null   // SalvarDestinosSincronismo visitanteDestino == null " + visitanteDestinoIds.id_integrador);
                        continue;
                    }

                    // Stores the server key and marks the destination sincronizado.
                    visDest.visitante_destino = visitanteDestinoIds.sincronizado_servidor;
                    visDest.sincronizado = true;

                    dbContext.VisitanteDestino.AddOrUpdate(visDest);
                }

                // One save for the batch. executarAS is only set when this save succeeds.
                dbContext.SaveChanges();

                SincronizacaoController.executarAS = true;
            }
            catch (Exception e)
            {
                // Logs every pair received, since none of them was saved.
                IntegradorLog.Write("WS Exception Salvar VisitanteDestinoSincronizados.FirstOrDefault(x => x.id_local == visitanteDestino.id_integrador) ", e);

                foreach (Integrador.Sincronismo.Models.VisitanteDestinoIds visitanteDestinoIds in visitanteDestinosByteArray)
                    IntegradorLog.Write("WS ------ _" + visitanteDestinoIds.id_integrador + " _ " + visitanteDestinoIds.sincronizado_servidor);
            }
        }

        /// <summary>
        /// Runs DispositivoModulo.VerificarBaixarBaseDados on a thread-pool thread, so
        /// AtualizarPessoasAsync can await it without blocking the calling thread. The caller's
        /// context is passed through, not a new one.
        /// </summary>
        static async Task VerificarBaixarBaseDadosAsync(Dictionary<int, string> listFacialFotosLocal, IntegradorContext dbContext)
        {
            await Task.Factory.StartNew(() => DispositivoModulo.VerificarBaixarBaseDados(listFacialFotosLocal, dbContext));

        }
    }
}
