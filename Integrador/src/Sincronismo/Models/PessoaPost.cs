/*
 * Bundles a Request with a Pessoa, a Morador and an IcaModulo.
 */
namespace Integrador.Sincronismo.Models
{
    public class PessoaPost
    {
        public Request request { get; set; }
        public Pessoa pessoa { get; set; }
        public Morador morador { get; set; }
        public IcaModulo modulo { get; set; }

    }
}
