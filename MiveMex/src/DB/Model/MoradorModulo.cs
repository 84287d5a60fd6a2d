/*
 * Row recording that a resident, a visitor or an access authorization is registered on a Modulo.
 * It also holds a userid string, timestamps, a sync flag and a person id. The morador, visitante,
 * modulo and autorizacao_acesso links are each a nullable plain id plus a nullable local foreign
 * key, so nothing here requires any of them to be set.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiveMex.DB.Model
{
    public class MoradorModulo
    {
        [Key]
        public int id_local { get; set; }
        /// <summary>
        /// Unique index, so duplicate non-null values are rejected on save.
        /// </summary>
        [Index(IsUnique = true)]
        public int? morador_modulo { get; set; }
        public int condominio_id { get; set; }
        public int? morador_id { get; set; }
        [ForeignKey("morador")]
        public int? morador_id_local { get; set; }
        public virtual Morador morador { get; set; }
        public int? visitante_id { get; set; }
        [ForeignKey("visitante")]
        public int? visitante_id_local { get; set; }
        public virtual Visitante visitante { get; set; }
        public int? modulo_id { get; set; }
        [ForeignKey("modulo")]
        public int? modulo_id_local { get; set; }
        public virtual Modulo modulo { get; set; }
        public int? autorizacao_acesso_id { get; set; }
        [ForeignKey("autorizacao_acesso")]
        public int? autorizacao_acesso_id_local { get; set; }
        public virtual AutorizacaoAcesso autorizacao_acesso { get; set; }
        public string userid { get; set; }
        public DateTime dt_insert { get; set; }
        public DateTime? dt_update { get; set; }
        public bool sincronizado { get; set; }
        public int? pessoa { get; set; }
        public MoradorModulo()
        {

        }
        /// <summary>
        /// Parameter names differ from the properties they fill: dispositivo_controlid goes to
        /// morador_modulo and userid_controlid goes to userid. The constructor leaves id_local and
        /// the navigation properties unset.
        /// </summary>
        public MoradorModulo(int? dispositivo_controlid, int condominio_id, int? morador_id, int? morador_id_local, int? visitante_id, int? visitante_id_local, string userid_controlid, DateTime dt_insert, DateTime? dt_update, bool sincronizado, int? pessoa, int? modulo_id, int? modulo_id_local, int? autorizacao_acesso_id, int? autorizacao_acesso_id_local)
        {
            this.morador_modulo = dispositivo_controlid;
            this.condominio_id = condominio_id;
            this.morador_id = morador_id;
            this.morador_id_local = morador_id_local;
            this.visitante_id = visitante_id;
            this.visitante_id_local = visitante_id_local;
            this.userid = userid_controlid;
            this.dt_insert = dt_insert;
            this.dt_update = dt_update;
            this.sincronizado = sincronizado;
            this.pessoa = pessoa;
            this.modulo_id = modulo_id;
            this.modulo_id_local = modulo_id_local;
            this.autorizacao_acesso_id = autorizacao_acesso_id;
            this.autorizacao_acesso_id_local = autorizacao_acesso_id_local;
        }
    }
}
