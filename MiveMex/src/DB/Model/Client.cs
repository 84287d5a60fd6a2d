/*
 * Maps each Client row as an entity with a database-generated id_local; the full constructor
 * stamps dt_insert with the local clock when the object is created.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace MiveMex.DB.Model
{
	public class Client
    {
        [Key]
        public int id_local { get; set; }

        public string nome_da_maquina { get; set; }
	
		public string serial_number { get; set; }
	
		public string ip { get; set; }
	
		public string tipo_adaptador { get; set; }
	
		public string versao { get; set; }
	
        public DateTime dt_update { get; set; }

        public DateTime dt_insert { get; set; }	
	
		public string anydesk { get; set; }
	
		/// <summary>
		/// The servidor column is nullable, but the constructor takes a plain bool, so rows built
		/// through it always have a value.
		/// </summary>
		public bool? servidor { get; set; }

        public bool sincronizado { get; set; }

        /// <summary>
        /// Neither sincronizado nor sincroniza_dados is set by the constructor, so both start
        /// false.
        /// </summary>
        public bool sincroniza_dados { get; set; }

        public string apelido { get; set; }

        /// <summary>
        /// dt_insert comes from DateTime.Now, the local time at construction rather than at save.
        /// </summary>
        public Client(string nome_da_maquina, string serial_number, string ip, string tipo_adaptador, string versao, DateTime dt_update, bool servidor, string anydesk, string apelido)
		{
			this.nome_da_maquina = nome_da_maquina;
			this.serial_number = serial_number;
			this.ip = ip;
			this.tipo_adaptador = tipo_adaptador;
			this.versao = versao;
			this.dt_update = dt_update;
			this.servidor = servidor;
			this.anydesk = anydesk;
			this.dt_insert = DateTime.Now;
            this.apelido = apelido;
		}

		/// <summary>
		/// Parameterless constructor for Entity Framework; dt_update and dt_insert keep
		/// DateTime.MinValue until they are assigned.
		/// </summary>
		public Client () { }
	}

}
