/*
 * Pairs a Request with one ComandoModulo in a single object.
 */
namespace Integrador.Sincronismo.Models
{
    public class ComandoModuloPost
    {

        public Request request { get; set; }

        public ComandoModulo comandoModulo { get; set; }
    }
}
