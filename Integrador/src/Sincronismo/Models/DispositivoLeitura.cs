/*
 * Groups a token, an ip, a string payload in dados and a boolean tmp flag.
 */
namespace Integrador.Sincronismo.Models
{
    public class DispositivoLeitura
    {
        public string token { get; set; }
        public string ip { get; set; }
        public string dados { get; set; }
        public bool tmp { get; set; }
    }
}
