/*
 * Maps each EncomendaPublica row as an entity with a database-generated id_local, a unique
 * encomenda_publica number and an optional link to Ocorrencia.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace MiveMex.DB.Model
{
    public class EncomendaPublica
    {
        [Key]
        public int id_local { get; set; }

        /// <summary>
        /// Unique index: two rows left at the default 0 for encomenda_publica conflict on save.
        /// </summary>
        [Index(IsUnique = true)]
        public int encomenda_publica { get; set; }	

		public DateTime dt_insert { get; set; }
	
		public DateTime? dt_update { get; set; }

        public DateTime? dt_fim { get; set; }

        public int cond { get; set; }	
	
		public string path_gravacao { get; set; }
	
		public string path_gravacao2 { get; set; }
	
		public int status { get; set; }

        public int? ocorrencia_id {get; set;}

        public int? ocorrencia_id_local { get; set; }

        /// <summary>
        /// Here the ForeignKey attribute sits on the navigation and names ocorrencia_id_local,
        /// which ties the same column to the relationship; ocorrencia_id stays a plain column.
        /// </summary>
        [ForeignKey("ocorrencia_id_local")]
        public virtual Ocorrencia ocorrencia { get; set; }

        public bool sincronizado { get; set; }

        public EncomendaPublica() {
        }
    }
}
