/*
 * Carries an ip and token, a ulong PersonID, an idFinger index and the raw Fingerprint bytes.
 */
namespace Integrador.Sincronismo.Models
{
    public class Digital
    {
        public string ip { get; set; }

        public string token { get; set; }

        public ulong PersonID { get; set; }

        public int idFinger { get; set; }

        public byte[] Fingerprint { get; set; }
    }
}
