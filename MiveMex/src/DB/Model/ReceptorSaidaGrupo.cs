/*
 * Link entity pairing one ReceptorSaida with one Grupo. Its key receptor_saida_grupo is supplied
 * by the caller, and both foreign keys are non-nullable ints, so each row must reference an
 * existing output and group. The three-argument constructor sets the key and both foreign keys and
 * leaves the navigation properties unset.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiveMex.DB.Model
{
    public class ReceptorSaidaGrupo
    {
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [System.ComponentModel.DataAnnotations.Key]
        public int receptor_saida_grupo { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("receptor_saida")]
        public int receptor_saida_id { get; set; }

        public virtual ReceptorSaida receptor_saida { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("grupo")]
        public int grupo_id { get; set; }

        public virtual Grupo grupo { get; set; }

        public ReceptorSaidaGrupo() { }

        public ReceptorSaidaGrupo(int receptor_saida_grupo, int receptor_saida_id, int grupo_id)
        {
            this.receptor_saida_grupo = receptor_saida_grupo;
            this.receptor_saida_id = receptor_saida_id;
            this.grupo_id = grupo_id;
        }
    }
}
