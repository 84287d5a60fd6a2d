/*
 * Pairs a Request with one UnidadeOcupante and an IcaModulo.
 */
namespace Integrador.Sincronismo.Models
{    
    public class UnidadeOcupantePost
    {
        public Request request { get; set; }

        public UnidadeOcupante unidadeOcupante { get; set; }

        public IcaModulo modulo { get; set; }
    }
}
