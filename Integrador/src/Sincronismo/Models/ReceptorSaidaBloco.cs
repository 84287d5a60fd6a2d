/*
 * Join row that links a receptor_saida to a bloco under its own id.
 */
namespace Integrador.Sincronismo.Models
{
    public class ReceptorSaidaBloco
    {
        public int receptor_saida_bloco { get; set; }
        public int receptor_saida { get; set; }
        public int bloco { get; set; }

        /// <summary>
        /// Takes the ids in the order own id, receptor_saida, bloco; all three are int, so swapped
        /// arguments still compile.
        /// </summary>
        public ReceptorSaidaBloco(int receptor_saida_bloco, int receptor_saida, int bloco)
        {
            this.receptor_saida_bloco = receptor_saida_bloco;
            this.receptor_saida = receptor_saida;
            this.bloco = bloco;
        }
        public ReceptorSaidaBloco() { }
    }
}
