/*
 * Pairs a Request with one VisitanteDestino and an IcaModulo.
 */
namespace Integrador.Sincronismo.Models
{
    public class VisitanteDestinoPost
    {

        public Request request { get; set; }

        public VisitanteDestino visitanteDestino { get; set; }

        public IcaModulo modulo { get; set; }
    }
}
