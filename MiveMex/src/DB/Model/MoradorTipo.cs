/*
 * Lookup entity of resident types, each with a name, a grupo string, a subgrupo number and an
 * active flag.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiveMex.DB.Model
{
    public class MoradorTipo
    {
        /// <summary>
        /// Key supplied by the caller, not generated.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int morador_tipo { get; set; }
        public string nome { get; set; }
        /// <summary>
        /// A string with no foreign key, so the schema does not relate it to the int key of Grupo.
        /// </summary>
        public string grupo { get; set; }
        public int subgrupo { get; set; }
        public bool ativo { get; set; }

        public MoradorTipo()
        {

        }

        public MoradorTipo(int morador_tipo, string nome, string grupo, int subgrupo, bool ativo)
        {
            this.morador_tipo = morador_tipo;
            this.nome = nome;
            this.grupo = grupo;
            this.subgrupo = subgrupo;
            this.ativo = ativo;
        }
    }
}
