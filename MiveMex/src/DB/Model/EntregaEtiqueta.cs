/*
 * Maps each EntregaEtiqueta row as an entity with a database-generated id_local and an optional
 * unique entregas_etiqueta number. Bloco, unidade and pessoa are stored as name strings rather
 * than keys.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace MiveMex.DB.Model
{
	public class EntregaEtiqueta
	{
        [Key]
        public int id_local { get; set; }

        /// <summary>
        /// The unique index is on a nullable column, and how repeated NULLs are treated depends on
        /// the database provider.
        /// </summary>
        [Index(IsUnique = true)]
        public int? entregas_etiqueta { get; set; }
	
		public string bloco_nome { get; set; }
	
		public string unidade_nome { get; set; }
	
		public string pessoa_nome { get; set; }
	
		public DateTime dthora { get; set; }
	
		/// <summary>
		/// dthora_impressao stays null until it is assigned, while dthora must always be given.
		/// </summary>
		public DateTime? dthora_impressao { get; set; }
	
		public int ica_modulo { get; set; }

        public bool sincronizado { get; set; }

        public EntregaEtiqueta() { }

        /// <summary>
        /// Copies all eight arguments, and id_local is left for the database to generate.
        /// </summary>
        public EntregaEtiqueta(int? entregas_etiqueta, string bloco_nome, string unidade_nome, string pessoa_nome, DateTime dthora, DateTime? dthora_impressao, int ica_modulo, bool sincronizado)
		{
			this.entregas_etiqueta = entregas_etiqueta;
			this.bloco_nome = bloco_nome;
			this.unidade_nome = unidade_nome;
			this.pessoa_nome = pessoa_nome;
			this.dthora = dthora;
			this.dthora_impressao = dthora_impressao;
			this.ica_modulo = ica_modulo;
			this.sincronizado = sincronizado;
		}
	}

}
