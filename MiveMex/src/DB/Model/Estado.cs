/*
 * Lookup entity of a state, keyed by its sigla string and carrying its name.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiveMex.DB.Model
{
    public class Estado
    {
        /// <summary>
        /// DatabaseGeneratedOption.None stops the database from producing the key, so the caller
        /// must supply it.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public string sigla { get; set; }
        public string nome { get; set; }

        public Estado()
        {

        }
        public Estado(string sigla, string nome)
        {
            this.sigla = sigla;
            this.nome = nome;
        }
    }
}
