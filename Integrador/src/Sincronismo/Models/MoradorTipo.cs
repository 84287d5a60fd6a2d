/*
 * Holds one morador_tipo with its nome, grupo, subgrupo and ativo flag.
 */
namespace Integrador.Sincronismo.Models
{
    public class MoradorTipo
    {
        public int morador_tipo { get; set; }
        public string nome { get; set; }
        public string grupo { get; set; }
        public int subgrupo { get; set; }
        public bool ativo { get; set; }
    }
}
