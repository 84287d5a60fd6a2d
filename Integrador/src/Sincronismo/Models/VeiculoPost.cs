/*
 * VeiculoPost bundles a Request, a Veiculo and an IcaModulo; VeiculoTipo pairs an integer tipo
 * with a nome.
 */
using Integrador.Sincronismo.Models.Integra;

namespace Integrador.Sincronismo.Models
{
    public class VeiculoPost
    {
        public Request request { get; set; }
        public Veiculo veiculo { get; set; }
        public IcaModulo modulo { get; set; }
    }
    public class VeiculoTipo
    {
        public int tipo { get; set; }
        public string nome { get; set; }
    }
}
