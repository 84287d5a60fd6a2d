/*
 * Holds an ica_modulo_fabricante id and a nome string.
 */
namespace Integrador.Sincronismo.Models
{
    public class ModuloFabricante
    {
        public int ica_modulo_fabricante { get; set; }
        public string  nome { get; set; }
    }
}
