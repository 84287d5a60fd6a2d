/*
 * Entity recording that a Unidade is occupied from dt_ocupacao to dt_liberacao, either by a
 * Morador or by a Visitante. It has a store-generated id_local key and a nullable unique
 * unidade_ocupante number. unidade_id is a required foreign key. Each occupant kind comes as a
 * plain _id column plus an _id_local column bound to its navigation.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiveMex.DB.Model
{
    public class UnidadeOcupante
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int id_local { get; set; }

        [Index(IsUnique = true)]
        public int? unidade_ocupante { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("unidade")]
        public int unidade_id { get; set; }

        public virtual Unidade unidade { get; set; }

        public int? ocupante_id { get; set; }

        /// <summary>
        /// The Morador and Visitante occupant pairs are both nullable and independent of each
        /// other, so this class does not itself decide which one is filled.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("ocupante")]
        public int? ocupante_id_local { get; set; }

        public virtual Morador ocupante { get; set; }

        public int? ocupante_visitante_id { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("ocupante_visitante")]
        public int? ocupante_visitante_id_local { get; set; }

        public virtual Visitante ocupante_visitante { get; set; }

        public DateTime? dt_ocupacao { get; set; }
        public DateTime? dt_liberacao { get; set; }
        public DateTime dt_insert { get; set; }
        public DateTime? dt_update { get; set; }
        public bool sincronizado { get; set; }

        public UnidadeOcupante() { }

        /// <summary>
        /// id_local is not a parameter, so it stays 0 until the store assigns it on insert.
        /// </summary>
        public UnidadeOcupante(int? unidade_ocupante, int unidade_id, int? ocupante_id, int? ocupante_id_local, int? ocupante_visitante_id, int? ocupante_visitante_id_local, DateTime? dt_ocupacao, DateTime? dt_liberacao, DateTime dt_insert, DateTime? dt_update, bool sincronizado)
        {
            this.unidade_ocupante = unidade_ocupante;
            this.unidade_id = unidade_id;
            this.ocupante_id = ocupante_id;
            this.ocupante_id_local = ocupante_id_local;
            this.ocupante_visitante_id = ocupante_visitante_id;
            this.ocupante_visitante_id_local = ocupante_visitante_id_local;
            this.dt_ocupacao = dt_ocupacao;
            this.dt_liberacao = dt_liberacao;
            this.dt_insert = dt_insert;
            this.dt_update = dt_update;
            this.sincronizado = sincronizado;
        }
    }
}
