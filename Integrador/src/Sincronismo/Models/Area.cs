/*
 * A plain data holder for an area record. It carries a recurso id, an optional cond, a
 * periodo_tipo, a nome and an ativo flag. It also holds optional reservation limits per day, week,
 * month and year, plus a guest cap.
 */
namespace Integrador.Sincronismo.Models
{
    public class Area
    {
        public int recurso { get; set; }        
        public int? cond { get; set; }
        public int periodo_tipo { get; set; }
        public string nome { get; set; }
        public bool ativo { get; set; }
        public int? qtd_reserva_dia { get; set; }
        public int? qtd_reserva_semana { get; set; }
        public int? qtd_reserva_mes { get; set; }
        public int? qtd_reserva_ano { get; set; }
        public int? num_max_convidados { get; set; }
        /// <summary>
        /// restringir_por and agrupador_tipo are free strings, and this class keeps no fixed set of
        /// values for them.
        /// </summary>
        public string restringir_por { get; set; }
        public int? qtd_reserva_simultanea { get; set; }
        public string agrupador_tipo { get; set; }
    }
}
