/*
 * Bundles a Request with a Modulo and an IcaModulo. It also defines ModuloTipo, which pairs a
 * modulo_tipo key with a nome and an optional fabricante.
 */
namespace Integrador.Sincronismo.Models
{
    public class ModuloPost
    {
        public Request request { get; set; }
        public Modulo modulo { get; set; }
        public IcaModulo icaModulo { get; set; }
    }

    public class ModuloTipo
    {
        public int modulo_tipo { get; set; }
        public string nome { get; set; }
        public int? fabricante { get; set; }
    }
}
