/*
 * Lookup entity pairing a numeric device type code with a name.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiveMex.DB.Model
{
    public class DispositivoTipo
    {
        /// <summary>
        /// The database does not generate this key, so the caller must supply a unique code before
        /// insert, as the two-argument constructor does.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int dispositivo_tipo { get; set; }
        public string nome { get; set; }

        public DispositivoTipo()
        {
        }

        public DispositivoTipo(int dispositivo_tipo, string nome)
        {
            this.dispositivo_tipo = dispositivo_tipo;
            this.nome = nome;
        }
    }
}
