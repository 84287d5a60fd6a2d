/*
 * Pairs an id_integrador value with an id_web value, both plain ints.
 */
namespace Integrador.Sincronismo.Models
{
    public class DispositivoModuloIds
    {
        public int id_integrador { get; set; }
        public int id_web { get; set; }
    }
}
