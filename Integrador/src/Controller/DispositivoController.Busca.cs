/*
 * Finds access credentials (Dispositivo rows) in the local integrator database from what an access
 * device reports, and sets up static state shared by the DispositivoController partial class.
 * GetDispositivoDB opens its own IntegradorDbContext for each call and picks a matching rule by
 * module type. A credential is matched either through a MoradorModulo row found by the reported
 * user id, comparing its resident, visitor and authorization local ids, or directly by the card
 * serial. The static constructor creates the wait handle, the WaitManager built on it, the device
 * id list and the lock object before any static member is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Utility;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using MiveMex.Support;
using Dispositivo = MiveMex.DB.Model.Dispositivo;
using DispositivoModulo = MiveMex.DB.Model.DispositivoModulo;
using Integrador.Sincronismo;
using static Integrador.Controller.Nice.GuaritaController;
using Integrador.Sincronismo.Models;
using NPOI.Util;
using MiveMex.Model;
using Integrador.Controller.Nice;
using Modulo = MiveMex.DB.Model.Modulo;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;
using MoradorModulo = MiveMex.DB.Model.MoradorModulo;
using Receptor = MiveMex.DB.Model.Receptor;
using ReceptorSaida = MiveMex.DB.Model.ReceptorSaida;
using ReceptorSaidaGrupo = MiveMex.DB.Model.ReceptorSaidaGrupo;
using Request = Integrador.Sincronismo.Models.Request;
using Visitante = MiveMex.DB.Model.Visitante;

namespace Integrador.Controller
{
    public static partial class DispositivoController
    {
        /// <summary>
        /// Adds a device id to the fields of the sincronismo Request.
        /// </summary>
        public class RequestComIdVisitante : Request
        {
            public int dispositivoId { get; set; }
        }
        /// <summary>
        /// Returns the first active match, or null when nothing matches or the module type has no
        /// case below. The user id is compared as text with MoradorModulo.userid, so 42 matches the
        /// row with userid "42".
        /// </summary>
        public static Dispositivo GetDispositivoDB(ModuloTipo moduloTipo, TipoDispositivo tipoDispositivo, string serial, long? moradorModuloUserId = null, int? condominioId = null, int? moduloId = null)
        {
            MoradorModulo moradorModulo;
            Dispositivo dispositivoEncontrado;
            using (var context = new IntegradorDbContext())
            {
                switch (moduloTipo)
                {
                    case ModuloTipo.BIO_CLOUD:
                    case ModuloTipo.INTELBRAS_BIOMETRIA:
                    {
                        // Here the lookup is limited to moduloId and ordered by id_local
                        // descending, so when several rows share a userid the newest one for this
                        // module wins.
                        moradorModulo = context.MoradorModulo.OrderByDescending(x => x.id_local).FirstOrDefault(x => moradorModuloUserId != null && x.userid == moradorModuloUserId.ToString() && x.modulo_id == moduloId);
                        // The row's three local ids are copied into plain variables for the
                        // Dispositivo query. With no row found they are all null and morModExiste
                        // is false, which turns off the user-id branch so a credential with all
                        // three ids null cannot match by accident.
                        int? moradorIdLocal = moradorModulo?.morador_id_local;
                        int? visitanteIdLocal = moradorModulo?.visitante_id_local;
                        int? autorizacaoIdLocal = moradorModulo?.autorizacao_acesso_id_local;
                        bool morModExiste = moradorModulo != null;
                        // The first branch needs the requested type and all three ids equal. The
                        // second applies only to TAG or FOB reads and accepts an active credential
                        // of any type whose non-empty serial equals the lowercased reading, e.g. a
                        // TAG read of "AB12" finds a row stored as "ab12".
                        dispositivoEncontrado = context.Dispositivo.Where(dispositivo => dispositivo.ativo && ((dispositivo.tipo_id == (int)tipoDispositivo && moradorModuloUserId != null && morModExiste && moradorIdLocal == dispositivo.morador_id_local && visitanteIdLocal == dispositivo.visitante_id_local && autorizacaoIdLocal == dispositivo.autorizacao_acesso_id_local) || new[] { TipoDispositivo.TAG, TipoDispositivo.FOB }.Contains(tipoDispositivo) && dispositivo.serial != null && dispositivo.serial != "" && dispositivo.serial == serial.ToLower())).FirstOrDefault();
                        break;
                    }
                    case ModuloTipo.APIP100:
                    case ModuloTipo.CENTRAL_IP:
                    case ModuloTipo.CENTRAL_AGL_BRX:
                    case ModuloTipo.ZKTECO:
                    {
                        // Unlike BIO_CLOUD, this lookup has no ordering. Given moduloId, it is limited
                        // to that module's users and the users without a module, as the writers use.
                        moradorModulo = context.MoradorModulo.FirstOrDefault(x => moradorModuloUserId != null && x.userid == moradorModuloUserId.ToString() && (moduloId == null || x.modulo_id == moduloId || x.modulo_id == null));
                        // Copied out for the same reason as in the BIO_CLOUD case: a missing row
                        // leaves them null and disables the user-id branch.
                        int? moradorIdLocal = moradorModulo?.morador_id_local;
                        int? visitanteIdLocal = moradorModulo?.visitante_id_local;
                        int? autorizacaoIdLocal = moradorModulo?.autorizacao_acesso_id_local;
                        bool morModExiste = moradorModulo != null;
                        dispositivoEncontrado = context.Dispositivo.Where(dispositivo => dispositivo.ativo && ((dispositivo.tipo_id == (int)tipoDispositivo && moradorModuloUserId != null && morModExiste && moradorIdLocal == dispositivo.morador_id_local && visitanteIdLocal == dispositivo.visitante_id_local && autorizacaoIdLocal == dispositivo.autorizacao_acesso_id_local) || new[] { TipoDispositivo.TAG, TipoDispositivo.FOB }.Contains(tipoDispositivo) && dispositivo.serial != null && dispositivo.serial != "" && dispositivo.serial == serial.ToLower())).FirstOrDefault();
                        break;
                    }
                    case ModuloTipo.WIEGAND_CLOUD:
                    case ModuloTipo.WIEGAND_CLOUD_EXA:
                    {
                        // Here the MoradorModulo lookup is filtered neither by module nor by
                        // order, so the first row with that userid is used.
                        moradorModulo = context.MoradorModulo.FirstOrDefault(x => moradorModuloUserId != null && x.userid == moradorModuloUserId.ToString());
                        int? moradorIdLocal = moradorModulo?.morador_id_local;
                        int? visitanteIdLocal = moradorModulo?.visitante_id_local;
                        int? autorizacaoIdLocal = moradorModulo?.autorizacao_acesso_id_local;
                        bool morModExiste = moradorModulo != null;
                        // For TAG or KEYPAD reads, either serial or serial_wiegand may equal the
                        // lowercased reading; this branch has no empty-serial check.
                        dispositivoEncontrado = context.Dispositivo.Where(dispositivo => dispositivo.ativo && ((dispositivo.tipo_id == (int)tipoDispositivo && moradorModuloUserId != null && morModExiste && moradorIdLocal == dispositivo.morador_id_local && visitanteIdLocal == dispositivo.visitante_id_local && autorizacaoIdLocal == dispositivo.autorizacao_acesso_id_local)
                             || (new[] { TipoDispositivo.TAG, TipoDispositivo.KEYPAD }.Contains(tipoDispositivo) && (dispositivo.serial == serial.ToLower() || dispositivo.serial_wiegand == serial.ToLower()))
                        )).FirstOrDefault();
                        break;
                    }
                    case ModuloTipo.SP300:
                        // SP300 ignores the requested type and the user id: any active RFID or
                        // PROX credential whose non-empty serial equals the reading exactly,
                        // without lowercasing, is returned.
                        dispositivoEncontrado = context.Dispositivo.FirstOrDefault(dispDb => dispDb.ativo && (dispDb.tipo_id == Constants.DISPOSITIVO_TIPO_RFID || dispDb.tipo_id == Constants.DISPOSITIVO_TIPO_PROX) && dispDb.serial == serial && dispDb.serial != null && dispDb.serial != "");
                        break;
                    case ModuloTipo.VIRDI_BIOMETRIA:
                    case ModuloTipo.VIRDI_CONTROLADORA:
                        // Virdi terminals report the card text that was written to them, the credential's serial.
                        dispositivoEncontrado = context.Dispositivo.FirstOrDefault(dispDb => dispDb.ativo && dispDb.tipo_id == (int)tipoDispositivo && dispDb.serial != null && dispDb.serial.ToLower() == serial.ToLower());
                        break;
                    case ModuloTipo.INTELBRAS_FACIAL:
                    case ModuloTipo.INTELBRAS_COMPACTO:
                    {
                        // The Intelbras writer gives the terminal each person as a user whose UserID is the
                        // MoradorModulo userid (faces, fingerprints) and each card or QR code as a card number
                        // equal to the credential's serial, so a card read (a passive tag in the event) or a QR
                        // code is found by that serial whatever card type the credential has.
                        moradorModulo = context.MoradorModulo.FirstOrDefault(x => moradorModuloUserId != null && x.userid == moradorModuloUserId.ToString());
                        int? moradorIdLocal = moradorModulo?.morador_id_local;
                        int? visitanteIdLocal = moradorModulo?.visitante_id_local;
                        int? autorizacaoIdLocal = moradorModulo?.autorizacao_acesso_id_local;
                        bool morModExiste = moradorModulo != null;
                        // Computed outside the query so it reaches the database as a plain
                        // boolean.
                        bool porSerial = new[] { TipoDispositivo.TAG, TipoDispositivo.CARTAO, TipoDispositivo.QR_CODE }.Contains(tipoDispositivo);
                        // Here the serial is compared exactly as received, with no lowercasing,
                        // unlike the BIO_CLOUD and Wiegand cases.
                        dispositivoEncontrado = context.Dispositivo.Where(dispositivo => dispositivo.ativo && ((dispositivo.tipo_id == (int)tipoDispositivo && moradorModuloUserId != null && morModExiste && moradorIdLocal == dispositivo.morador_id_local && visitanteIdLocal == dispositivo.visitante_id_local && autorizacaoIdLocal == dispositivo.autorizacao_acesso_id_local) || porSerial && dispositivo.serial != null && dispositivo.serial != "" && dispositivo.serial == serial)).FirstOrDefault();
                        break;
                    }
                    default:
                        return null;
                }
            }
            return dispositivoEncontrado;
        }
        
        /// <summary>
        /// Only WIEGAND_CLOUD yields a result: the credentials are first limited to the current
        /// condominium (and its parent, through GlobalVariables.COND_PAI), then an active biometric
        /// credential with the fixed serial literal is taken. Every other module type returns null.
        /// </summary>
        public static Dispositivo GetBiometroDB(ModuloTipo moduloTipo, byte[] fingerPrint)
        {
            using (var context = new IntegradorDbContext())
            {

                switch (moduloTipo)
                {
                    case ModuloTipo.WIEGAND_CLOUD:
                        return Predicate.WhereCondominioId(context.Dispositivo, GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI, null).Where(dispositivo => dispositivo.ativo && (dispositivo.tipo_id == Constants.DISPOSITIVO_TIPO_BIOMETRIA  && dispositivo.serial == "7812651")).FirstOrDefault();
                }
            }
            return null;
        }

        /// <summary>
        /// Created unsignaled and manual-reset in the static constructor. Once set, it stays
        /// signaled until it is reset explicitly.
        /// </summary>
        private static EventWaitHandle eventWaitHandle;
        
        /// <summary>
        /// Built on the handle above with GlobalVariables.TEMPO_TIMEOUT_COMANDOS as its timeout.
        /// </summary>
        public static WaitManager waitManager;
        
        /// <summary>
        /// Pairs a credential with a visitor.
        /// </summary>
        public class ListaDispositivoEVisitante
        {
            public Dispositivo disp { set; get; }
            public Visitante vis { set; get; }
        }
        
        /// <summary>
        /// Starts empty; as a plain List it is not synchronized for use from several threads at
        /// once.
        /// </summary>
        public static List<int> dispositivosEscritaService;

        /// <summary>
        /// Lock object created once in the static constructor and shared by every caller of this
        /// class.
        /// </summary>
        static object _syncLock;

        /// <summary>
        /// Runs once, before the first use of any static member, so these fields are never null
        /// when read. The handle must exist before it is passed by ref to WaitManager, so its
        /// assignment comes first.
        /// </summary>
        static DispositivoController()
        {
            // false means the handle starts unsignaled.
            eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
            waitManager = new WaitManager(ref eventWaitHandle, GlobalVariables.TEMPO_TIMEOUT_COMANDOS);
            dispositivosEscritaService = new List<int>();
            _syncLock = new object();
        }

        /// <summary>
        /// Groups a credential with its DispositivoModulo and a MoradorModulo row (held in the
        /// property named dispositivoControlId).
        /// </summary>
        private class DispositivoEscrita
        {
            public DispositivoModulo dispMod { get; set; }
            public Dispositivo dispositivo { get; set; }
            public MoradorModulo dispositivoControlId { get; set; }
        }

        /// <summary>
        /// Groups a module with a receptor, one of its outputs and an output group.
        /// </summary>
        private class ModuloEscrita
        {
            public Modulo mod { get; set; }
            public Receptor rec { get; set; }
            public ReceptorSaida recSai { get; set; }
            public ReceptorSaidaGrupo recSaiGrupo { get; set; }
        }
    }
}
