/*
 * Bundles a Request, one LogIntegracao and an IcaModulo.
 */
namespace Integrador.Sincronismo.Models
{
    public class LogIntegracaoPost
    {
        public Request request { get; set; }
        public LogIntegracao logIntegracao { get; set; }
        public IcaModulo modulo { get; set; }

    }
}
