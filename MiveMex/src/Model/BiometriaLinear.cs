/*
 * Fingerprint record fixed to EquipamentoFabricante.LINEAR. Its quality is never stored:
 * BiometriaController.CalcularQualidade recomputes it from Feature on every read.
 */
using System.Drawing;

namespace MiveMex.Model
{
    public class BiometriaLinear : IBiometria
    {
        public byte[] DigitalBytes { get; set; }
        public Image DigitalImage { get; set; }
        public byte[] Feature { get; set; }

        public int? Qualidade => BiometriaController.CalcularQualidade(Feature);
        public Enumeration.EquipamentoFabricante EquipamentoFabricante => Enumeration.EquipamentoFabricante.LINEAR;
        public int Numero { get; set; }
    }
}
