/*
 * Holds one receptor keyed by ica_receptor under ica_modulo, with a type string, a number, a nome
 * and an ativo flag.
 */
namespace Integrador.Sincronismo.Models
{
    public class Receptor
    {
        public int ica_receptor { get; set; }
        public int ica_modulo { get; set; }
        public string receptor_tipo { get; set; }
        public int receptor_numero { get; set; }
        public string nome { get; set; }
        public bool ativo { get; set; }
    }
}
