/*
 * Entity Framework model class, mapped through data annotations, that ties a row to a Morador
 * and/or a Visitante via nullable foreign keys. Each row also carries a long userid_controlid,
 * insert and update timestamps, a sincronizado flag and an optional pessoa value.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiveMex.DB.Model
{
    public class DispositivoControlId
    {
        /// <summary>
        /// Primary key; the parameterized constructor never sets it, so it stays 0 until assigned
        /// elsewhere.
        /// </summary>
        [Key]
        public int id_local { get; set; }
        public int? dispositivo_controlid { get; set; }

        public int? morador_id { get; set; }

        /// <summary>
        /// The attribute names the morador navigation, making morador_id_local its key, while
        /// morador_id has no mapping attribute.
        /// </summary>
        [ForeignKey("morador")]
        public int? morador_id_local { get; set; }
        public virtual Morador morador { get; set; }

        public int? visitante_id { get; set; }

        [ForeignKey("visitante")]
        public int? visitante_id_local { get; set; }
        public virtual Visitante visitante { get; set; }

        /// <summary>
        /// Unlike the other ids this is non-nullable and always required by the full constructor.
        /// </summary>
        public long userid_controlid { get; set; }
        public DateTime dt_insert { get; set; }
        public DateTime? dt_update { get; set; }
        public bool sincronizado { get; set; }
        public int? pessoa { get; set; }

        /// <summary>
        /// Parameterless constructor lets Entity Framework and object initializers create
        /// instances.
        /// </summary>
        public DispositivoControlId() { }

        public DispositivoControlId(int? dispositivo_controlid, int? morador_id, int? morador_id_local, int? visitante_id, int? visitante_id_local, long userid_controlid, DateTime dt_insert, DateTime? dt_update, bool sincronizado, int? pessoa)
        {
            this.dispositivo_controlid = dispositivo_controlid;
            this.morador_id = morador_id;
            this.morador_id_local = morador_id_local;
            this.visitante_id = visitante_id;
            this.visitante_id_local = visitante_id_local;
            this.userid_controlid = userid_controlid;
            this.dt_insert = dt_insert;
            this.dt_update = dt_update;
            this.sincronizado = sincronizado;
            this.pessoa = pessoa;
        }
    }
}
