/*
 * Finds the next free numeric identifier for a biometric enrollment. It reads the serials of
 * biometric and facial devices from the database and keeps those inside a fixed range. It then
 * returns one above the largest. The two public methods differ only in the range they search.
 */
using MiveMex.DB;
using System.Globalization;
using System.Linq;

namespace MiveMex.Support
{
    public static class Biometria
    {
        /// <summary>
        /// Searches the range 1000 to 10000, both ends inclusive.
        /// </summary>
        public static int GerarIdBiometriaLinear()
        {
            return GerarIdBiometria(1000, 10000);
        }

        public static int GerarIdBiometriaGeral()
        {
            return GerarIdBiometria(5000000, 10000000);
        }

        private static int GerarIdBiometria(int inicio, int fim)
        {
            using (IntegradorDbContext context = new IntegradorDbContext())
            {
                uint serial;
                // Serials are read as hexadecimal when IP biometry is active and any listed
                // biometry has CartaoVirtual set; otherwise they are read as decimal. The first
                // Where drops serials that fail to parse, so the Select can parse them again under
                // the same rule without throwing. For example, hex "3F2" becomes 1010.
                int geniusId = (int)context.Dispositivo
                    .Where(x => (x.tipo_id == (int)Enumeration.TipoDispositivo.BIOMETRIA || x.tipo_id == (int)Enumeration.TipoDispositivo.FACIAL) && x.serial != null && x.serial != "")
                    .ToList()
                    .Where(x =>
                    {
                        if (GlobalVariables.BiometriaIpAtiva() && GlobalVariables.listBiometrias.Any(y => y.CartaoVirtual))
                        {
                            return uint.TryParse(x.serial, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out serial);
                        }
                        else
                        {
                            return uint.TryParse(x.serial, out serial);
                        }
                    })
                    .Select(x =>
                    {
                        if (GlobalVariables.BiometriaIpAtiva() && GlobalVariables.listBiometrias.Any(y => y.CartaoVirtual))
                        {
                            return uint.Parse(x.serial, NumberStyles.HexNumber);
                        }
                        else
                        {
                            return uint.Parse(x.serial);
                        }
                    })
                    .Where(x => x >= inicio && x <= fim)
                    .OrderByDescending(x => x)
                    .FirstOrDefault();
                // FirstOrDefault yields 0 when no serial falls in range, and 0 is below inicio, so
                // the start of the range is returned. For example, serials 1005 and 1020 in the
                // linear range give 1021.
                return geniusId >= inicio ? geniusId + 1 : inicio;
            }
        }
    }
}
