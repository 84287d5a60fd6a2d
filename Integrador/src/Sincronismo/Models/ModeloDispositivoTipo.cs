/*
 * Links an ica_modelo to an ica_dispositivo_tipo and an ica_modulo_tipo under its own id, with a
 * string id_consulta and an escreve flag.
 */
namespace Integrador.Sincronismo.Models
{
    public class ModeloDispositivoTipo
    {
        public string id_consulta { get; set; }
        public int ica_modelo_dispositivo_tipo { get; set; }
        public int ica_modelo { get; set; }
        public int ica_dispositivo_tipo { get; set; }
        public bool escreve { get; set; }
        public int ica_modulo_tipo { get; set; }
    }
}
