/*
 * Manages device records in the integration database: linking a device to a resident, creating or
 * refreshing a card device that copies a biometric device's owner fields, computing an EAN-13
 * check digit, and looking up a device for a given module type. Each database method opens its own
 * IntegradorDbContext and saves before disposing it, so no context or tracked entity is shared
 * between calls.
 */
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Model;
using MiveMex.Support;
using System;
using System.Data;
using System.Linq;
using System.Threading;

namespace MiveMex.Controller
{
    public static class DispositivoController
    {
        public static int idVago = 0;

        /// <summary>
        /// Sets both resident ids on the device found by its local id; when moradorId is omitted,
        /// morador_id is overwritten with null rather than kept.
        /// </summary>
        public static void AssociarMoradorDispositivo(int dispositivoIdLocal, int moradorIdLocal, int? moradorId = null)
        {
            using (var context = new IntegradorDbContext())
            {
                var dispositivo = context.Dispositivo.FirstOrDefault(x => x.id_local == dispositivoIdLocal);
                dispositivo.morador_id_local = moradorIdLocal;
                dispositivo.morador_id = moradorId;
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Starts unsignaled; in manual-reset mode it stays signaled once set until it is
        /// explicitly reset, and it is handed by reference to the WaitManager below together with
        /// the command timeout.
        /// </summary>
        private static EventWaitHandle eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
        private static WaitManager waitManager = new WaitManager(ref eventWaitHandle, GlobalVariables.TEMPO_TIMEOUT_COMANDOS);

        public static void GerenciarAssociacaoBiometriaCartao(int dispositivoBiometriaIdLocal)
        {
            using (var context = new IntegradorDbContext())
            {
                var dispositivoBiometria = context.Dispositivo.FirstOrDefault(x => x.id_local == dispositivoBiometriaIdLocal);
                // With no biometric device there is nothing to copy, so the method ends without
                // touching the database.
                if (dispositivoBiometria == null) return;
                // An existing card device is matched by type CARTAO and a serial equal to the
                // biometric device's card number; otherwise a fresh entity is filled in.
                var dispositivoCartao = context.Dispositivo.FirstOrDefault(x => x.tipo_id == (int)Enumeration.TipoDispositivo.CARTAO && x.serial == dispositivoBiometria.cartao_numero);
                if (dispositivoCartao == null) dispositivoCartao = new Dispositivo();
                dispositivoCartao.tipo_id = (int)Enumeration.TipoDispositivo.CARTAO;
                dispositivoCartao.serial = dispositivoBiometria.cartao_numero;
                dispositivoCartao.grupo_id = dispositivoBiometria.grupo_id;
                dispositivoCartao.identificador = dispositivoBiometria.identificador;
                dispositivoCartao.morador_id_local = dispositivoBiometria.morador_id_local;
                dispositivoCartao.morador_id = dispositivoBiometria.morador_id;
                dispositivoCartao.visitante_id = dispositivoBiometria.visitante_id;
                dispositivoCartao.visitante_id_local = dispositivoBiometria.visitante_id_local;
                dispositivoCartao.unidade_id = dispositivoBiometria.unidade_id;
                // Every call resets the counter to "000" and marks the card active and
                // unsynchronized, whether the record is new or existing.
                dispositivoCartao.contador = "000";
                dispositivoCartao.ativo = true;
                dispositivoCartao.sincronizado = false;
                // A new Dispositivo still has id_local 0 because it has never been saved, so only
                // it gets insert and start dates and is added; a tracked existing row only gets
                // dt_update.
                if (dispositivoCartao.id_local == 0)
                {
                    dispositivoCartao.dt_insert = DateTime.Now;
                    dispositivoCartao.dt_inicio = DateTime.Now;
                    context.Dispositivo.Add(dispositivoCartao);
                }
                else
                {
                    dispositivoCartao.dt_update = DateTime.Now;
                }
                context.SaveChanges();
            }
            return;
        }

        public static string CalculateEan13Checksum(string code)
        {
            int sum = 0;
            int digit = 0;

            // Codes shorter than 12 characters are left-padded with zeros; longer ones are not
            // trimmed, and any non-digit character makes Convert.ToInt32 throw.
            while (code.Length < 12)
                code = "0" + code;

            // Calculate the checksum digit here.
            for (int i = code.Length; i >= 1; i--)
            {
                digit = Convert.ToInt32(code.Substring(i - 1, 1));
                // Counting positions from the left starting at 1, even positions weigh 3 and odd
                // ones 1; for "12", padded to "000000000012", the sum is 1*1 + 2*3 = 7, giving
                // check digit 3.
                if (i % 2 == 0)
                {
                    sum += digit * 3;
                }
                else
                {
                    sum += digit * 1;
                }
            }
            // The outer modulo turns a sum that is already a multiple of 10 into 0 instead of 10.
            int checkSum = (10 - (sum % 10)) % 10;
            return string.Format("{0}", checkSum);
        }

        public static Dispositivo GetDispositivoDB(Enumeration.ModuloTipo moduloTipo, Enumeration.TipoDispositivo tipoDispositivo, string serial, long? moradorModuloUserId)
        {

            using (var context = new IntegradorDbContext())
            {
                // Only HIKVISION_FACIAL queries devices; the listed types return null, and any
                // unlisted type falls through to the final null.
                switch (moduloTipo)
                {
                    case Enumeration.ModuloTipo.GUARITA:
                    case Enumeration.ModuloTipo.BIOMETRIA:
                    case Enumeration.ModuloTipo.CATRACA:
                    case Enumeration.ModuloTipo.SERVIDOR:
                    case Enumeration.ModuloTipo.CONTROLADORA_CONTROLID:
                    case Enumeration.ModuloTipo.IMPRESSORA:
                    case Enumeration.ModuloTipo.LEITOR_COD_BARRAS:
                    case Enumeration.ModuloTipo.ACURA:
                    case Enumeration.ModuloTipo.INTELBRAS_CAMERA:
                    case Enumeration.ModuloTipo.INTELBRAS_BIOMETRIA:
                    case Enumeration.ModuloTipo.INTELBRAS_CONTROLADORA:
                    case Enumeration.ModuloTipo.INTELBRAS_MIP1000:
                    case Enumeration.ModuloTipo.ARQUIVO:
                    case Enumeration.ModuloTipo.INTELBRAS_FACIAL:
                    case Enumeration.ModuloTipo.VIRDI_BIOMETRIA:
                    case Enumeration.ModuloTipo.VIRDI_CONTROLADORA:
                    case Enumeration.ModuloTipo.MOTOROLA_CAMERA:
                    case Enumeration.ModuloTipo.FOR_ACESSO:
                        return null;
                    case Enumeration.ModuloTipo.HIKVISION_FACIAL:
                        var moradorModulo = context.MoradorModulo.FirstOrDefault(x => x.userid == moradorModuloUserId.ToString());
                        // Ids are read into locals first so the query compares them as plain
                        // values; when no MoradorModulo exists all three are null.
                        int? moradorIdLocal = moradorModulo?.morador_id_local;
                        int? visitanteIdLocal = moradorModulo?.visitante_id_local;
                        int? autorizacaoIdLocal = moradorModulo?.autorizacao_acesso_id_local;
                        bool morModExiste = moradorModulo != null;
                        // Since && binds tighter than ||, an active device matches either when its
                        // type equals tipoDispositivo and its resident, visitor and authorization
                        // ids equal the MoradorModulo's, or, for a CARTAO or QR_CODE request, when
                        // its serial equals serial whatever its type.
                        return context.Dispositivo.Where(dispositivo => dispositivo.ativo && (dispositivo.tipo_id == (int)tipoDispositivo && moradorModuloUserId != null && morModExiste && moradorIdLocal == dispositivo.morador_id_local && visitanteIdLocal == dispositivo.visitante_id_local && autorizacaoIdLocal == dispositivo.autorizacao_acesso_id_local || new[] { Enumeration.TipoDispositivo.CARTAO, Enumeration.TipoDispositivo.QR_CODE }.Contains(tipoDispositivo) && dispositivo.serial == serial)).FirstOrDefault();
                }
            }
            return null;
        }
    }

}
