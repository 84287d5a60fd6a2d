/*
 * Builds HTTP Digest Authorization header lines from a server's challenge header. getDigestHeader
 * parses realm, nonce and opaque from the challenge, hashes the credentials into HA1 and keeps
 * these values in fields. ReCalculateHA2 reuses those fields to sign another method and URI
 * without the password, so it must run after getDigestHeader on the same instance. Both methods
 * return the whole line, including the "Authorization: " prefix.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace MiveMex.Support
{
    public class HttpDigestAuth
    {
        string user;
        string realm;
        string nonce;
        string opaque;
        string HA1;

        StringBuilder _sb = new StringBuilder();
        public HttpDigestAuth()
        {

        }

        public string getDigestHeader(string HTTPMethod, string HttpAuthenticationHeader, string mediaURL, string user, string password)
        {
            // Each lookaround regex takes the text between name=" and the next quote. A parameter
            // missing from the challenge yields an empty string.
            realm = Regex.Match(HttpAuthenticationHeader, "(?<=realm=\").+?(?=\")").Value;
            nonce = Regex.Match(HttpAuthenticationHeader, "(?<=nonce=\").+?(?=\")").Value;
            opaque = Regex.Match(HttpAuthenticationHeader, "(?<=opaque=\").+?(?=\")").Value;
            this.user = user;
            // The GUID gives 32 hex digits, which are sent as cnonce; the nonce count is fixed at
            // 00000001.
            string cnonce = Guid.NewGuid().ToString("N");
            
            HA1 = getMD5Hash(user + ":" + realm + ":" + password);

            // HA2 = MD5(method:digestURI)
            string HA2 = getMD5Hash(HTTPMethod + ":" + mediaURL);

            // response = MD5(HA1:nonce:00000001:cnonce:auth:HA2)
            string response = getMD5Hash(HA1 + ":" + nonce + ":" + "00000001" + ":" + cnonce + ":" + "auth" + ":" + HA2);
            

            return "Authorization: Digest username=\"" + user + "\"," +
                               "realm=\"" + realm + "\"," +
                               "nonce=\"" + nonce + "\"," +
                               "uri=\"" + mediaURL + "\"," +
                               "cnonce=\"" + cnonce + "\"," +
                               "nc=00000001," +
                               "qop=\"auth\"," +
                               "response=\"" + response + "\"," +
                               "opaque=\"" + opaque + "\"";
        }
        
        public string ReCalculateHA2(string HTTPMethod,string MediaURL)
        {
            // HA2 = MD5(method:digestURI)
            string HA2 = getMD5Hash(HTTPMethod + ":" + MediaURL);

            // response = MD5(HA1:nonce:HA2)
            string response = getMD5Hash(HA1 + ":" + nonce + ":" + HA2);

            // This header carries no qop, nc, cnonce or opaque, matching the shorter response
            // hashed above.
            return "Authorization: Digest username=\"" + user + "\", realm=\"" + realm + "\", nonce=\"" + nonce + "\", uri=\"" + MediaURL + "\", response=\"" + response + "\"";
        }

        /// <summary>
        /// Hashes the ASCII bytes of Text, so non-ASCII characters become '?', and returns 32
        /// lowercase hex digits. _sb is shared by every call on the instance, so calls must not
        /// overlap across threads.
        /// </summary>
        private string getMD5Hash(string Text)
        {
            byte[] hash;
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                byte[] inputBytes = Encoding.ASCII.GetBytes(Text);
                hash = md5.ComputeHash(inputBytes);
            }

            _sb.Clear();
            foreach (byte a in hash)
            {
                _sb.Append(a.ToString("x2"));
            }
            return _sb.ToString();
        }
    }
}
