/*
 * Maps each ControleVagaLog row as an entity with a database-generated id_local and an optional
 * unique controle_vaga_log number. The class declares no constructor, so each column is assigned
 * one by one.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiveMex.DB.Model
{

    public class ControleVagaLog {
        [Key]
        public int id_local { get; set; }

        /// <summary>
        /// The unique index is on a nullable column, and how repeated NULLs are treated depends on
        /// the database provider.
        /// </summary>
        [Index(IsUnique = true)]
        public int? controle_vaga_log { get; set; }

        public int unidade { get; set; }

        public int? vaga_utilizada { get; set; }

        /// <summary>
        /// References come in pairs, an _id_local column and an _id column, both nullable and
        /// neither mapped as a relationship.
        /// </summary>
        public int? ocupante_id_local { get; set; }
        public int? ocupante_id { get; set; }

        public int? ocupante_visitante_id_local { get; set; }
        public int? ocupante_visitante_id { get; set; }

        public int? dispositivo_id_local { get; set; }
        public int? dispositivo_id { get; set; }

        public int acao { get; set; }

        public bool acesso_autorizado { get; set; }

        public int receptor_saida_id { get; set; }

        public string descricao { get; set; }

        public int? ocupante_uso_id_local { get; set; }
        public int? ocupante_uso_id { get; set; }

        public int? ocupante_uso_visitante_id_local { get; set; }
        public int? ocupante_uso_visitante_id { get; set; }

        /// <summary>
        /// dt_registro is non-nullable, so a row saved without assigning it stores
        /// DateTime.MinValue.
        /// </summary>
        public DateTime dt_registro { get; set; }

        public bool sincronizado { get; set; }

    }
}
