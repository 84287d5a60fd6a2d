/*
 * Links one receptor_saida to one grupo under its own receptor_saida_grupo key.
 */
namespace Integrador.Sincronismo.Models
{
    public class ReceptorSaidaGrupo
    {
        public int receptor_saida_grupo { get; set; }
        public int receptor_saida { get; set; }
        public int grupo { get; set; }
    }
}
