/*
 * Bundles a Request, one DispositivoModulo and/or an array of them, and an IcaModulo.
 */
namespace Integrador.Sincronismo.Models
{
    public class DispositivoModuloPost
    {
        public Request request { get; set; }
        public DispositivoModulo dispositivoModulo { get; set; }
        public DispositivoModulo[] dispositivoModulos { get; set; }
        public IcaModulo modulo { get; set; }
    }
}
