/*
 * Provides network checks: a cached ping of a fixed host, a reachability test of an HTTP server
 * that reports the local IPv4 address used to reach it, and a dotted-quad IPv4 syntax check.
 * CheckWebServerOnline keeps the last CheckServerConnection result in two static fields shared by
 * every caller. GetIpComunication learns the local address from DescobrirIpUsado before sending
 * the request, and hands it back only if the request completes.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Integrador.Utility
{
    public static partial class InternetConnectivity
    {
        static bool webServerOnline;
        static DateTime? dtServerOnlineCheck;

        public static bool CheckWebServerOnline()
        {
            // A null timestamp means no check has run yet; otherwise a check made at 10:00 is
            // reused by every call until just after 10:03.
            if (dtServerOnlineCheck == null || dtServerOnlineCheck.Value.AddMinutes(3) < DateTime.Now)
            {
                webServerOnline = CheckServerConnection();
                dtServerOnlineCheck = DateTime.Now;
            }

            return webServerOnline;
        }

        public static bool CheckServerConnection()
        {
            try
            {
                var _Ping = new Ping();
                var _IpWanServerOnline = "servidor-online.example";
                var _buffer = new byte[32];
                var _timeout = 500;
                var _pingOptions = new PingOptions();
                using (_Ping)
                {
                    // Any status other than Success, including a timeout after 500 ms, yields
                    // false; exceptions such as an unresolvable host are caught below and also
                    // yield false.
                    var _reply = _Ping.Send(_IpWanServerOnline, _timeout, _buffer, _pingOptions);
                    return (_reply.Status == IPStatus.Success);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static async Task<string> GetIpComunication(string ipDest, int portaDest)
        {
            var url = "http://" + ipDest + "/";
            // This runs before the try blocks, so an exception from the socket reaches the caller
            // instead of becoming null.
            string ipLocal = DescobrirIpUsado(ipDest, portaDest);
            try
            {
                using (HttpClient http = new HttpClient())
                {
                    http.Timeout = TimeSpan.FromSeconds(5);
                    try
                    {
                        // Any HTTP response counts as reachable, a 404 included, because the
                        // status code is never checked; only a thrown exception or the five-second
                        // timeout returns null.
                        await http.GetAsync(url);
                        return ipLocal;
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }
            }
            catch (HttpRequestException ex)
            {
                Console.WriteLine("❌ Falha ao conectar: " + ex.Message);
                return null;
            }
        }

        private static string DescobrirIpUsado(string ipDestino, int porta)
        {
            // Connecting a UDP socket sends no packet; it only makes the OS pick a route, so
            // LocalEndPoint then holds the IPv4 address of the interface toward the destination.
            using (Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                s.Connect(ipDestino, porta);
                return (s.LocalEndPoint as System.Net.IPEndPoint)?.Address.ToString();
            }
        }

        public static bool CheckIPValid(String strIP)
        {
            //  Split string by "." and check each substring as a number
            if (strIP == null)
                return false;

            var IP4Address = strIP.Split('.');
            if (IP4Address.Length != 4)
                return false;

            // Address Space is 0.0.0.0 to 255.255.255.255
            // Each Octet Address Space 0 - 255
            var maxAddress = (short)255;

            foreach (var ipByte in IP4Address)
            {
                if (ipByte.Length > 3)
                    return false;

                if (!int.TryParse(ipByte, out var octeto) || octeto < 0 || octeto > maxAddress)
                    return false;
            }

            return true;
        }
    }
}
