/*
 * Maps each Bloco row as an entity whose key, bloco, is supplied by the caller rather than
 * generated by the database.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiveMex.DB.Model
{
	public class Bloco
	{
        /// <summary>
        /// With DatabaseGeneratedOption.None, two objects given the same bloco value conflict on
        /// insert.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [Key]
        public int bloco { get; set; }

		public int condominio_id { get; set; }
	
		public string nome { get; set; }
	
		public string nome_ca { get; set; }
	
        public string nome_busca { get; set; }

        public bool ativo { get; set; }

		public int tipo { get; set; }


		public Bloco()
		{
		}


		/// <summary>
		/// Sets every column except nome_busca, which stays null unless assigned afterwards.
		/// </summary>
		public Bloco(int bloco, int condominio_id, string nome, string nome_ca, bool ativo, int tipo)
		{
			this.bloco = bloco;
			this.condominio_id = condominio_id;
			this.nome = nome;
			this.nome_ca = nome_ca;
			this.ativo = ativo;
			this.tipo = tipo;
		}
	}

}
