/*
 * Mapping row that ties a module model number and a module type to a device type, with an escreve
 * flag.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiveMex.DB.Model
{
    public class ModeloDispositivoTipo
    {
        /// <summary>
        /// Key supplied by the caller, not generated.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int modelo_dispositivo_tipo { get; set; }
        /// <summary>
        /// Plain int with no foreign key attribute, so no relation to ModuloModelo is enforced.
        /// </summary>
        public int modulo_modelo { get; set; }
        /// <summary>
        /// Required foreign key. Both dispositivo_tipo_id and modulo_tipo_id must match existing
        /// rows on save.
        /// </summary>
        [ForeignKey("dispositivo_tipo")]
        public int dispositivo_tipo_id { get; set; }
        public virtual DispositivoTipo dispositivo_tipo { get; set; }
        public bool escreve { get; set; }
        [ForeignKey("modulo_tipo")]
        public int modulo_tipo_id { get; set; }
        public virtual ModuloTipo modulo_tipo { get; set; }

        public ModeloDispositivoTipo()
        {

        }

        public ModeloDispositivoTipo(int modelo_dispositivo_tipo, int modulo_modelo, int dispositivo_tipo_id, bool escreve, int modulo_tipo_id)
        {
            this.modelo_dispositivo_tipo = modelo_dispositivo_tipo;
            this.modulo_modelo = modulo_modelo;
            this.dispositivo_tipo_id = dispositivo_tipo_id;
            this.escreve = escreve;
            this.modulo_tipo_id = modulo_tipo_id;
        }
    }
}
