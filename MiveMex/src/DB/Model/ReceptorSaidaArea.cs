/*
 * Link entity pairing one ReceptorSaida with one Area. Its key receptor_saida_area is supplied by
 * the caller, and both foreign keys are non-nullable ints, so each row must reference an existing
 * output and area. The three-argument constructor sets the key and both foreign keys and leaves
 * the navigation properties unset.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiveMex.DB.Model
{
    public class ReceptorSaidaArea
    {
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [System.ComponentModel.DataAnnotations.Key]
        public int receptor_saida_area { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("receptor_saida")]
        public int receptor_saida_id { get; set; }

        public virtual ReceptorSaida receptor_saida { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("area")]
        public int area_id { get; set; }

        public virtual Area area { get; set; }

        public ReceptorSaidaArea(int receptor_saida_area, int receptor_saida_id, int area_id)
        {
            this.receptor_saida_area = receptor_saida_area;
            this.receptor_saida_id = receptor_saida_id;
            this.area_id = area_id;
        }

        public ReceptorSaidaArea() { }
    }
}
