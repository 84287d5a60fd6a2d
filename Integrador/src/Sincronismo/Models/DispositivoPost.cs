/*
 * Bundles a Request with a single Dispositivo and/or an array of them.
 */
namespace Integrador.Sincronismo.Models
{
    public class DispositivoPost
    {
        public Request request { get; set; }

        public Dispositivo dispositivo { get; set; }

        public Dispositivo[] dispositivos { get; set; }

    }

}
