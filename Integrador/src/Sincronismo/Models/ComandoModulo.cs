/*
 * Record of one module command: its own id, the ica_modulo id, the ica_comando text and parametro
 * string, a resultado, dt_inicio and dt_fim times, an int status and a usuario id.
 */
using System;

namespace Integrador.Sincronismo.Models
{
    public class ComandoModulo
    {
        public int ica_comando_modulo { get; set; }
        public int ica_modulo { get; set; }
        public string ica_comando { get; set; }
        public string resultado { get; set; }
        public DateTime dt_inicio { get; set; }
        public DateTime dt_fim { get; set; }
        public int status { get; set; }
        public int usuario { get; set; }
        public string parametro {get;set;}
    }
}
