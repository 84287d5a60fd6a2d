/*
 * Fingerprint record fixed to EquipamentoFabricante.HIKVISION, shaped like BiometriaControlId.
 * Here quality may be left out of the constructor and then stays null, and Numero stays zero until
 * assigned.
 */
using System.Drawing;

namespace MiveMex.Model
{
    public class BiometriaHikvision : IBiometria
    {
        public byte[] DigitalBytes { get; set; }
        public Image DigitalImage { get; set; }
        public byte[] Template { get; set; }
        public int? Qualidade { get; set; }
        public Enumeration.EquipamentoFabricante EquipamentoFabricante => Enumeration.EquipamentoFabricante.HIKVISION;
        public int Numero { get; set; }

        public BiometriaHikvision(byte[] digitalBytes, Image digitalImage, byte[] template, int? qualidade = null)
        {
            DigitalBytes = digitalBytes;
            DigitalImage = digitalImage;
            Template = template;
            Qualidade = qualidade;
        }
    }
}
