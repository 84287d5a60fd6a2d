/*
 * Lookup entity pairing a manufacturer code with its name.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace MiveMex.DB.Model
{
    public class ModuloFabricante
    {
        /// <summary>
        /// The caller supplies this code instead of the database, so inserting a duplicate code
        /// fails at the database.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int modulo_fabricante { get; set; }
        public string nome { get; set; }

        public ModuloFabricante()
        {

        }

        public ModuloFabricante(int modulo_fabricante, string nome)
        {
            this.modulo_fabricante = modulo_fabricante;
            this.nome = nome;
        }
    }
}
