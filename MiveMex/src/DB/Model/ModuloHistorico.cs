/*
 * History row recording a status code of a Modulo at a given time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiveMex.DB.Model
{
    public class ModuloHistorico
    {
        [Key]
        public int id_local { get; set; }
        /// <summary>
        /// Required foreign key to the local Modulo row. The modulo_id below is a separate nullable
        /// id with no relation.
        /// </summary>
        [ForeignKey("modulo")]
        public int modulo_id_local { get; set; }
        public virtual Modulo modulo { get; set; }
        public int? modulo_id { get; set; }
        public int status { get; set; }
        public DateTime dt_hora { get; set; }

        /// <summary>
        /// Unlike the other full constructors in these models, this one takes id_local as an
        /// argument.
        /// </summary>
        public ModuloHistorico(int id_local, int modulo_id_local, int? modulo_id, int status, DateTime dt_hora)
        {
            this.id_local = id_local;
            this.modulo_id_local = modulo_id_local;
            this.modulo_id = modulo_id; 
            this.status = status;
            this.dt_hora = dt_hora;
        }

        public ModuloHistorico()
        {
        }
    }
}
