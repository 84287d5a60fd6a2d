/*
 * Holds a modulo_modelo id, a nome, an int modulo_tipo, an optional modelo_id and a receptor_tipo
 * string.
 */
namespace Integrador.Sincronismo.Models
{
    public class ModuloModelo
    {
        public int modulo_modelo { get; set; }
        public string nome { get; set; }
        public int modulo_tipo { get; set; }
        public int? modelo_id { get; set; }
        public string receptor_tipo { get; set; }   
    }
}
