/*
 * Entity for a passagem record that ties an Area and an optional Morador to entry and exit times.
 * The Area is required because area_id is a non-nullable int foreign key. Like the other entities
 * here, it has a store-generated id_local key, a nullable uniquely indexed passagem number, and a
 * morador_id/morador_id_local pair where only the _local column is the foreign key.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiveMex.DB.Model
{
    public class Passagem
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int id_local { get; set; }
        [Index(IsUnique = true)]
        public int? passagem { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("area")]
        public int area_id { get; set; }
        public virtual Area area { get; set; }

        public int? morador_id { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("morador")]
        public int? morador_id_local { get; set; }

        public virtual Morador morador { get; set; }

        public DateTime? dt_entrada { get; set; }
        public DateTime? dt_saida { get; set; }
        public DateTime dt_insert { get; set; }
        public DateTime? dt_update { get; set; }
        public bool sincronizado { get; set; }

        /// <summary>
        /// Only a parameterless constructor exists, so callers set each property individually after
        /// creating the object.
        /// </summary>
        public Passagem() { }
    }
}
