/*
 * Entity for a reservation of an area by a unit and resident between dt_inicio and dt_fim. It also
 * holds a status, guest count, active flag, and who inserted or deleted the reservation. The key
 * reserva is caller-supplied. unidade and morador are mapped foreign keys through unidade_id and
 * morador_id_local, while area, cond and morador_id are plain ints that EF neither loads nor
 * checks.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiveMex.DB.Model
{
    public class Reserva
    {
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [System.ComponentModel.DataAnnotations.Key]
        public int reserva { get; set; }
        public int? cond { get; set; }
        public int area { get; set; }
        
        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("unidade")]
        public int? unidade_id { get; set; }
        
        public virtual Unidade unidade { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("morador")]
        public int? morador_id_local { get; set; }
        
        public virtual Morador morador { get; set; }
        public int? morador_id { get; set; }
        public int? periodo_tipo { get; set; }
        public DateTime dt_inicio { get; set; }
        public DateTime dt_fim { get; set; }
        /// <summary>
        /// Typed as int? rather than StatusReserva, so a check compares against
        /// (int)StatusReserva.Aprovado. A null status never matches 2.
        /// </summary>
        public int? status { get; set; }
        public int? num_convidado { get; set; }
        public bool ativo { get; set; }
        public int? pessoa_insert { get; set; }
        public int? pessoa_delete { get; set; }
        public DateTime? dt_delete { get; set; }

        /// <summary>
        /// Valores de status: 2 é a reserva aprovada.
        /// </summary>
        public enum StatusReserva
        {
            Aprovado = 2,
        }

        public Reserva() { }

        /// <summary>
        /// Copies every argument to its same-named property, including the caller-supplied key. The
        /// unidade and morador navigations stay unset.
        /// </summary>
        public Reserva(int reserva, int? cond, int area, int? unidade_id, int? morador_id_local, int? morador_id, int? periodo_tipo, DateTime dt_inicio, DateTime dt_fim, int? status, int? num_convidado, bool ativo, int? pessoa_insert, int? pessoa_delete, DateTime? dt_delete)
        {
            this.reserva = reserva;
            this.cond = cond;
            this.area = area;
            this.unidade_id = unidade_id;
            this.morador_id_local = morador_id_local;
            this.morador_id = morador_id;
            this.periodo_tipo = periodo_tipo;
            this.dt_inicio = dt_inicio;
            this.dt_fim = dt_fim;
            this.status = status;
            this.num_convidado = num_convidado;
            this.ativo = ativo;
            this.pessoa_insert = pessoa_insert;
            this.pessoa_delete = pessoa_delete;
            this.dt_delete = dt_delete;
        }
    }
}
