/*
 * Maps each CondominioRelacionado row as an entity keyed by a caller-supplied condominio number,
 * with an optional cond_pai and two flags.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiveMex.DB.Model
{
    public class CondominioRelacionado
    {
        /// <summary>
        /// The database does not generate this key, so callers must supply a unique value.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int condominio { get; set; }

        public string nome { get; set; }
        public string nome_curto { get; set; }

        public int? cond_pai { get; set; }
        public bool oculto { get; set; }
        public bool ativo { get; set; }

        public CondominioRelacionado() {
        }

        /// <summary>
        /// Copies all six arguments; cond_pai may be null, and no relationship is mapped for it.
        /// </summary>
        public CondominioRelacionado(int condominio, string nome, string nome_curto, int? cond_pai, bool oculto, bool ativo)
        {
            this.condominio = condominio;
            this.nome = nome;
            this.nome_curto = nome_curto;
            this.cond_pai = cond_pai;
            this.oculto = oculto;
            this.ativo = ativo;
        }

    }

}
