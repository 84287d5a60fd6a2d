/*
 * Holds one ica_dispositivos_modulo id and an array of DispositivoModuloIds pairs.
 */
namespace Integrador.Sincronismo.Models
{
    public class RetornoDispositivoModulo
    {
        public int ica_dispositivos_modulo { get; set; }
        public DispositivoModuloIds[] dispositivoModuloIds { get; set; }
    }
}
