/*
 * Bundles a Request, one Localizacao and an IcaModulo.
 */
namespace Integrador.Sincronismo.Models
{
    public class LocalizacaoPost
    {
        public Request request { get; set; }
        public Localizacao localizacao { get; set; }
        public IcaModulo modulo { get; set; }

    }

}
