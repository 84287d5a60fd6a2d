/*
 * Holds a mensagem tied to an object by a type string and an optional id.
 */
namespace Integrador.Sincronismo.Models
{
    public class LogIntegracao
    {
        public string objetoTipo { get; set; }
        public int? objetoId { get; set; }
        public string mensagem { get; set; }
    }

}
