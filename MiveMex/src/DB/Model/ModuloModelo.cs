/*
 * Lookup entity naming a module model, with its module type, an optional model id and a receiver
 * type.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiveMex.DB.Model
{
    public class ModuloModelo
    {
        /// <summary>
        /// Key supplied by the caller, not generated.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int modulo_modelo { get; set; }
        public string nome { get; set; }
        /// <summary>
        /// Plain int with no foreign key to ModuloTipo declared, so the database does not check it.
        /// </summary>
        public int modulo_tipo { get; set; }
        public int? modelo_id { get; set; }
        public string receptor_tipo { get; set; }

        public ModuloModelo()
        {
        }

        public ModuloModelo(int modulo_modelo, string nome, int modulo_tipo, int? modelo_id, string receptor_tipo)
        {
            this.modulo_modelo = modulo_modelo;
            this.nome = nome;
            this.modulo_tipo = modulo_tipo;
            this.modelo_id = modelo_id;
            this.receptor_tipo = receptor_tipo;
        }
    }
}
