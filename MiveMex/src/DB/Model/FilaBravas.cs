/*
 * Queue entry for an operation run against a DispositivoModulo. It records start and end times, a
 * nullable success flag, an error message and a person name.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiveMex.DB.Model
{
    public class FilaBravas
    {
        [Key]
        public int id_local { get; set; }
        public string operacao { get; set; }
        public int? dispositivo_modulo_id { get; set; }
        /// <summary>
        /// Nullable foreign key, so an entry may exist without a linked DispositivoModulo.
        /// </summary>
        [ForeignKey("dispositivo_modulo")]
        public int? dispositivo_modulo_id_local { get; set; }
        public virtual DispositivoModulo dispositivo_modulo { get; set; }
        public string pessoa_nome { get; set; }
        public DateTime? dt_inicio { get; set; }
        public DateTime? dt_fim { get; set; }
        public bool? sucesso { get; set; }
        public string erro_mensagem { get; set; }
        /// <summary>
        /// The initializer stamps the creation time for both constructors, and the full constructor
        /// stamps it again at its end. Rows loaded from the database then receive the stored value.
        /// </summary>
        public DateTime? dt_insert { get; set; } = DateTime.Now;
        /// <summary>
        /// Starts at 0, and neither constructor changes it.
        /// </summary>
        public int? qtd_leitores { get; set; } = 0;

        public FilaBravas(string operacao, int? dispositivo_modulo_id, int? dispositivo_modulo_id_local, string pessoa_nome, DateTime? dt_inicio, DateTime? dt_fim, bool? sucesso, string erro_mensagem)
        {
            this.operacao = operacao;
            this.dispositivo_modulo_id = dispositivo_modulo_id;
            this.dispositivo_modulo_id_local = dispositivo_modulo_id_local;
            this.dt_inicio = dt_inicio;
            this.dt_fim = dt_fim;
            this.sucesso = sucesso;
            this.erro_mensagem = erro_mensagem;
            this.pessoa_nome = pessoa_nome;            
            dt_insert = DateTime.Now;
        }

        public FilaBravas()
        {
        }
    }
}
