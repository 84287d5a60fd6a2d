/*
 * Generates new device ids by reading the highest device_id already stored and stepping one past
 * it, with 5000000 as the floor.
 */
using System.Linq;

namespace MiveMex.Support
{
    public static class DispositivoUtil
    {
        public static long GerarIdVirtual(int condominioId)
        {
            using (var db = new DB.IntegradorDbContext())
            {
                // Every stored device with a device_id counts except PLACA ones. No matching rows
                // gives 0.
                var lastId = db.Dispositivo.Where(x => x.device_id != null && x.tipo_id != (int)Enumeration.TipoDispositivo.PLACA).Select(x => x.device_id).OrderByDescending(x => x).FirstOrDefault() ?? 0;
                // Example: a highest id of 4999 gives 5000000, and a highest id of 5000123 gives
                // 5000124.
                return lastId >= 5000000 ? (lastId + 1) : 5000000;
            }
        }

        public static long GerarIdQrCode(int condominioId)
        {
            using (var db = new DB.IntegradorDbContext())
            {
                var lastId = db.Dispositivo.Where(x => x.device_id != null && x.tipo_id == (int)Enumeration.TipoDispositivo.QR_CODE && x.device_id <= 9999999).Select(x => x.device_id).OrderByDescending(x => x).FirstOrDefault() ?? 0;
                // Only QR_CODE ids up to 9999999 count. A highest id of 9999999 wraps back to
                // 5000000.
                return lastId >= 5000000 && lastId < 9999999 ? (lastId + 1) : 5000000;
            }
        }
    }
}
