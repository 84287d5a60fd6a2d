/*
 * Resolves an incoming passage event, given by device type and serial, to an active registered
 * device, then hands it to the integrator's visitor controller by local id. If no device matches,
 * it only logs an error.
 */
using System;
using System.Linq;
using System.Data.Entity;
using MiveMex.DB;
using System.Data.SqlClient;
using MiveMex.Model.Modulo;
using MiveMex.DB.Model;
using MiveMex.Support;

namespace MiveMex.Controller
{
    public static partial class VisitanteController
    {

        public static void TratarPassagem(IModulo modulo, int? receptorSaidaId, int tipo, string serial, bool excluirDispositivo)
        {
            using (var dbContext = new IntegradorDbContext())
            {
                // For facial devices, the serial is compared with the userid of the first module
                // record sharing the device's resident or visitor local id. For other types, a
                // stored serial like "123-2" matches incoming "123". The comparison ignores case.
                var dispositivo = dbContext.Dispositivo.Where(x => x.ativo == true
                && x.tipo_id == tipo
                && (tipo == (int)Enumeration.TipoDispositivo.FACIAL
                    ? dbContext.MoradorModulo.Where(y => (y.morador_id_local.HasValue && y.morador_id_local == x.morador_id_local)
                        || (y.visitante_id_local.HasValue && y.visitante_id_local == x.visitante_id_local))
                        .Select(y => y.userid).FirstOrDefault().ToString()
                    : (x.serial.Contains("-") && x.serial.StartsWith(serial + "-") ? serial : x.serial).ToLower()) == serial.ToLower()
                ).FirstOrDefault();
                // Nothing matched, so the passage is dropped after the error log.
                if (dispositivo == null)
                {
                    LogManager.Add(modulo, Enumeration.LogTipo.ERRO, "Não foi possível identificar o dispositivo no sistema: Tipo " + tipo.ToString() + " e serial " + serial);
                }
                else
                {
                    // Passes the local device id, not the serial.
                    Integrador.Controller.VisitanteController.TratarPassagem(modulo, receptorSaidaId, dispositivo.id_local, excluirDispositivo);
                }
            }
        }
    }
}
