/*
 * Lookup entity of module types, each with a name and an optional manufacturer code.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiveMex.DB.Model
{
    public class ModuloTipo
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int modulo_tipo { get; set; }
        public string nome { get; set; }
        /// <summary>
        /// Nullable int with no declared foreign key, so it is not checked against
        /// ModuloFabricante.
        /// </summary>
        public int? fabricante { get; set; }

        public ModuloTipo()
        {
        }

        public ModuloTipo(int modulo_tipo, string nome, int? fabricante)
        {
            this.modulo_tipo = modulo_tipo;
            this.nome = nome;
            this.fabricante = fabricante;
        }
    }
}
