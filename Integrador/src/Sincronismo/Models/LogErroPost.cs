/*
 * Internal envelope that pairs a Request with one LogErro under log_erro.
 */
namespace Integrador.Sincronismo.Models
{
    internal class LogErroPost
    {        
        public Request request { get; set; }        
        public LogErro log_erro { get; set; }
    }
}
