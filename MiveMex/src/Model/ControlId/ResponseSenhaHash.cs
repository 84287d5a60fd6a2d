/*
 * Holds a password string together with its salt string.
 */
namespace MiveMex.Model.ControlId
{
    public class ResponseSenhaHash
    {
        public string password { get; set; }
        public string salt { get; set; }

        public ResponseSenhaHash() { }
    }
}
