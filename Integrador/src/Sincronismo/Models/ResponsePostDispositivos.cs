/*
 * Holds a dispositivo id, a msg string and an array of DispositivosIds. Each DispositivosIds pairs
 * an id_integrador with an id_web, the same shape as DispositivoModuloIds.
 */
namespace Integrador.Sincronismo.Models
{
    public class ResponsePostDispositivos
    {
        public int dispositivo { get; set; }
        public string msg { get; set; }
        public DispositivosIds[] dispositivos { get; set; }
    }

    public class DispositivosIds
    {
        public int id_integrador { get; set; }
        public int id_web { get; set; }
    }
}
