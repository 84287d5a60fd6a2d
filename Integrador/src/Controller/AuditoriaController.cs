/*
 * Audits one access-control module by comparing the credentials the database expects on it with
 * the credentials read from the device, then writes a text report and can apply the differences.
 * Auditar runs the whole pass on a background task: it builds the system list, reads the device
 * through GetDispFromDevice, and derives what to write with GetListEscrita and what to remove with
 * GetDispOrfao. It then writes the report with EscreverRelatorioAuditoria and, unless it is
 * simulating, passes both lists to ExecutarEscritaEDelecao. A second group of methods manages
 * pre-registered visitor credentials against a slot limit. That limit is cached in
 * GlobalVariables.Margem_padrao_pre_cadastro, kept in the Parametro table, and recalculated while
 * the static CalculandoLimitePadraoPreCadastro flag is raised. DispositivoAuditoria and
 * DispositivoDevice carry the rows from each side, and the comparison helpers on DispositivoDevice
 * set the matching rules every step relies on.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Migrations;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Integrador.Controller.ControlId;
using Integrador.Controller.Hikvision;
using Integrador.Controller.Intelbras;
using Integrador.Utility;
using MiveMex.Enumeration;
using MiveMex.Model;
using MiveMex.Model.ControlId;
using Support = MiveMex.Support;

namespace Integrador.Controller
{
    using ModuloStatus = MiveMex.Enumeration.ModuloStatus;
    public static partial class AuditoriaController
    {
        static readonly object _lockGetPreCadastro = new object();
        /// <summary>
        /// Raised by GetQtdPreCadastradoSystem while it recalculates the pre-registration limit and
        /// lowered again on success and on error; GerenciarEscritaPreCadastro returns at once while
        /// it is true, so no new pre-registrations are placed during a recalculation.
        /// </summary>
        static bool CalculandoLimitePadraoPreCadastro = false;

        /// <summary>
        /// Returns to the caller immediately because all work happens inside Task.Run. With
        /// simulacao set, the report is still written and the Mip1000 identifier correction still
        /// writes to the database, but nothing is sent to the device and nothing is queued. With
        /// auditarSomentePreCadastro set, both sides are narrowed to pre-registered credentials.
        /// </summary>
        public static void Auditar(MiveMex.DB.Model.Modulo modulo, bool simulacao, bool auditarSomentePreCadastro = false)
        {
            // Fire-and-forget: the caller gets no task to await, so every failure must be handled
            // by the catch below, which only logs it.
            Task.Run(() =>
            {
                try
                {
                    using (var dbContext = new MiveMex.DB.IntegradorDbContext())
                    {
                        Support.LogManager.Add((MiveMex.Model.Modulo.IModulo)null, LogTipo.INFORMACAO, $"Auditoria: Iniciando auditoria do modulo {modulo.nome}", DateTime.Now);
                        // Creates the report folder when it does not exist (and does nothing when
                        // it does), so the WriteAllText call inside EscreverRelatorioAuditoria can
                        // write its file.
                        Directory.CreateDirectory(GlobalVariables.AUDITORIA_PATH);

                        List<DispositivoAuditoria> listDispDb = null;

                        // For a pre-registration audit only pre-registered system credentials are
                        // loaded; otherwise the full expected list for the module is loaded.
                        listDispDb = (auditarSomentePreCadastro ? GetDispPreCadastroFromSytem(modulo) : GetDispFromSystem(modulo));

                        // Several device branches return null (controller not found, empty device
                        // reply); the comparisons below would then fail, and the exception lands
                        // in the catch that logs it.
                        List<DispositivoDevice> listDispMip = GetDispFromDevice(modulo);

                        if (auditarSomentePreCadastro)
                        {
                            // Counts device entries, not distinct people: each credential is one
                            // entry, so a user holding a face and a card adds two. Only entries
                            // whose pre_cadastrado flag is false are counted.
                            var qtdUsuReal = listDispMip
                                .Where(x => x.IsUsuarioNormal())
                                .Count();

                            // The size of the pre-registration system list, logged next to the
                            // device count and the module margin so the log shows how much room is
                            // left.
                            var qtPreCadMod = listDispDb.Count();

                            SalvarLogPreCadastrado((ModuloTipo)modulo.modulo_tipo_id,
                                modulo.ip,
                                LogTipo.INFORMACAO,
                                $"Serão auditados {qtPreCadMod} como pré-cadastrado, no equipamento existe {qtdUsuReal} faciais cadastras para usuarios normais" +
                                $". Margem de registros livres para novos cadastros é de {modulo.pre_cadastro_margem}"
                            );

                            // From this point normal users' credentials are gone from the device
                            // list, so they can neither count as present nor be flagged as orphans
                            // in a pre-registration audit.
                            listDispMip = listDispMip
                                .Where(x => x.IsUsuarioPreCadastrado())
                                .ToList();
                        }

                        // modulo_tipo_id.Value throws when the module has no type; the exception
                        // is caught and logged below.
                        var listCadastro = GetListEscrita(listDispDb, listDispMip, modulo.modulo_tipo_id.Value);

                        // Orphans are active device entries with no matching system entry, or
                        // whose type or serial disagrees with the system; see GetDispOrfao for the
                        // exact rules.
                        var listExclusao = GetDispOrfao(modulo.modulo_tipo_id.Value, listDispDb, listDispMip);

                        EscreverRelatorioAuditoria($@"\{modulo.nome}_{modulo.ip}.txt", listCadastro, listExclusao);

                        if (auditarSomentePreCadastro)
                        {
                            // Counted after the report so the log matches the final lists that
                            // were written to the file.
                            var qtUsuClearParaCadastrar = listCadastro.Count();
                            var qtDispExcluir = listExclusao.Count();

                            SalvarLogPreCadastrado((ModuloTipo)modulo.modulo_tipo_id,
                                modulo.ip,
                                LogTipo.INFORMACAO,
                                $"A auditoria vai escrever {qtUsuClearParaCadastrar} dispositivos pre cadastrados, e vai remover {qtDispExcluir}"
                            );
                        }

                        // Runs before the simulation check and after both lists were built, so it
                        // changes stored identifiers for the next audit but not the decisions
                        // already taken in this one.
                        if (modulo.modulo_tipo_id == (int)ModuloTipo.IntelbrasBiometriaMip1000)
                            AjustarIdentificadorDipositivoMip(listDispDb, listDispMip, modulo.modulo);

                        // Leaving here still disposes the context and runs the finally block, so a
                        // simulation logs completion like a real run.
                        if (simulacao) return;

                        // modulo.modulo is the module id, which ExecutarEscritaEDelecao uses to
                        // reload the module. The system list goes in only for a full audit; a
                        // pre-registration audit passes null.
                        ExecutarEscritaEDelecao(modulo.modulo, listCadastro, listExclusao, (!auditarSomentePreCadastro ? listDispDb : null));
                    }
                }
                catch (Exception ex)
                {
                    // Both message and stack trace go into one log entry tagged with the module
                    // type and IP.
                    Support.LogManager.Add((ModuloTipo)modulo.modulo_tipo_id, modulo.ip, LogTipo.ERRO, "Auditoria lançou um erro: " + ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                }
                finally
                {
                    // Logged on every exit path: success, simulation and failure.
                    Support.LogManager.Add((ModuloTipo)modulo.modulo_tipo_id, modulo.ip, LogTipo.INFORMACAO, "Auditoria concluida finalizada!", DateTime.Now);
                }
            });
        }

        /// <summary>
        /// An orphan is decided per active device entry. Candidate system entries must share its
        /// user id, except for CredIntelbras and CameraIntelbras, which ignore user ids, and must
        /// pass IdentificadorEquals. No candidate flags the whole user for removal. Otherwise an
        /// entry with no type is kept, one whose type is absent from the candidates is removed, and
        /// one whose type needs a serial check is removed when no candidate has its serial. Entries
        /// that pass are skipped with continue.
        /// </summary>
        private static List<DispositivoDevice> GetDispOrfao(int moduloTipoId, List<DispositivoAuditoria> listDispSystem, List<DispositivoDevice> listDispDevice)
        {
            var listDispOrfao = new List<DispositivoDevice>();

            // Card controllers and plate cameras hold credentials keyed by device record rather
            // than by a user id, so for these two types only the identifier and the later type and
            // serial checks take part in the match.
            List<int> lModulosQueNaoUsamUserid = new List<int> { (int)ModuloTipo.CredIntelbras, (int)ModuloTipo.CameraIntelbras };

            // Inactive device entries are never reported as orphans, however they compare with the
            // system.
            foreach(var dispDevice in listDispDevice.Where(x => x.ativo))
            {
                // IdentificadorEquals is called on the device entry, so a device entry without an
                // identifier matches any system identifier, and the match then rests on the user
                // id alone.
                var userComDispositivo = listDispSystem
                    .Where(x => (lModulosQueNaoUsamUserid.Contains(moduloTipoId) || dispDevice.IdUsuarioIgualA(x.user_id))
                    && dispDevice.IdentificadorEquals(x.identificador_equipamento_id))
                    .ToList();

                if(userComDispositivo is null || !userComDispositivo.Any())
                {
                    dispDevice.motivo_exclusao = "Usuário não esta ativo no sistema";
                    // exclui_usuario is what ExecutarEscritaEDelecao tests to delete the user
                    // record and not only one credential; every orphan with a null tipo_id reaches
                    // the list through this branch.
                    dispDevice.exclui_usuario = true;
                }
                else
                {
                    // A bare user record (no credential type) that has a matching system user is
                    // kept; only its credentials are judged.
                    if (!dispDevice.UsuarioComDispositivo()) continue;

                    if (userComDispositivo.Any(dispSystem => dispDevice.TipoDispositivoIgual(dispSystem.tipo_id.Value)))
                    {
                        // Face and fingerprint skip the serial test. Example: device Tag "A1B2"
                        // for user 15 and system Tag "a1b2" for user 15 match case-insensitively
                        // and the entry is kept; if the system only holds "C3D4" the entry becomes
                        // an orphan with the serial reason.
                        if (!dispDevice.TipoValidaSerial() || userComDispositivo.Any(dispSystem => dispDevice.CompararSerialIgual(dispSystem.serial))) continue;

                        dispDevice.motivo_exclusao = "Serial do cartao não é igual ao cadastrado para o usuario";
                    }
                    else
                    {
                        dispDevice.motivo_exclusao = "Dispositivo cadastrado não existe no sistema";
                    }
                }
                // Only the three orphan outcomes reach this line, because every keep path leaves
                // the iteration with continue.
                listDispOrfao.Add(dispDevice);
            }
            return listDispOrfao;
        }

        /// <summary>
        /// Flattens whatever the device reports into one DispositivoDevice per credential; most
        /// branches also add a bare entry (no tipo_id) for users with no credential. A branch
        /// returns null when its controller cannot be obtained or the device reply is null, and
        /// throws when a Hikvision or ControlID module is disconnected. apenasPreCadastrados only
        /// changes the Hikvision branch, and types without a case get an empty list.
        /// </summary>
        public static List<DispositivoDevice> GetDispFromDevice(MiveMex.DB.Model.Modulo modulo, bool? apenasPreCadastrados = false)
        {
            switch ((ModuloTipo?)modulo.modulo_tipo_id)
            {
                case ModuloTipo.IntelbrasBiometriaMip1000:
                    // This empty instance is replaced by the result of LerDispositivos below.
                    var dispositivosDentroDoMip = new MiveMex.Controller.Intelbras.IntelbrasMip1000Controller.RelacaoDeDadosCadastrado();

                    var mip1000 = ModuloController.GetIntelbrasMip1000Controller(modulo.ip, modulo.porta.ToString());
                    if (mip1000 == null) return null;

                    // A manual-reset handle wrapped in a WaitManager with the command timeout; the
                    // controller receives it by reference to wait for the device's replies.
                    var waitHandle = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset);
                    var wait = new Support.WaitManager(ref waitHandle, GlobalVariables.TEMPO_TIMEOUT_COMANDOS);
                    dispositivosDentroDoMip = mip1000.LerDispositivos(ref wait, false);

                    List<DispositivoDevice> listDevice = new List<DispositivoDevice>();
                    // Tags keep the Mip's own record id as identificador_equipamento_id and take
                    // ativo from the tag status, so disabled tags are ignored by the orphan and
                    // write checks. The name is looked up in the user list and stays null when the
                    // id is not there.
                    var tags = dispositivosDentroDoMip.listTag.Select(tag => new DispositivoDevice
                    {
                        bloco_id = 0,
                        serial = tag.codigo,
                        tipo_id = (int)TipoDispositivo.Tag,
                        user_id = tag.idUsuario.ToString(),
                        identificador_equipamento_id = tag.id,
                        ativo = tag.statusTag,
                        nome = dispositivosDentroDoMip.listUsuario.FirstOrDefault(x => x.id == tag.idUsuario)?.nome
                    }).ToList();
                    
                    // Remote controls use the hexadecimal code as serial and keep the timestamp as
                    // a string in contador_controle.
                    var controles = dispositivosDentroDoMip.listControle.Select(rf => new DispositivoDevice
                    {
                        bloco_id = 0,
                        serial = rf.codigo_hexadecimal,
                        contador_controle = rf.timestamp.ToString(),
                        tipo_id = (int)TipoDispositivo.RF,
                        user_id = rf.idUsuario.ToString(),
                        identificador_equipamento_id = rf.id,
                        ativo = rf.statusRf,
                        nome = dispositivosDentroDoMip.listUsuario.FirstOrDefault(x =>  x.id == rf.idUsuario)?.nome
                    }).ToList();

                    // Tags come first, then remote controls; this branch adds no bare-user
                    // entries.
                    listDevice.AddRange(tags.ToList());
                    listDevice.AddRange(controles.ToList());
                    
                    return listDevice;

                case ModuloTipo.CameraIntelbras:
                    var cameraIntelbras = ModuloController.GetIntelbrasCameraController(modulo.ip, modulo.porta.ToString());
                    if (cameraIntelbras == null) return null;

                    var listReturnIntCamera = new List<DispositivoDevice>();

                    // Each plate record becomes one placa entry whose serial and name are both the
                    // plate number.
                    var plateListInLpr = cameraIntelbras.GetPlatesInLpr();

                    if (plateListInLpr is not null)
                    {
                        plateListInLpr.ForEach(disp =>
                        {
                            // When RecNo is not numeric, TryParse leaves recNo at 0 and the entry
                            // is added with identifier 0, because ok is not tested.
                            var ok = long.TryParse(disp.RecNo, out long recNo);
                            listReturnIntCamera.Add(new DispositivoDevice()
                            {
                                ativo = true,
                                nome = disp.PlateNumber,
                                serial = disp.PlateNumber,
                                pre_cadastrado = false,
                                tipo_id = (int)TipoDispositivo.placa,
                                identificador_equipamento_id = recNo
                            });
                        });
                        // A null plate list gives null rather than an empty list.
                        return listReturnIntCamera;
                    }
                    return null;

                case ModuloTipo.HikvisionFacial:
                    
                    var hikvision = ModuloController.GetHikvisionFacialController(modulo.modulo, modulo.porta.ToString());
                    if (hikvision == null) return null;

                    var listReturn = new List<DispositivoDevice>();

                    // The exception propagates to the caller; inside Auditar it is caught and
                    // logged as an audit error.
                    if(hikvision.GetFacial().Status == ModuloStatus.Desconectado)
                        throw new ArgumentException($"Não foi possível ler os dispositivos, modulo esta desconectado!");

                    var lUsers = hikvision.LerUsuarios();

                    if (lUsers is null) throw new ArgumentException($"Leitura de usuários retornou vazia!");

                    // GetValueOrDefault treats a null flag as false. When only pre-registered
                    // users are wanted, cards are not read at all, so users with cards get no Tag
                    // entries.
                    var lCards = (!apenasPreCadastrados.GetValueOrDefault() ? hikvision.LerTodosCartaoes() : new List<HikvisionFacialController.CardInfo>());

                    foreach (var userInfo in lUsers)
                    {
                        // Face
                        if (userInfo.numOfFace != 0)
                        {
                            // A face is reported under the employee number as serial.
                            // pre_cadastrado is a case-sensitive test for the user type
                            // "blackList", used the same way in every entry built for this user.
                            listReturn.Add(new DispositivoDevice()
                            {
                                ativo = true,
                                nome = userInfo.name,
                                serial = userInfo.employeeNo,
                                user_id = userInfo.employeeNo,
                                pre_cadastrado = userInfo.userType.Equals("blackList"),
                                tipo_id = (int)TipoDispositivo.Facial
                            });
                        }

                        // Digital
                        if (userInfo.numOfFP != 0)
                        {
                            listReturn.Add(new DispositivoDevice()
                            {
                                ativo = true,
                                nome = userInfo.name,
                                serial = userInfo.employeeNo,
                                user_id = userInfo.employeeNo,
                                pre_cadastrado = userInfo.userType.Equals("blackList"),
                                tipo_id = (int)TipoDispositivo.Biometria
                            });
                        }

                        // Cartoes
                        if (userInfo.numOfCard != 0)
                        {
                            // Cards are linked to the user by employee number, ignoring case. When
                            // numOfCard is non-zero but no card matches, the user gets no Tag
                            // entry, and the bare-user fallback below does not fire either,
                            // because it tests numOfCard.
                            lCards.Where(card => card.EmployeeNo.ToLower().Equals(userInfo.employeeNo.ToLower())).ToList().ForEach(card =>
                            {
                                listReturn.Add(new DispositivoDevice()
                                {
                                    ativo = true,
                                    nome = userInfo.name,
                                    serial = card.cardNo,
                                    user_id = card.EmployeeNo,
                                    pre_cadastrado = userInfo.userType.Equals("blackList"),
                                    tipo_id = (int)TipoDispositivo.Tag
                                });
                            });
                        }

                        //Password
                        if(!string.IsNullOrWhiteSpace(userInfo.password))
                        {
                            // The password itself is stored as the serial, which is what
                            // GetListEscrita and GetDispOrfao compare for this type.
                            listReturn.Add(new DispositivoDevice()
                            {
                                ativo = true,
                                nome = userInfo.name,
                                serial = userInfo.password,
                                user_id = userInfo.employeeNo,
                                pre_cadastrado = userInfo.userType.Equals("blackList"),
                                tipo_id = (int)TipoDispositivo.Senha
                            });
                        }

                        // The bare entry has no tipo_id, which GetDispOrfao treats as a user-only
                        // record.
                        if (userInfo.numOfFace == 0
                            && userInfo.numOfFP == 0
                            && userInfo.numOfCard == 0
                            && string.IsNullOrWhiteSpace(userInfo.password))
                        {
                            listReturn.Add(new DispositivoDevice()
                            {
                                ativo = true,
                                nome = userInfo.name,
                                serial = userInfo.employeeNo,
                                user_id = userInfo.employeeNo,
                                pre_cadastrado = userInfo.userType.Equals("blackList"),
                            });
                        }
                    }

                    return listReturn;

                // Users, cards, face ids and templates are each read once in bulk and then
                // filtered per user in memory.
                case ModuloTipo.ControlliD:
                    
                    var controlId = ModuloController.GetControlIdController(modulo.modulo, modulo.porta.ToString());
                    if (controlId == null) return null;

                    // Checked before the four bulk reads, so a disconnected controller fails fast
                    // with a readable message.
                    if (controlId.GetControladoraControlId().Status == ModuloStatus.Desconectado)
                        throw new ArgumentException($"Não foi possível ler os dispositivos, modulo esta desconectado!");

                    var listReturnControlId = new List<DispositivoDevice>();


                    var result = controlId.LoadUsers();
                    var cardsResult = controlId.LoadCards();
                    var usersFaceResult = controlId.GetUserListImages();
                    var templates = controlId.LoadTemplates();

                    foreach (var user in result.users)
                    {
                        // Per-user subsets of the bulk reads; their emptiness decides below
                        // whether a bare-user entry is added.
                        var cards = cardsResult.cards.Where(x => x.user_id == user.id)?.ToList();
                        var usersFace = usersFaceResult.user_ids.Where(user_id => user_id == user.id)?.ToList();
                        var usersBio = templates.templates.Where(template => template.user_id == user.id)?.ToList();

                        if (cards != null && cards.Any())
                        {
                            // Cartoes
                            cards.ForEach(card =>
                            {
                                // On this device a user counts as pre-registered when begin_time
                                // is 0 and end_time is 1; the same test marks every entry of that
                                // user.
                                listReturnControlId.Add(new DispositivoDevice() { 
                                    ativo = true,
                                    user_id = card.user_id.ToString(), 
                                    serial = card.value.ToString(), 
                                    tipo_id = (int)TipoDispositivo.Tag, 
                                    pre_cadastrado = (user.begin_time == 0 && user.end_time == 1),
                                    nome = user.name
                                });
                            });
                        }

                        if (usersFace != null && usersFace.Any())
                        {
                            // Face
                            usersFace.ForEach(face =>
                            {
                                // One Facial entry is added for each occurrence of the user's id
                                // in the face list, with the user id as serial.
                                listReturnControlId.Add(new DispositivoDevice() { 
                                    ativo = true, 
                                    user_id = user.id.ToString(), 
                                    serial = user.id.ToString(), 
                                    tipo_id = (int)TipoDispositivo.Facial, 
                                    pre_cadastrado = (user.begin_time == 0 && user.end_time == 1), 
                                    nome = user.name
                                });
                            });
                        }

                        if (usersBio != null && usersBio.Any())
                        {
                            // Digital
                            usersBio.ForEach(bio =>
                            {
                                // One Biometria entry per template; GetListEscrita compares these
                                // counts with the system, so a user with 3 templates yields 3
                                // entries.
                                listReturnControlId.Add(new DispositivoDevice() { 
                                    ativo = true, 
                                    user_id = user.id.ToString(), 
                                    serial = user.id.ToString(), 
                                    tipo_id = (int)TipoDispositivo.Biometria, 
                                    pre_cadastrado = (user.begin_time == 0 && user.end_time == 1), 
                                    nome = user.name
                                });
                            });
                        }

                        // Only users with no card, face or template get a bare entry with no type.
                        if (!cards.Any() && !usersFace.Any() && !usersBio.Any())
                        {
                            listReturnControlId.Add(new DispositivoDevice()
                            {
                                ativo = true,
                                user_id = user.id.ToString(),
                                serial = user.id.ToString(),
                                pre_cadastrado = (user.begin_time == 0 && user.end_time == 1),
                                nome = user.name
                            });
                        }
                    }

                    return listReturnControlId;

                case ModuloTipo.XpeIntelbras:
                    var intelbrasNetControler = ModuloController.getXpeController(modulo.ip, modulo.porta.ToString());
                    if (intelbrasNetControler == null) return null;

                    var listUsers = intelbrasNetControler.GetAllUser();

                    List<DispositivoDevice> listReturnXpe = new List<DispositivoDevice>();

                    // These entries never set ativo, so they take the property default of true;
                    // they also carry no device identifier, so IdentificadorEquals matches them
                    // against any system identifier.
                    foreach (var user in listUsers)
                    {
                        bool semBiometria = false;
                        bool semCartao = false;

                        // Adicionando biometria
                        if (!string.IsNullOrWhiteSpace(user.FaceID) && 
                            !user.FaceID.Contains("/Image/RegisterImg/-1.jpg") &&
                            !string.IsNullOrWhiteSpace(user.FaceImage))
                        {
                            listReturnXpe.Add(new DispositivoDevice() { user_id = user.UserID, nome = user.Name, tipo_id = (int)TipoDispositivo.Facial, serial = user.UserID });
                            // The flag is set when a face entry was added; together with the card
                            // flag it decides whether the bare-user entry below is needed.
                            semBiometria = true;
                        }

                        // Adicionando cartao
                        if (!string.IsNullOrWhiteSpace(user.CardCode))
                        {
                            // Several cards can share one field: "123,456," splits into two Tag
                            // entries, "123" and "456", because empty pieces are dropped.
                            var list = user.CardCode.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                            list.ForEach(card =>
                            {
                                listReturnXpe.Add(new DispositivoDevice() { user_id = user.UserID, nome = user.Name, tipo_id = (int)TipoDispositivo.Tag, serial = card });
                            });
                            semCartao = true;
                        }

                        // Caso nao tenha biometria nem cartão adiciona ao menos o usuario
                        if (!semCartao && !semBiometria)
                        {
                            listReturnXpe.Add(new DispositivoDevice() { nome = user.Name, user_id = user.UserID, serial = user.UserID });
                        }
                    }

                    return listReturnXpe;

                case ModuloTipo.CredIntelbras:

                    var intelbrasCredencial = ModuloController.GetIntelbrasControladoraController(modulo.ip, modulo.porta.ToString());
                    if (intelbrasCredencial == null) return null;

                    var listCards = intelbrasCredencial.GetAllCredencial();

                    var listReturnCred = new List<DispositivoDevice>();

                    if (listCards is not null)
                    {
                        // The PIN is both the user id and, parsed with long.Parse, the identifier;
                        // a non-numeric PIN throws FormatException, and the exception propagates
                        // to the caller. The card number is used as name and serial.
                        listCards.ForEach(card => listReturnCred.Add(new DispositivoDevice()
                        {
                            ativo = true,
                            nome = card.cartao,
                            serial = card.cartao,
                            user_id = card.pin,
                            identificador_equipamento_id = long.Parse(card.pin),
                            pre_cadastrado = false,
                            tipo_id = (int)TipoDispositivo.Tag
                        }));

                        return listReturnCred;
                    }
                    return null;

                case ModuloTipo.IntelbrasBiometriaCom5R:

                    var intelbrasBio = ModuloController.GetIntelbrasBiometriaController(modulo.ip, modulo.porta.ToString());
                    if (intelbrasBio == null) return null;

                    var listBio = intelbrasBio.GetAllUsers();

                    var listReturnIntBio = new List<DispositivoDevice>();

                    if (listBio is not null)
                    {
                        listBio.ForEach(disp =>
                        {
                            // Only records of kind 3 and 5 are mapped; any other kind yields no
                            // entry, and this branch adds no bare-user entries.
                            if (disp.tipoDispositivo == 3) // Cadastrado no sistema como cartao
                            {
                                listReturnIntBio.Add(new DispositivoDevice()
                                {
                                    ativo = disp.bEnabled,
                                    nome = disp.sName,
                                    serial = disp.sCardNumber,
                                    user_id = disp.idwEnrollNumber.ToString(),
                                    pre_cadastrado = false,
                                    tipo_id = (int)TipoDispositivo.Tag
                                });
                            }
                            else if (disp.tipoDispositivo == 5)
                            {
                                // Fingerprints carry no serial here; the template goes into
                                // str_finger_print_template instead.
                                listReturnIntBio.Add(new DispositivoDevice()
                                {
                                    ativo = disp.bEnabled,
                                    nome = disp.sName,
                                    str_finger_print_template = disp.template,
                                    user_id = disp.idwEnrollNumber.ToString(),
                                    pre_cadastrado = false,
                                    tipo_id = (int)TipoDispositivo.Biometria
                                });
                            }
                        });
                        return listReturnIntBio;
                    }
                    return null;

                case ModuloTipo.FacialIntelbrasBio:

                    var intelbrasFacial = ModuloController.GetIntelbrasFacialController(modulo.ip, modulo.porta.ToString());
                    
                    if (intelbrasFacial == null)
                        return null;
                    
                    // Only the Bio model of the Intelbras facial is read; any other model returns
                    // null, like a missing controller.
                    if (intelbrasFacial.GetFacial().model != ModuloModeloIntelbras.Bio)
                        return null;

                    var listUsersFacIntelB = intelbrasFacial.GetAllUsers();

                    var listReturnFacIntelBio = new List<DispositivoDevice>();

                    if (listUsersFacIntelB is not null)
                    {
                        // Asked once per device, so per-user fingerprint reads are skipped
                        // entirely when the device holds none; userBio is then empty.
                        bool temBipe = intelbrasFacial.GetTotalNumberFingerprints() > 0;

                        #region Preenchendo pessoas cadastradas

                        // Each user costs up to three more device calls (photo, fingerprint,
                        // cards), so a device with N users needs up to 3N requests plus the
                        // initial list.
                        foreach (var userOption in listUsersFacIntelB)
                        {
                            var userImage = intelbrasFacial.GetUserFoto(userOption.UserID);
                            var userBio = (temBipe ? intelbrasFacial.GetUserBio(userOption.UserID) : "");
                            var userCards = intelbrasFacial.BuscarCartaoFromUser(userOption.UserID);
                            
                            if (!string.IsNullOrWhiteSpace(userImage))
                            {
                                // The facial entry uses the user id as serial, the same convention
                                // the other facial branches use.
                                listReturnFacIntelBio.Add(new DispositivoDevice()
                                {
                                    ativo = true,
                                    nome = userOption.CardName,
                                    serial = userOption.UserID,
                                    user_id = userOption.UserID,
                                    pre_cadastrado = false,
                                    tipo_id = (int)TipoDispositivo.Facial
                                });
                            }

                            if (!string.IsNullOrWhiteSpace(userBio))
                            {
                                listReturnFacIntelBio.Add(new DispositivoDevice()
                                {
                                    ativo = true,
                                    nome = userOption.CardName,
                                    serial = userOption.UserID,
                                    user_id = userOption.UserID,
                                    pre_cadastrado = false,
                                    tipo_id = (int)TipoDispositivo.Biometria
                                });
                            }

                            if (userCards != null && userCards.HasCardSerial())
                            {
                                userCards
                                    .GetCardSerial()
                                    .ForEach(card =>
                                     {
                                         // Card entries take name, number and user id from the
                                         // card record rather than from the user.
                                         listReturnFacIntelBio.Add(new DispositivoDevice()
                                         {
                                             ativo = true,
                                             nome = card.CardName,
                                             serial = card.CardNo,
                                             user_id = card.UserID,
                                             pre_cadastrado = false,
                                             tipo_id = (int)TipoDispositivo.Tag
                                         });
                                     });
                            }

                            if (!string.IsNullOrWhiteSpace(userOption.Password))
                            {
                                listReturnFacIntelBio.Add(new DispositivoDevice()
                                {
                                    ativo = true,
                                    nome = userOption.CardName,
                                    serial = userOption.Password,
                                    user_id = userOption.UserID,
                                    pre_cadastrado = false,
                                    tipo_id = (int)TipoDispositivo.Senha
                                });
                            }

                            // The bare entry is added only when the user has no photo, no
                            // fingerprint, no card with a serial and no password.
                            if (string.IsNullOrWhiteSpace(userImage) && string.IsNullOrWhiteSpace(userBio) && (userCards == null || !userCards.HasCardSerial()))
                            {
                                if (string.IsNullOrWhiteSpace(userOption?.Password))
                                {
                                    listReturnFacIntelBio.Add(new DispositivoDevice()
                                    {
                                        ativo = true,
                                        nome = userOption.CardName,
                                        serial = userOption.UserID,
                                        user_id = userOption.UserID,
                                        pre_cadastrado = false
                                    });
                                }
                            }
                        }
                        #endregion
                        return listReturnFacIntelBio;
                    }
                    return null;
            }


            // Reached only for module types without a case; GetListEscrita's default then writes
            // the whole system list, and no device entry can become an orphan.
            return new List<DispositivoDevice>();
        }
        
        //retorna os itens que serão cadastrados
        private static List<DispositivoAuditoria> GetListEscrita(List<DispositivoAuditoria> listDispSystem, List<DispositivoDevice> listDispDevice, int modulo_tipo)
        {
            // Builds the list of system entries to send to the module, filling motivoCadastro on
            // the entries that need it. The matching rules depend on the module type, and types
            // without a case write everything.
            switch ((ModuloTipo)modulo_tipo)
            {
                case ModuloTipo.IntelbrasBiometriaMip1000:
                    // For Mip1000 an entry is written unless an active device entry has the same
                    // type and a case-insensitively equal serial; user id and identifier play no
                    // part.
                    return listDispSystem.Where(dispSystem => !listDispDevice.Any(dispMip => dispMip.tipo_id == dispSystem.tipo_id && dispMip.CompararSerialIgual(dispSystem.serial) && dispMip.ativo)).ToList();
                case ModuloTipo.CredIntelbras:
                case ModuloTipo.CameraIntelbras:
                    // Card controller and camera add the identifier check; a device entry without
                    // an identifier passes it.
                    return listDispSystem.Where(dispSystem => !listDispDevice.Any(dDevice =>
                    dDevice.tipo_id == dispSystem.tipo_id
                    && dDevice.CompararSerialIgual(dispSystem.serial)
                    && dDevice.ativo
                    && dDevice.IdentificadorEquals(dispSystem.identificador_equipamento_id))).ToList();
                case ModuloTipo.XpeIntelbras:
                case ModuloTipo.IntelbrasBiometriaCom5R:
                case ModuloTipo.HikvisionFacial:
                case ModuloTipo.ControlliD:
                case ModuloTipo.FacialIntelbrasBio:
                    // For user-based devices each system entry is checked against the device
                    // entries of the same user and identifier, and the first rule that fails gives
                    // the reason it is written.
                    var listEscrita = new List<DispositivoAuditoria>();
                    listDispSystem.ForEach(dispSystem =>
                    {
                        // Device entries with the same user id (case-insensitive; null ids never
                        // match) and a compatible identifier; the checks below only look at this
                        // subset.
                        var listDispMip = listDispDevice
                        .Where(x => x.IdUsuarioIgualA(dispSystem.user_id) && x.IdentificadorEquals(dispSystem.identificador_equipamento_id))
                            .ToList();

                        #region Remplir motivo da escrita
                        // Caso o usuário não exista no equipamento, será cadastrado
                        if (listDispMip is null || !listDispMip.Any())
                        {
                            dispSystem.motivoCadastro = "Usuário não está cadastrado no equipamento";
                            listEscrita.Add(dispSystem);
                        }

                        // Caso exista o users id no equipamento ele pode estar com o nome diferente
                        // ja que pode ter sido alterado no equipamento
                        else if (modulo_tipo == (int)ModuloTipo.FacialIntelbrasBio && listDispMip.All(x => !dispSystem.nome.ToLower().Contains(x.nome.ToLower())))
                        {
                            dispSystem.motivoCadastro = $"Nome diferente no equipamento: {listDispMip.FirstOrDefault().nome}";
                            listEscrita.Add(dispSystem);
                        }

                        // Caso users id seja igual, mas não possua o tipo de chave verificada 
                        // o sistema entenderá que não pode ficar naquela maquina e sera cadastrado
                        else if (!listDispMip.Any(dispDevice => dispDevice.TipoDispositivoIgual((int)dispSystem.tipo_id)))
                        {
                            dispSystem.motivoCadastro = "Usuário não possui nenhum dispositivo desse tipo cadastrado.";
                            listEscrita.Add(dispSystem);
                        }
                        else
                        {
                            // Caso seja tipo cartão verifica se possui o mesmo id e caso não esteja no equipamento é cadastrado
                            if (dispSystem.tipo_id == (int)TipoDispositivo.Tag || dispSystem.tipo_id == (int)TipoDispositivo.placa)
                            {
                                if (!listDispMip.Any(x => x.CompararSerialIgual(dispSystem.serial)))
                                {
                                    dispSystem.motivoCadastro = "Não foi localizado nenhum dispositivo cadastrado para o usuário com esse serial";
                                    listEscrita.Add(dispSystem);
                                    return;
                                }
                            }

                            // Caso seja do tipo biometria vai verificar a quantidade cadastrada nos dois lados, caso deferentes adiciona na escrita
                            // Isso vai resultar em toda a deleção digitais do usuário e escrita novamente no sistema
                            else if (dispSystem.tipo_id == (int)TipoDispositivo.Biometria)
                            {

                                // Fingerprints are compared by count for the user on both sides;
                                // any difference, more or fewer, writes the entry. With 2 in the
                                // system and 1 on the device, both system entries are added,
                                // because the test runs once per system entry.
                                var qtdUserOutDevice = listDispMip.Where(x => x.tipo_id == (int)TipoDispositivo.Biometria).Count();
                                var qtdUserInSystem = listDispSystem.Where(x => x.tipo_id == (int)TipoDispositivo.Biometria && x.user_id == dispSystem.user_id).Count();

                                // Caso faltem dispositivos, será cadastrado novamente
                                if (qtdUserOutDevice != qtdUserInSystem)
                                {
                                    dispSystem.motivoCadastro = "Usuário possui menos biometrias do que esta cadastrado no sistema.";
                                    listEscrita.Add(dispSystem);
                                }
                            }
                        }
                        #endregion
                    });
                    return listEscrita;
                // Unlisted module types send every system entry to the device.
                default: return listDispSystem;
            }
        }

        /// <summary>
        /// Applies an audit. It reloads the module by id, deletes the orphans in the way that
        /// device type needs, queues every entry of listaCadastrar as an insert "I" for this
        /// module, and then starts device writing. A missing controller makes its case return from
        /// the whole method, so the write phase is skipped as well.
        /// </summary>
        private static void ExecutarEscritaEDelecao(int moduloId, List<DispositivoAuditoria> listaCadastrar, List<DispositivoDevice> listaExcluir = null, List<DispositivoAuditoria> listaSystem = null)
        {
            using (var dbContext = new MiveMex.DB.IntegradorDbContext())
            {
                using (var dispMod = new MiveMex.DB.Repository.DispositivoModuloRepository(dbContext))
                {
                    // Deletando
                    
                    var modulo = dbContext.Modulo.FirstOrDefault(x => x.modulo == moduloId);

                    // An id with no module row ends the method before any deletion or write.
                    if (modulo == null) return;

                    // The write phase below runs even when there is nothing to delete.
                    if (listaExcluir != null && listaExcluir.Any())
                    {
                        switch ((ModuloTipo?)modulo.modulo_tipo_id)
                        {
                            case ModuloTipo.CredIntelbras:
                                var ic = ModuloController.GetIntelbrasControladoraController(modulo.ip, modulo.porta.ToString());
                                // return, not break: without a controller neither the remaining
                                // deletions nor the writes happen.
                                if (ic == null) return;

                                foreach (var disp in listaExcluir)
                                {
                                    try
                                    {
                                        // Cards are deleted by the identifier taken from the PIN;
                                        // each deletion has its own try so one failure is logged
                                        // and the loop goes on.
                                        ic.DeleteCardNumber(disp.identificador_equipamento_id.ToString());
                                    }
                                    catch(Exception exception)
                                    {
                                        Support.LogManager.Add(ic.GetControladora(), LogTipo.ERRO, $"Auditoria - Erro ao excluir TAG/CARTAO: {exception.Message}" + "----" + exception.StackTrace);
                                    }
                                }
                                break;

                            case ModuloTipo.IntelbrasBiometriaMip1000:
                                var waitHandle = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset);
                                var wait = new Support.WaitManager(ref waitHandle, GlobalVariables.TEMPO_TIMEOUT_COMANDOS);

                                // The Mip controller is taken from the shared controller list by
                                // module id rather than created through ModuloController.
                                var im = GlobalVariables.listIntelbrasMip1000Controller.FirstOrDefault(x => x.GetMip1000().ModuloId == moduloId);

                                if (im == null) return;

                                foreach (var disp in listaExcluir)
                                {
                                    try
                                    {
                                        // Each device id is queued and permission to operate is
                                        // obtained before the delete; the finally always removes
                                        // it from the queue, even when the delete throws, so that
                                        // id does not stay queued.
                                        im.AddOperacaoNaFila((int)disp.identificador_equipamento_id);
                                        im.ObterPermissaoParaOperar((int)disp.identificador_equipamento_id);

                                        // Only tags and remote controls are deleted on the Mip;
                                        // other entries are skipped.
                                        if (disp.tipo_id == (int)TipoDispositivo.Tag)
                                        {
                                            im.ExcluirTag(ref wait, new MiveMex.Controller.Intelbras.IntelbrasMip1000Controller.DispositivoManutencao() { IdDispositivoNoMip = (int)disp.identificador_equipamento_id });
                                        }
                                        else if (disp.tipo_id == (int)TipoDispositivo.RF)
                                        {
                                            im.ExcluirControle(ref wait, new MiveMex.Controller.Intelbras.IntelbrasMip1000Controller.DispositivoManutencaoRF() { IdRf = (int)disp.identificador_equipamento_id });
                                        }
                                    }
                                    catch (Exception exception)
                                    {
                                        Support.LogManager.Add(im.GetMip1000(), LogTipo.ERRO, $"Auditoria - Erro ao excluir controle: {exception.Message}" + "----" + exception.StackTrace);
                                    }
                                    finally
                                    {
                                        im.RemoverOperacaoDaFila((int)disp.identificador_equipamento_id);
                                    }
                                }
                                break;

                            case ModuloTipo.HikvisionFacial:

                                var hikvision = ModuloController.GetHikvisionFacialController(modulo.modulo, modulo.porta.ToString());
                                if (hikvision == null) return;

                                // By this point the report has replaced null types with -1, so in
                                // practice this selects the entries flagged exclui_usuario, which
                                // includes every bare-user orphan.
                                var dispFacialApagar = listaExcluir.Where(x => x.tipo_id == null || x.exclui_usuario).ToList();

                                int iterator = 1;
                                
                                while (dispFacialApagar is not null && dispFacialApagar.Any())
                                {
                                    // Users are deleted 32 at a time. The next block is taken
                                    // again from listaExcluir with Skip(32 * iterator): for 70
                                    // users the blocks hold 32, 32 and 6, and the fourth pass
                                    // finds nothing.
                                    var block = dispFacialApagar.Take(32).ToList();
                                    hikvision.DeleteUsers(block.Select(x => x.user_id).ToList());
                                    dispFacialApagar = listaExcluir
                                        .Where(x => x.tipo_id == null || x.exclui_usuario)
                                        .Skip(32 * iterator)
                                        .ToList();
                                    iterator++;
                                }

                                // Credential deletions run for every entry, including credentials
                                // of users already deleted above.
                                foreach (var disp in listaExcluir)
                                {
                                    if (disp.tipo_id == (int)TipoDispositivo.Tag)
                                        hikvision.DeletarCartao(disp.serial);
                                    else if (disp.tipo_id == (int)TipoDispositivo.Facial)
                                        hikvision.ApagarRosto(disp.user_id);
                                    else if (disp.tipo_id == (int)TipoDispositivo.Biometria)
                                        hikvision.DeletarBiometria(disp.user_id);
                                }

                                break;

                            case ModuloTipo.ControlliD:

                                var controlId = ModuloController.GetControlIdController(modulo.modulo, modulo.porta.ToString());
                                if (controlId == null) return;

                                var waitHandle1 = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset);
                                var wait1 = new Support.WaitManager(ref waitHandle1, GlobalVariables.TEMPO_TIMEOUT_COMANDOS);

                                // Cards
                                var cardsDevice = controlId.LoadCards();
                                // Device cards are loaded once, and a card is destroyed by its
                                // device id when both its user and its value match the orphan
                                // entry.
                                foreach (var disp in listaExcluir.Where(x => x.tipo_id == (int)TipoDispositivo.Tag).ToList())
                                {
                                    foreach (var card in cardsDevice.cards.Where(c => disp.IdUsuarioIgualA(c.user_id.ToString()) && disp.CompararSerialIgual(c.value.ToString())).ToList())
                                        controlId.DestroyCard(new Card() { id = card.id }, ref wait1);
                                }

                                // Facial
                                foreach (var disp in listaExcluir.Where(x => x.tipo_id == (int)TipoDispositivo.Facial).ToList())
                                {
                                    // long.Parse needs a numeric user id; ControlID user ids come
                                    // from numeric ids in GetDispFromDevice.
                                    controlId.DestroyFacialImage(long.Parse(disp.user_id), null, ref wait1);
                                }

                                // Digital
                                var templatesDevice = controlId.LoadTemplates();
                                // Grouped by user, so each user's templates are destroyed once,
                                // and all of them: GetListEscrita rewrites all fingerprints of a
                                // user when the counts differ.
                                foreach (var disp in listaExcluir.Where(x => x.tipo_id == (int)TipoDispositivo.Biometria).GroupBy(x => x.user_id).Select(g => g.First()).ToList())
                                {
                                    foreach (var template in templatesDevice.templates.Where(t => disp.IdUsuarioIgualA(t.user_id.ToString())).ToList())
                                        controlId.DestroyTemplate(new Template() { id = template.id }, null, ref wait1);
                                }

                                // User
                                foreach (var disp in listaExcluir.Where(x => x.tipo_id == null || x.exclui_usuario).ToList())
                                {
                                    controlId.DestroyUser(new User() { id = long.Parse(disp.user_id) }, null, ref wait1);
                                }

                                break;

                            case ModuloTipo.XpeIntelbras:

                                var intelbrasNetControler = ModuloController.getXpeController(modulo.ip, modulo.porta.ToString());
                                if (intelbrasNetControler == null) return;

                                foreach (var disp in listaExcluir)
                                {
                                    // The identifier is passed as a string, or null when the entry
                                    // has none.
                                    intelbrasNetControler.DeleteUser(disp.user_id, disp.identificador_equipamento_id.HasValue ? disp.identificador_equipamento_id.Value.ToString() : null);
                                }
                                break;

                            case ModuloTipo.FacialIntelbrasBio:

                                var intelbrasFacial = ModuloController.GetIntelbrasFacialController(modulo.ip, modulo.porta.ToString());
                                if (intelbrasFacial == null) return;

                                // Removendo os usuarios que nao existem na maquina ou que não existem mais no sistema
                                foreach(var userOrfao in listaExcluir.Where(x => x.tipo_id == null || x.exclui_usuario).ToList())
                                {
                                    // The user is deleted by its RecNo, looked up on the device
                                    // ("" when the lookup finds nothing). RemoveAll then drops
                                    // every entry of that user from the caller's list, so the loop
                                    // below does not delete credentials of a user already removed.
                                    // The foreach runs over a ToList copy, so the removal does not
                                    // disturb it.
                                    intelbrasFacial.DeleteUser(intelbrasFacial.GetUserInfo(userOrfao.user_id, false)?.RecNo ?? "");
                                    listaExcluir.RemoveAll(x => x.user_id == userOrfao.user_id);
                                }

                                // Only orphans of users who remain on the device reach this loop.
                                foreach (var disp in listaExcluir)
                                {
                                    if (disp.tipo_id == (int)TipoDispositivo.Facial)
                                    {
                                        intelbrasFacial.DeleteFacial(disp.user_id);
                                    }
                                    else if (disp.tipo_id == (int)TipoDispositivo.Tag)
                                    {
                                        intelbrasFacial.DeleteCartao(disp.serial);
                                    }
                                    else if (disp.tipo_id == (int)TipoDispositivo.Biometria)
                                    {
                                        intelbrasFacial.DeleteBiometria(disp.user_id);
                                    }
                                }
                                break;

                            case ModuloTipo.CameraIntelbras:

                                var intelbrasCamera = ModuloController.GetIntelbrasCameraController(modulo.ip, modulo.porta.ToString());
                                if (intelbrasCamera == null) return;

                                // Removendo os usuarios que nao existem na maquina ou que não existem mais no sistema
                                foreach (var userOrfao in listaExcluir.Where(x => x.tipo_id == null || x.exclui_usuario).ToList())
                                {
                                    // Plate records are removed by identifier (0 when null), and
                                    // entries sharing that identifier are removed from the list;
                                    // this case has no per-credential loop.
                                    intelbrasCamera.RemoveTrafficListRecord(userOrfao.identificador_equipamento_id.GetValueOrDefault(), 0);
                                    listaExcluir.RemoveAll(x => x.identificador_equipamento_id == userOrfao.identificador_equipamento_id);
                                }
                                break;
                        }
                    }

                    // Cadastrando
                    foreach (var dispositivo in listaCadastrar)
                    {
                        // Each entry is resolved to its Dispositivo row by local id; its owner ids
                        // and the condominium settings go to DispositivoControlIdRepository.Add,
                        // and an "I" is queued for this module.
                        var disp = dbContext.Dispositivo.FirstOrDefault(x => x.id_local == dispositivo.dispositivo_id_local);
                        MiveMex.DB.Repository.DispositivoControlIdRepository.Add(disp.morador_id_local, disp.morador_id, disp.visitante_id_local, disp.visitante_id, GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI);

                        dispMod.InsertOrUpdate(
                            disp.id_local, 
                            moduloId, 
                            "I", 
                            disp.dispositivo, 
                            false
                        );
                    }
                    int? moduloPesquisar = null;
                    // EscreverDispositivos receives a null module filter and is called even when
                    // nothing was queued.
                    DispositivoController.EscreverDispositivos(moduloPesquisar);
                }
            }
        }

        /// <summary>
        /// Places one visitor credential into the pre-registration set, or audits one module's
        /// pre-registrations when moduloID is given. A non-server instance only forwards the device
        /// id through SignalR. When the set is full, the oldest pre-registration is replaced, and
        /// unless the call came from a service command, device writing is then started for the
        /// credential.
        /// </summary>
        public static async Task GerenciarEscritaPreCadastro(int? moduloID = null, int? dispositivoIdLocal = null, bool origemComandoServico = false)
        {
            await Task.Run(() =>
            {
                // The feature switch is checked first; the log entry is tagged HikvisionFacial
                // with no IP.
                if (!GlobalVariables.PRE_CADASTRA_VISITANTE)
                {
                    SalvarLogPreCadastrado(ModuloTipo.HikvisionFacial, null, LogTipo.INFORMACAO, "Não foi iniciado, parametros para o funcionamento estao desativados no sistema");
                    return;
                }

                // Condomino
                if (!GlobalVariables.SERVIDOR)
                {
                    // On a non-server instance the request is handed to the server through
                    // SignalR, and nothing else is done locally.
                    if(dispositivoIdLocal != null) Connectivity.SignalR.Client.HubClientController.PreCadastrarVisitante((int)dispositivoIdLocal);
                    return;
                }

                // Requests arriving during a limit recalculation are dropped, not queued.
                if (CalculandoLimitePadraoPreCadastro) return;
                
                try
                {
                    using (var ctx = new MiveMex.DB.IntegradorDbContext())
                    {
                        // The modules that currently take part in pre-registration; both branches
                        // below act only on them.
                        var listModSync = GetModulosPreCadastradosAtual();

                        // Caso o modulo sem pre-cadastro foi alterado chama o metodo de Auditoria
                        if (moduloID != null)
                        {
                            var mod = listModSync.FirstOrDefault(x => x.modulo == moduloID);
                            // moduloID wins over dispositivoIdLocal; a module outside the
                            // pre-registration set is ignored, and a listed one gets a real
                            // pre-registration-only audit.
                            if (mod != null) Auditar(mod, false, true);
                        }
                        else if (dispositivoIdLocal != null)
                        {
                            var disp = ctx.Dispositivo.FirstOrDefault(x => x.id_local == dispositivoIdLocal);
                            if (disp != null)
                            {
                                // Caso seja visitante, nao seja morador, e não tenha autorizacao
                                if (disp.visitante_id_local != null && disp.morador_id_local == null && disp.autorizacao_acesso_id_local == null)
                                {
                                    #region Cria Novo Pre-Cadastro

                                    if (PodeInserirNovoPreCadastro())
                                    {
                                        // The flag is saved before anything is queued, so the next
                                        // PodeInserirNovoPreCadastro already counts this
                                        // credential.
                                        disp.pre_cadastrado = true;
                                        disp.sincronizado = false;
                                        disp.dt_update = DateTime.Now;
                                        ctx.SaveChanges();

                                        SalvarLogPreCadastrado(ModuloTipo.N_A, Util.GetIPMachine(), LogTipo.INFORMACAO, $"Novo registro: {disp.identificador}");

                                        using (var dispMod = new MiveMex.DB.Repository.DispositivoModuloRepository(ctx))
                                        {
                                            listModSync.ForEach(ModuloSync =>
                                            {
                                                // An insert "I" is queued for this credential on
                                                // every pre-registration module.
                                                dispMod.InsertOrUpdate(disp.id_local, ModuloSync.modulo, "I", disp.dispositivo, false);
                                            });
                                        }
                                    }
                                    else
                                    {
                                        // No free slot: the oldest pre-registration gives its
                                        // place to this credential.
                                        SetNovoPreCadastro(dispositivoIdLocal.Value);
                                    }
                                    #endregion

                                    if (!origemComandoServico)
                                    {
                                        // The credential id is passed as task state, and SERVIDOR
                                        // is tested again inside the task before writing only that
                                        // credential.
                                        Task.Factory.StartNew((id) =>
                                        {
                                            if (GlobalVariables.SERVIDOR) DispositivoController.EscreverDispositivos((int)id);
                                        }, disp.id_local);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged under the HikvisionFacial type whatever module was
                    // involved, and are not rethrown.
                    SalvarLogPreCadastrado(ModuloTipo.HikvisionFacial, null, LogTipo.ERRO, "falha ao gerenciar escrita pré - cadastro: " + ex.Message + "---- - " + ex.StackTrace);
                }
            });
        }

        /// <summary>
        /// Counts facial entries of normal (not pre-registered) users on the device; for Hikvision
        /// this is one entry per user with a face. A null device list becomes an ArgumentException.
        /// </summary>
        public static int GetQtdUserNormalFromModulo(MiveMex.DB.Model.Modulo modulo)
        {
            SalvarLogPreCadastrado((ModuloTipo)modulo.modulo_tipo_id, modulo.ip, LogTipo.INFORMACAO, $"Iniciando contagem de usuários para calcular espaço disponível para novos faciais pré-cadastrados");
            
            var listUserMip = GetDispFromDevice(modulo, false);

            if (listUserMip is not null)
            {
                return listUserMip.Count(x => x.IsUsuarioNormal() && x.tipo_id == (int)TipoDispositivo.Facial);
            }
            throw new ArgumentException($"O modulo não retornou nenhuma listagem!");
        }

        /// <summary>
        /// True while the active pre-registered facial credentials in the database are fewer than
        /// the limit. With a limit of 50: 49 stored gives true, 50 gives false. A limit of 0 or
        /// less always gives false.
        /// </summary>
        private static bool PodeInserirNovoPreCadastro()
        {
            // Loads the limit from the saved parameter or recalculates it when nothing is cached;
            // the return value is not used because the method fills the global.
            if (GlobalVariables.Margem_padrao_pre_cadastro == null)
                GetQtdPreCadastradoSystem(false);

            using (var dbContext = new MiveMex.DB.IntegradorDbContext())
            {
                var qtdCadastrada = dbContext.Dispositivo.Where(x => x.ativo && x.pre_cadastrado && x.tipo_id == (int)TipoDispositivo.Facial).Count();
                return qtdCadastrada < GlobalVariables.Margem_padrao_pre_cadastro.Value;
            }
        }

        /// <summary>
        /// Demotes the active pre-registration with the earliest dt_inicio and promotes the given
        /// credential in one SaveChanges, then queues "D" for the old and "I" for the new on every
        /// pre-registration module, so each device frees the slot before it is reused.
        /// </summary>
        private static void SetNovoPreCadastro(int dispositivo_id_local)
        {
            using(var dbContext = new MiveMex.DB.IntegradorDbContext())
            {
                var dispDb = dbContext.Dispositivo
                    .Where(x => x.pre_cadastrado && x.ativo)
                    .OrderBy(x => x.dt_inicio)
                    .FirstOrDefault();
                dispDb.pre_cadastrado = false;
                dispDb.sincronizado = false;
                dispDb.dt_update = DateTime.Now;


                var dispPreCadastrado = dbContext.Dispositivo.FirstOrDefault(disp => disp.id_local == dispositivo_id_local);
                dispPreCadastrado.pre_cadastrado = true;
                dispPreCadastrado.sincronizado = false;
                dispPreCadastrado.dt_update = DateTime.Now;
                
                dbContext.SaveChanges();


                SalvarLogPreCadastrado(ModuloTipo.N_A, Util.GetIPMachine(), LogTipo.INFORMACAO, $"Novo registro: {dispPreCadastrado.identificador}, antigo: {dispDb.identificador}");

                using (var dispMod = new MiveMex.DB.Repository.DispositivoModuloRepository(dbContext))
                {
                    var listModSync = GetModulosPreCadastradosAtual();

                    listModSync.ForEach(ModuloSync =>
                    {
                        // Removendo dos modulos o pré-cadastro mais antigo
                        dispMod.InsertOrUpdate(dispDb.id_local, ModuloSync.modulo, "D", dispDb.dispositivo, false);

                        // Inserindo os devices para que seja escrito novamente
                        dispMod.InsertOrUpdate(dispPreCadastrado.id_local, ModuloSync.modulo, "I", dispPreCadastrado.dispositivo, false);
                    });
                }
            }
        }

        /// <summary>
        /// Gets the pre-registration limit in three tiers: the cached global, then the saved
        /// parameter when it is a positive integer, then a fresh calculation. resetarContagem skips
        /// the first two. The calculation is capacity minus normal facial users minus margin, from
        /// the module with the smallest limite_registros and the one with the smallest
        /// pre_cadastro_margem, which may differ. Example: capacity 1000, 800 faces, margin 50
        /// gives 150.
        /// </summary>
        private static int GetQtdPreCadastradoSystem(bool resetarContagem)
        {
            try
            {
                using (var dbContext = new MiveMex.DB.IntegradorDbContext())
                {
                    #region Carrega valor do parametro
                    if (GlobalVariables.Margem_padrao_pre_cadastro != null && !resetarContagem)
                        return (int)GlobalVariables.Margem_padrao_pre_cadastro;

                    if(GlobalVariables.Margem_padrao_pre_cadastro == null && !resetarContagem)
                    {
                        var parametroSalvo = dbContext.Parametro.FirstOrDefault(x => x.chave.Equals("qtd_dispositivos_pre_cadastrado"));

                        if (parametroSalvo != null)
                        {
                            var valor = parametroSalvo.valor;
                            // A saved value of 0 or less is ignored, so the next call recalculates
                            // instead of keeping a full limit.
                            if (int.TryParse(valor, out int valorInt) && valorInt > 0)
                            {
                                GlobalVariables.Margem_padrao_pre_cadastro = valorInt;
                                return (int)GlobalVariables.Margem_padrao_pre_cadastro;
                            }
                        }
                    }
                    #endregion
                    
                    // Raised before the device read, which can be slow, so
                    // GerenciarEscritaPreCadastro stays out until the value is ready or the catch
                    // lowers the flag.
                    CalculandoLimitePadraoPreCadastro = true;

                    SalvarLogPreCadastrado(ModuloTipo.N_A, Util.GetIPMachine(), LogTipo.INFORMACAO, "Obtendo limite de registros pré-cadastrado disponível.");

                    var listModSync = GetModulosPreCadastradosAtual();

                    if (!listModSync.Any())
                        throw new ArgumentException($"Não existem modulos ativos com pré-cadastro para executar esta ação.");


                    SalvarLogPreCadastrado(ModuloTipo.N_A, Util.GetIPMachine(), LogTipo.INFORMACAO, $"Quantidade de modulos que estao ativo o pré-cadastro: {listModSync.Count()}");

                    // ToList moves the ordering into memory; modules without a limit or margin are
                    // left out of their selection.
                    var moduloMenorCapacidade = listModSync
                        .Where(x => x.limite_registros != null)
                        .ToList()
                        .OrderBy(x => x.limite_registros)
                        .FirstOrDefault();

                    var moduloMenorMargem = listModSync
                        .Where(x => x.pre_cadastro_margem != null)
                        .ToList()
                        .OrderBy(x => x.pre_cadastro_margem)
                        .FirstOrDefault();

                    // Either module is null when no module defines that field, and the
                    // NullReferenceException that follows is caught below.
                    SalvarLogPreCadastrado(ModuloTipo.N_A, Util.GetIPMachine(), LogTipo.INFORMACAO, $"Modulo com menor capacidade {moduloMenorCapacidade.nome}, modulo menor margem {moduloMenorMargem.nome}");

                    // The user count is read from the module with the smallest capacity only, and
                    // that read throws when the device returns no list.
                    var qtdUserModulo = GetQtdUserNormalFromModulo(moduloMenorCapacidade);
                    var limiteRegistros = (int)moduloMenorCapacidade.limite_registros;
                    var margemModMenor = (int)moduloMenorMargem.pre_cadastro_margem;


                    // No lower bound is applied, so the stored limit can be zero or negative,
                    // which blocks every new pre-registration.
                    GlobalVariables.Margem_padrao_pre_cadastro = limiteRegistros - qtdUserModulo - margemModMenor;

                    var parametro = dbContext.Parametro.FirstOrDefault(x => x.chave.Equals("qtd_dispositivos_pre_cadastrado"));
                    parametro = parametro == null ? new MiveMex.DB.Model.Parametro() : parametro;

                    parametro.chave = "qtd_dispositivos_pre_cadastrado";
                    parametro.valor = GlobalVariables.Margem_padrao_pre_cadastro.ToString();

                    // AddOrUpdate from Entity Framework migrations inserts the parameter when new
                    // and updates it otherwise, so the calculated limit survives a restart.
                    dbContext.Parametro.AddOrUpdate(parametro);
                    dbContext.SaveChanges();

                    CalculandoLimitePadraoPreCadastro = false;
                    SalvarLogPreCadastrado(ModuloTipo.N_A, Util.GetIPMachine(), LogTipo.INFORMACAO, $"Limite de registros obtidos: {GlobalVariables.Margem_padrao_pre_cadastro.Value}");
                    return (int)GlobalVariables.Margem_padrao_pre_cadastro;
                }
            }
            catch(Exception ex)
            {
                SalvarLogPreCadastrado(ModuloTipo.N_A, Util.GetIPMachine(), LogTipo.INFORMACAO, "Erro ao obter o numero padrao de pré-cadastro" + ex.Message + "----" + ex.StackTrace);
                // The flag is lowered before the exception is rethrown, so a failed calculation
                // does not block later pre-registrations.
                CalculandoLimitePadraoPreCadastro = false;
                throw ex;
            }
        }

        /// <summary>
        /// Reads the saved module set as semicolon-separated ids: "3;7;12" gives [3, 7, 12]. A
        /// missing or blank value gives null, and a non-numeric piece makes int.Parse throw.
        /// </summary>
        private static List<int> GetUltimoModuloPreCadastrados()
        {
            using (var dbContext = new MiveMex.DB.IntegradorDbContext())
            {
                var parametro = dbContext.Parametro.FirstOrDefault(x => x.chave.Equals("modulos_ultimo_pre_cadastro"));

                if (parametro == null || string.IsNullOrWhiteSpace(parametro.valor))
                    return null;

                return parametro.valor.Split(';').Select(x => int.Parse(x)).ToList();
            }
        }

        /// <summary>
        /// On the first call (nothing saved) it stores the current module set and returns true.
        /// Afterwards it compares sets ignoring order: saved "3;7" against [7, 3] is false, and
        /// against [3, 7, 9] is true. A changed set is reported but not saved here.
        /// </summary>
        private static bool NovoConjuntoDeModulosPreCadastro()
        {
            try
            {
                var modulosAtivosDb = GetModulosPreCadastradosAtual().Select(x => x.modulo).ToList();
                var ultimoConjunto = GetUltimoModuloPreCadastrados();
                
                if(ultimoConjunto == null || !ultimoConjunto.Any())
                {
                    using (var dbContext = new MiveMex.DB.IntegradorDbContext())
                    {
                        var parametro = dbContext.Parametro.FirstOrDefault(x => x.chave.Equals("modulos_ultimo_pre_cadastro"));
                        if (parametro == null)
                            parametro = new MiveMex.DB.Model.Parametro();

                        parametro.chave = "modulos_ultimo_pre_cadastro";
                        parametro.valor = string.Join(";", modulosAtivosDb);

                        dbContext.Parametro.AddOrUpdate(parametro);
                        dbContext.SaveChanges();
                        
                        return true;
                    }
                }

                return !new HashSet<int>(modulosAtivosDb).SetEquals(ultimoConjunto);
            }
            catch (Exception ex)
            {
                SalvarLogPreCadastrado(ModuloTipo.N_A, Util.GetIPMachine(), LogTipo.ERRO, "Erro ao verificar se mudou o conjunto de modulo pré-cadastrado!!! " + ex.Message + "----" + ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Parses with the current culture, matching SetUltimaDtContagem's DateTime.Now.ToString();
        /// a missing or unparsable value gives null.
        /// </summary>
        private static DateTime? GetUltimaDtContagem()
        {
            using (var dbContext = new MiveMex.DB.IntegradorDbContext())
            {
                var parametro = dbContext.Parametro.Where(x => x.chave == "dt_ultima_contagem_pre_cadastro").FirstOrDefault();
                if (parametro == null) return null;

                if (DateTime.TryParse(parametro.valor, out DateTime dtValida))
                {
                    return dtValida;
                }

                return null;
            }
        }

        /// <summary>
        /// Stores the current local time in the current culture's default format, which
        /// GetUltimaDtContagem reads back with TryParse.
        /// </summary>
        private static void SetUltimaDtContagem()
        {
            using (var dbContext = new MiveMex.DB.IntegradorDbContext())
            {
                var parametro = dbContext.Parametro.Where(x => x.chave == "dt_ultima_contagem_pre_cadastro").FirstOrDefault();
                if (parametro == null)
                    parametro = new MiveMex.DB.Model.Parametro();

                parametro.chave = "dt_ultima_contagem_pre_cadastro";
                parametro.valor = DateTime.Now.ToString();

                dbContext.Parametro.AddOrUpdate(parametro);
                dbContext.SaveChanges();
            }
        }

        /// <summary>
        /// Prefixes every pre-registration log entry, so they can be filtered together.
        /// </summary>
        private static void SalvarLogPreCadastrado(ModuloTipo moduloTipo, string ip, LogTipo logTipo, string descricao)
        {
            Support.LogManager.Add(moduloTipo, ip, logTipo, "Pré-cadastro - " + descricao);
        }

        /// <summary>
        /// Corrects stored device ids for Mip tags. A system tag whose serial equals that of an
        /// active device tag with a different identifier gets the device's identifier written into
        /// its DispositivoModulo row for this module (status other than 4), marked unsynchronized.
        /// Example: system serial "00AB" with id 12 and device "00ab" with id 37 updates the row to
        /// 37.
        /// </summary>
        private static void AjustarIdentificadorDipositivoMip(List<DispositivoAuditoria> listaDispositivoDB, List<DispositivoDevice> listaDevice, int moduloId)
        {
            // Caso exista um cartao que não tenha o id_mip vinculado na tabela dispositivo_modulo, sera setado a tabela após um comparativo entre
            // o serial da tabela dispositivo_modulo e do mip, caso sejam iguais será utilizado o id deste ultimo.
            using (var dbContext = new MiveMex.DB.IntegradorDbContext())
            {
                var listIdErrado = listaDispositivoDB
                    .Where(x => x.tipo_id == (int)TipoDispositivo.Tag)                            // Apenas cartoes
                    .Where(x => listaDevice.Any(y => y.CompararSerialIgual(x.serial) && x.identificador_equipamento_id != y.identificador_equipamento_id && y.ativo))  // Seriais iguais e com o id vinculado na tabela dispositivo_modulo
                    .ToList();

                foreach (var dispIdErrado in listIdErrado)
                {
                    var dispMod = dbContext.DispositivoModulo.FirstOrDefault(dispMod => dispMod.dispositivo_id_local == dispIdErrado.dispositivo_id_local && dispMod.status != 4 && dispMod.modulo_id == moduloId);
                    // This cannot be null: the filter that built listIdErrado already required an
                    // active device tag with the same serial and a different identifier.
                    var dispDevice = listaDevice.FirstOrDefault(dispDevice => dispDevice.ativo && dispDevice.CompararSerialIgual(dispIdErrado.serial) && dispDevice.identificador_equipamento_id != dispIdErrado.identificador_equipamento_id);

                    if (dispMod != null)
                    {
                        // Rows already holding the device id are left untouched; each change is
                        // saved on its own.
                        if (dispMod.equipamento_dispositivo_id != (int)dispDevice.identificador_equipamento_id)
                        {
                            dispMod.equipamento_dispositivo_id = (int)dispDevice.identificador_equipamento_id;
                            dispMod.sincronizado = false;
                            dispMod.dt_update = DateTime.Now;
                            dbContext.SaveChanges();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes a plain-text report: counts of orphans and writes per type, then one table of
        /// entries to write and one of entries to remove, with column widths fitted to the data.
        /// Null orphan types become -1 on the shared objects themselves, which later deletion code
        /// sees. An existing file for the same module is overwritten.
        /// </summary>
        public static void EscreverRelatorioAuditoria(string nomeDoArquivo, List<DispositivoAuditoria> listCadastro, List<DispositivoDevice> listExclusao)
        {
            nomeDoArquivo = GlobalVariables.AUDITORIA_PATH + nomeDoArquivo;

            // Tratando os dados que serão escritos
            listCadastro = listCadastro.OrderBy(x => x.nome).ToList();
            // -1 marks a user-level orphan and prints as "Usuário"; the new ordered list still
            // holds the same objects, so the change reaches the caller's list.
            listExclusao.ForEach(x => x.tipo_id = x.tipo_id ?? -1);
            listExclusao = listExclusao.OrderBy(x => x.nome).ToList();
            // ---------------------

            string dadosParaArquivo = "Quantidade de órfãos\n------------------------\n";

            // Bare-user orphans are counted under "Usuários:" and again as a "Usuário" row by the
            // grouping below.
            dadosParaArquivo += string.Format("{0,-11} {1,3}\n", "Usuários:", listExclusao.Where(x => x.tipo_id == -1).Count());
            var groupExclusao = listExclusao.GroupBy(dispDelecao => (int?)dispDelecao.tipo_id).Select(x => new { tipo = x.Key, qtd = x.Count() }).ToList();
            foreach(var item in groupExclusao)
            {
                // A type prints as its TipoDispositivo name with underscores turned into spaces.
                dadosParaArquivo += string.Format("{0,-11} {1,3}\n", item.tipo != -1 ? ((TipoDispositivo)(byte)item.tipo).ToString().Replace("_", " "): "Usuário", item.qtd);
            }
            dadosParaArquivo += "\n";

            dadosParaArquivo += "Dados dos cadastros\n------------------------\n";

            // This total is every entry to write, not distinct users.
            dadosParaArquivo += string.Format("{0,-11} {1,3}\n", "Usuários", listCadastro.Count());

            var group = listCadastro.GroupBy(x => x.tipo_id).Select(x => new {tipo = x.Key, qtd = x.Count() }).ToList();
            foreach (var item in group)
            {
                dadosParaArquivo += string.Format("{0,-11} {1,3}\n", item.tipo != -1 ? ((TipoDispositivo)(byte)item.tipo).ToString().Replace("_", " ") : "Usuário", item.qtd);
            }
            dadosParaArquivo += "\n";
            
            if (listCadastro != null && listCadastro.Any())
            {
                // Calcula o tamanho máximo para cada coluna, garantindo que nenhum seja menor que os tamanhos mínimos definidos
                int maxDispositivoIdLocalWidth = Math.Max(10, listCadastro.Max(x => x.dispositivo_id_local.ToString().Length));
                int maxUserIdWidth = Math.Max(10, listCadastro.Max(x => (x.user_id ?? "").Length));
                int maxNomeWidth = Math.Max(30, listCadastro.Max(x => (x.nome ?? "").Length));
                int maxSerialWidth = Math.Max(15, listCadastro.Max(x => (x.serial ?? "").Length));
                int maxTipoWidth = Math.Max(10, listCadastro.Max(x => ((TipoDispositivo)(byte)x.tipo_id).ToString().Replace("_", " ").Length));
                int maxMotivoWidth = Math.Max(15, listCadastro.Max(x => (x.motivoCadastro ?? "").Length));
                
                //calcula o tamanho total
                string line = "*" + new string('_', maxDispositivoIdLocalWidth + maxUserIdWidth + maxNomeWidth + maxSerialWidth + maxTipoWidth + maxMotivoWidth + 19 - 2) + "*" + "\n";
                //Adiciona a descricao de quantos serão cadastrados
                dadosParaArquivo += $">>> Sistema vai cadastrar {listCadastro.Count} <<<\n";
                
                //adiciona a linha superior
                dadosParaArquivo += line.Replace("*", "_");
                // Cabeçalho
                dadosParaArquivo += string.Format($"| {{0,-{maxDispositivoIdLocalWidth}}} | {{1,-{maxUserIdWidth}}} | {{2,-{maxNomeWidth}}} | {{3,-{maxSerialWidth}}} | {{4,-{maxTipoWidth}}} | {{5,-{maxMotivoWidth}}} |\n", "ID LOCAL", "USERID", "IDENTIFICADOR", "SERIAL", "TIPO", "MOTIVO");
                // The separator under the header keeps '*' at both ends, while the top and bottom
                // borders use underscores throughout.
                dadosParaArquivo += line;
                //Linhas
                foreach (var item in listCadastro)
                {
                    dadosParaArquivo += string.Format($"| {{0,-{maxDispositivoIdLocalWidth}}} | {{1,-{maxUserIdWidth}}} | {{2,-{maxNomeWidth}}} | {{3,-{maxSerialWidth}}} | {{4,-{maxTipoWidth}}} | {{5,-{maxMotivoWidth}}} |\n", item.dispositivo_id_local, item.user_id, item.nome, item.serial, ((TipoDispositivo)(byte)item.tipo_id).ToString().Replace("_", " "), item.motivoCadastro);
                }
                //adiciona a linha inferior
                dadosParaArquivo += line.Replace("*", "_");
                dadosParaArquivo += "\n"; // Espaço entre as tabelas
            }

            
            if (listExclusao != null && listExclusao.Any())
            {
                // The exclusion table's first column shows the device identifier (0 when none),
                // not the local id used in the write table.
                int maxDispositivoIdLocalWidth = Math.Max(10, listExclusao.Max(x => (x.identificador_equipamento_id ?? 0).ToString().Length));
                int maxUserIdWidth = Math.Max(10, listExclusao.Max(x => (x.user_id ?? "").Length));
                int maxNomeWidth = Math.Max(30, listExclusao.Max(x => (x.nome ?? "").Length));
                int maxSerialWidth = Math.Max(15, listExclusao.Max(x => (x.serial ?? "").Length));
                int maxTipoWidth = Math.Max(15, listExclusao.Max(x => (x.tipo_id ?? -1) == -1 ? "Usuário".Length : ((TipoDispositivo)(byte)x.tipo_id).ToString().Replace("_", " ").Length));
                int maxMotivoWidth = Math.Max(15, listExclusao.Max(x => (x.motivo_exclusao ?? "").Length));

                string line = "*" + new string('_', maxDispositivoIdLocalWidth + maxUserIdWidth + maxNomeWidth + maxSerialWidth + maxTipoWidth + maxMotivoWidth + 19 - 2) + "*" + "\n";

                dadosParaArquivo += $">>> Sistema vai excluir {listExclusao.Count} <<<\n\n";

                //adiciona a linha superior
                dadosParaArquivo += line.Replace("*", "_");
                // Cabeçalho
                dadosParaArquivo += string.Format($"| {{0,-{maxDispositivoIdLocalWidth}}} | {{1,-{maxUserIdWidth}}} | {{2,-{maxNomeWidth}}} | {{3,-{maxSerialWidth}}} | {{4,-{maxTipoWidth}}} | {{5,-{maxMotivoWidth}}} |\n", "ID DISP", "USERID", "IDENTIFICADOR", "SERIAL", "TIPO", "MOTIVO");
                dadosParaArquivo += line;
                // Linhas
                foreach (var item in listExclusao)
                {
                    // Serials are upper-cased only in this table; the objects are not changed.
                    dadosParaArquivo += string.Format($"| {{0,-{maxDispositivoIdLocalWidth}}} | {{1,-{maxUserIdWidth}}} | {{2,-{maxNomeWidth}}} | {{3,-{maxSerialWidth}}} | {{4,-{maxTipoWidth}}} | {{5,-{maxMotivoWidth}}} |\n", (item.identificador_equipamento_id ?? 0), item.user_id, item.nome, item.serial?.ToUpper(), (item.tipo_id ?? -1) == -1 ? "Usuário" : ((TipoDispositivo)(byte)item.tipo_id).ToString().Replace("_", " "), item.motivo_exclusao);
                }
                // adiciona a linha inferior
                dadosParaArquivo += line.Replace("*", "_");
            }
            System.IO.File.WriteAllText(nomeDoArquivo, dadosParaArquivo);
        }

        /// <summary>
        /// On a background task, posts the given pairs in blocks of 100 with a request built from
        /// the last sync time and the global session settings: 250 pairs go out as blocks of 100,
        /// 100 and 50. Exceptions stay inside the task.
        /// </summary>
        private static void SincronizarPreCadastro(List<(int, bool)> listDispositivoId)
        {
            Task.Factory.StartNew((list) =>
            {
                using (var dbContext = new MiveMex.DB.IntegradorDbContext())
                {
                    var dataPadrao = new DateTime(2010, 1, 1);
                    var parametro = dbContext.Parametro.FirstOrDefault(x => x.chave == "ultima_sincronizacao");

                    // The saved value must be in the sortable "s" format, read with the invariant
                    // culture; otherwise ParseExact throws. A missing parameter falls back to the
                    // fixed default above.
                    DateTime ultimaSincronizacao = parametro != null
                        ? DateTime.ParseExact(parametro.valor, "s", CultureInfo.InvariantCulture)
                        : dataPadrao;

                    var request = new Sincronismo.Models.Request()
                    {
                        token = GlobalVariables.Token,
                        data = ultimaSincronizacao.ToString("s"),
                        versao = GlobalVariables.VERSAO,
                        usuario = GlobalVariables.PessoaLogada?.pessoa,
                        modulo = new Sincronismo.Models.IcaModulo() { cond = GlobalVariables.ID_CONDOMINIO, modulo = 0 },
                        configuracao = GlobalVariables.CONFIGURACAO_CONDOMINIO
                    };

                    // A token from SincronizacaoDados is passed alongside the request, which
                    // already carries GlobalVariables.Token.
                    var token = SincronizacaoDados.getToken();
                    var listaRestante = (List<(int, bool)>)list;
                    int pagina = 1;
                    int tamanhoBloco = 100;

                    // Envia os dispositivos em blocos
                    while (listaRestante.Any())
                    {
                        var bloco = listaRestante.Take(tamanhoBloco).ToList();
                        SincronizacaoDados.postDispositivosPreCadastrado(token, request, bloco);
                        // The next block is taken from the original list by skipping 100 times the
                        // pages already sent, and the loop ends once that comes back empty.
                        listaRestante = ((List<(int, bool)>)list).Skip(tamanhoBloco * pagina).ToList();
                        pagina++;
                    }
                }
            }, listDispositivoId);
        }

        /// <summary>
        /// Fills identificador_equipamento_id on the system entries. Camera, Mip1000 and Intelbras
        /// facial read it from this module's DispositivoModulo row (status other than 4), and the
        /// card controller uses the credential's device_id. Entries are changed in place, and each
        /// entry costs one query.
        /// </summary>
        private static void GetIdentificadorEquipamentoId(MiveMex.DB.Model.Modulo modulo, ref List<DispositivoAuditoria> l)
        {
            using (var dbContext = new MiveMex.DB.IntegradorDbContext())
            {
                switch ((ModuloTipo?)modulo.modulo_tipo_id)
                {
                    case ModuloTipo.CameraIntelbras:
                    case ModuloTipo.IntelbrasBiometriaMip1000:
                    case ModuloTipo.FacialIntelbrasBio:
                        foreach (var disp in l)
                        {
                            disp.identificador_equipamento_id = dbContext.DispositivoModulo
                                .Where(x => x.status != 4 && x.modulo_id == modulo.modulo && x.dispositivo_id_local == disp.dispositivo_id_local)
                                .Select(x => x.equipamento_dispositivo_id)
                                .FirstOrDefault();
                        }
                        break;

                    case ModuloTipo.CredIntelbras:
                        l.ForEach(i =>
                        {
                            i.identificador_equipamento_id = dbContext.Dispositivo.FirstOrDefault(x => x.id_local == i.dispositivo_id_local).device_id;
                        });
                        break;
                }
            }
        }

        /// <summary>
        /// Only for Com5R modules: each entry whose credential has a first fingerprint gets it as
        /// Base64 in str_finger_print_template, and the other entries are left unchanged.
        /// </summary>
        private static void GetTemplateBiometria(MiveMex.DB.Model.Modulo modulo, ref List<DispositivoAuditoria> l)
        {
            using (var dbContext = new MiveMex.DB.IntegradorDbContext())
            {
                if (modulo.modulo_tipo_id == (int)ModuloTipo.IntelbrasBiometriaCom5R)
                {
                    l.ForEach(i =>
                    {
                        var disp = dbContext.Dispositivo.FirstOrDefault(x => x.id_local == i.dispositivo_id_local && x.fingerprint1 != null);
                        if (disp?.fingerprint1 != null)
                        {
                            i.str_finger_print_template = Convert.ToBase64String(disp.fingerprint1);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// The system side of an audit: one expected credential with owner, type, serial and device
        /// identifier. Clone uses MemberwiseClone, a shallow copy of the fields.
        /// </summary>
        public class DispositivoAuditoria : ICloneable
        {
            public string contador_controle { get; set; } = "";
            public int dispositivo_id_local { get; set; }
            public int id_local_dono_dispositivo { get; set; }
            public string user_id { get; set; }
            public string nome { get; set; }
            public string foto { get; set; }
            public int? tipo_id { get; set; }
            public int bloco_id { get; set; }
            public int unidade_id { get; set; }
            public string serial { get; set; }
            public int? dispositivoId_web { get; set; }
            public int unidade_ca { get; set; }
            public int? unidade_tipo { get; set; }
            /// <summary>
            /// Compared through IdentificadorEquals; on a device entry a null value means it
            /// matches any system identifier.
            /// </summary>
            public long? identificador_equipamento_id { get; set; }
            public string str_finger_print_template { get; set; }
            /// <summary>
            /// Set by GetListEscrita to the reason the entry is written, and printed in the
            /// report's MOTIVO column.
            /// </summary>
            public string motivoCadastro { get; set; } = null;
            public DispositivoAuditoriaDono tipo_dono { get; set; }

            public object Clone()
            {
                return this.MemberwiseClone();
            }
        }

        /// <summary>
        /// The device side of an audit. It adds an active flag, the orphan reason and a user-level
        /// delete flag, and holds the matching rules GetListEscrita, GetDispOrfao and the deletion
        /// code share.
        /// </summary>
        public class DispositivoDevice : DispositivoAuditoria
        {
            /// <summary>
            /// Defaults to true, so device branches that never set it produce active entries.
            /// </summary>
            public bool ativo { get; set; } = true;
            public string motivo_exclusao { get; set; }
            /// <summary>
            /// Set only by GetDispOrfao when no system entry matches; the deletion code then
            /// removes the user record and not just one credential.
            /// </summary>
            public bool exclui_usuario { get; set; }
            public bool pre_cadastrado { get; set; }

            /// <summary>
            /// A null type marks a bare user record with no credential.
            /// </summary>
            public bool UsuarioComDispositivo()
            {
                return tipo_id != null;
            }

            /// <summary>
            /// Serials are checked for every credential type except face and fingerprint, whose
            /// serial is the user id.
            /// </summary>
            public bool TipoValidaSerial()
            {
                if (!UsuarioComDispositivo()) return false;

                if (tipo_id == (int)TipoDispositivo.Facial || tipo_id == (int)TipoDispositivo.Biometria) return false;

                return true;
            }

            /// <summary>
            /// Compares user ids while ignoring case. A null id on either side (a credential whose
            /// holder has no MoradorModulo row for the module) matches nothing.
            /// </summary>
            public bool IdUsuarioIgualA(string userIdComparacao)
            {
                return this.user_id != null && userIdComparacao != null && this.user_id.ToLower().Equals(userIdComparacao.ToLower());
            }

            /// <summary>
            /// Blank or null serials on both sides count as equal, because both become "".
            /// Otherwise the comparison ignores case: "AB12" equals "ab12".
            /// </summary>
            public bool CompararSerialIgual(string serialComparcao)
            {
                string Serial = this.serial;
                string SerialComparacao = serialComparcao;

                if(string.IsNullOrWhiteSpace(Serial))
                    Serial = "";

                if (string.IsNullOrWhiteSpace(SerialComparacao))
                    SerialComparacao = "";

                return Serial.ToLower().Equals(SerialComparacao?.ToLower());
            }
            
            public bool TipoDispositivoIgual(int tipoID)
            {
                // A null type on this entry never equals any type id.
                return this.tipo_id == tipoID;
            }
            
            public bool IsUsuarioNormal()
            {
                return !this.pre_cadastrado;
            }
            
            public bool IsUsuarioPreCadastrado()
            {
                return this.pre_cadastrado;
            }

            private bool ValidaIdentidadeEquipamento()
            {
                return this.identificador_equipamento_id != null;
            }
            
            /// <summary>
            /// Works in one direction only. An entry without an identifier matches anything; one
            /// with an identifier needs an equal, non-null value. Examples: 37 vs 37 is true, 37 vs
            /// null is false, null vs 99 is true.
            /// </summary>
            public bool IdentificadorEquals(long? value)
            {
                if(ValidaIdentidadeEquipamento())
                {
                    if (value == null) return false;

                    return this.identificador_equipamento_id.Value.Equals(value);
                }
                return true;
            }
        }
    }
}
