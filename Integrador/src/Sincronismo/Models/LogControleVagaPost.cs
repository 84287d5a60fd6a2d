/*
 * Bundles a Request, one LogControleVaga and an IcaModulo.
 */
namespace Integrador.Sincronismo.Models
{
    public class LogControleVagaPost
    {
        public Request request { get; set; }
        public LogControleVaga logControleVaga { get; set; }
        public IcaModulo modulo { get; set; }

    }
}
