using System.Drawing;

namespace MiveMex.Model
{
    /// <summary>
    /// A captured fingerprint: raw bytes, its image, quality and the maker of the reader.
    /// </summary>
    public interface IBiometria
    {
        byte[] DigitalBytes { get; set; }
        Image DigitalImage { get; set; }
        int? Qualidade { get; }
        Enumeration.EquipamentoFabricante EquipamentoFabricante { get; }
        int Numero { get; set; }
    }
}
