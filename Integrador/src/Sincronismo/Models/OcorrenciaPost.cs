/*
 * Bundles a Request, one Ocorrencia and an IcaModulo.
 */
namespace Integrador.Sincronismo.Models
{
    public class OcorrenciaPost
    {
        public Request request { get; set; }
        public Ocorrencia ocorrencia { get; set; }
        public IcaModulo modulo { get; set; }

    }
}
