/*
 * Bundles a Request, one MoradorModulo and an IcaModulo.
 */
namespace Integrador.Sincronismo.Models
{
    public class MoradorModuloPost
    {
        public Request request { get; set; }
        public MoradorModulo moradorModulo { get; set; }
        public IcaModulo modulo { get; set; }

    }
}
