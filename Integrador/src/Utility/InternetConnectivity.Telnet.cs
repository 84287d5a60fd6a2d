using System;
using System.Net.Sockets;

namespace Integrador.Utility
{
    public static partial class InternetConnectivity
    {
        /// <summary>
        /// Whether the portal's web server (URL_VDS) accepts a TCP connection on its port within 3 s,
        /// for networks that drop ping.
        /// </summary>
        public static bool CheckServerConnectionTelnet()
        {
            return ConectaTcp(GlobalVariables.URL_VDS);
        }

        /// <summary>
        /// Whether the sync API (URL_API) accepts a TCP connection on its port within 3 s.
        /// </summary>
        public static bool CheckApiServerConnectionTelnet()
        {
            return ConectaTcp(GlobalVariables.URL_API);
        }

        private static bool ConectaTcp(string url)
        {
            try
            {
                var uri = new Uri(url);
                using (var client = new TcpClient())
                {
                    return client.ConnectAsync(uri.Host, uri.Port).Wait(3000) && client.Connected;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
