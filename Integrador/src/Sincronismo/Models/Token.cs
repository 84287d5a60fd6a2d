/*
 * Holds access_token, token_type and expires_in, the field names of an OAuth 2.0 token response;
 * expires_in is a plain int.
 */
using Newtonsoft.Json;

namespace Integrador.Sincronismo.Models
{
    public class Token
    {
        public string access_token { get; set; }
        public string token_type { get; set; }
        public int expires_in { get; set; }

    }
}
