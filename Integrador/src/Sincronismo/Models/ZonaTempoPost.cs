/*
 * Pairs a Request with one ZonaTempo and an IcaModulo.
 */
namespace Integrador.Sincronismo.Models
{
    public class ZonaTempoPost
    {
        public Request request { get; set; }

        public ZonaTempo zonaTempo { get; set; }

        public IcaModulo modulo { get; set; }
    }
}
