/*
 * Link entity pairing one ReceptorSaida with one Bloco. Its key receptor_saida_bloco is supplied
 * by the caller, and both foreign keys are non-nullable ints, so each row must reference an
 * existing output and block. The three-argument constructor sets the key and both foreign keys and
 * leaves the navigation properties unset.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiveMex.DB.Model
{
    public class ReceptorSaidaBloco
    {
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [System.ComponentModel.DataAnnotations.Key]
        public int receptor_saida_bloco { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("receptor_saida")]
        public int receptor_saida_id { get; set; }

        public virtual ReceptorSaida receptor_saida { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("bloco")]
        public int bloco_id { get; set; }

        public virtual Bloco bloco { get; set; }

        public ReceptorSaidaBloco(int receptor_saida_bloco, int receptor_saida_id, int bloco_id)
        {
            this.receptor_saida_bloco = receptor_saida_bloco;
            this.receptor_saida_id = receptor_saida_id;
            this.bloco_id = bloco_id;
        }

        public ReceptorSaidaBloco() { }
    }
}
