/*
 * Image record holding four byte-array variants of a picture plus a name. It attaches through
 * optional foreign keys to a Morador, a Visitante or an AutorizacaoAcesso.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiveMex.DB.Model
{
    public class Galeria
    {
        [Key]
        public int id_local { get; set; }
        /// <summary>
        /// All three foreign keys are nullable, so any combination of them may be set, including
        /// none.
        /// </summary>
        [ForeignKey("morador")]
        public int? morador_id_local { get; set; }
        public virtual Morador morador { get; set; }
        [ForeignKey("visitante")]
        public int? visitante_id_local { get; set; }
        public virtual Visitante visitante { get; set; }
        [ForeignKey("autorizacao_acesso")]
        public int? autorizacao_acesso_id_local { get; set; }
        public virtual AutorizacaoAcesso autorizacao_acesso { get; set; }
        public string nome { get; set; }
        public byte[] imagem { get; set; }
        public byte[] imagem_original { get; set; }
        public byte[] imagem_facial { get; set; }
        public byte[] imagem_quadrada { get; set; }
        /// <summary>
        /// Non-nullable, so a new instance holds DateTime.MinValue until it is assigned.
        /// </summary>
        public DateTime dt_update { get; set; }
    }
}
