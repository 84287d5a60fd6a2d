/*
 * Error log entry kept as plain strings: objeto, message and stack_trace, plus the inner
 * exception's message and stack trace. It also records a data timestamp, a pessoa id and a
 * comentario.
 */
using System;

namespace Integrador.Sincronismo.Models
{
    public class LogErro
    {        
        public string objeto { get; set; }
        public DateTime data { get; set; }
        public string message { get; set; }
        public string stack_trace { get; set; }
        public string inner_exception_message { get; set; }
        public string inner_exception_stack_trace { get; set; }
        public int pessoa { get; set; }
        public string comentario { get; set; }

        /// <summary>
        /// Assigns every argument to the property of the same name without validation, so null
        /// strings pass through as null.
        /// </summary>
        public LogErro(string objeto, DateTime data, string message, string stack_trace, string inner_exception_message, string inner_exception_stack_trace, int pessoa, string comentario)
        {
            this.objeto = objeto;
            this.data = data;
            this.message = message;
            this.stack_trace = stack_trace;
            this.inner_exception_message = inner_exception_message;
            this.inner_exception_stack_trace = inner_exception_stack_trace;
            this.pessoa = pessoa;
            this.comentario = comentario;
        }

        /// <summary>
        /// Parameterless constructor leaves the strings null, pessoa at 0 and data at
        /// DateTime.MinValue.
        /// </summary>
        public LogErro() { }
    }
}
