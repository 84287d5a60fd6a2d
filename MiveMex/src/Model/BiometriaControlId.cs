/*
 * Fingerprint record whose manufacturer is fixed to EquipamentoFabricante.CONTROL_ID. Raw bytes,
 * image, template and optional quality all come through the constructor, while Numero stays zero
 * until assigned.
 */
using System.Drawing;

namespace MiveMex.Model
{
    public class BiometriaControlId : IBiometria
    {
        public byte[] DigitalBytes { get; set; }
        public Image DigitalImage { get; set; }
        public byte[] Template { get; set; }
        public int? Qualidade { get; set; }
        public Enumeration.EquipamentoFabricante EquipamentoFabricante => Enumeration.EquipamentoFabricante.CONTROL_ID;
        public int Numero { get; set; }

        public BiometriaControlId(byte[] digitalBytes, Image digitalImage, byte[] template, int? qualidade)
        {
            DigitalBytes = digitalBytes;
            DigitalImage = digitalImage;
            Template = template;
            Qualidade = qualidade;
        }
    }
}
