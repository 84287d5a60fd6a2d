/*
 * Join row that links one receptor_saida_id to one area_id under its own id.
 */
namespace Integrador.Sincronismo.Models
{
    public class ReceptorSaidaArea
    {
        public int receptor_saida_area { get; set; }
        public int receptor_saida_id { get; set; }
        public int area_id { get; set; }
    }
}
