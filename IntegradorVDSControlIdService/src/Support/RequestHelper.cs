/*
 * Static helpers for raw WCF requests: they parse a form-urlencoded string into a dictionary, read
 * a whole stream into bytes, and find the caller's IP from the current operation context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.IO;

namespace IntegradorVDSControlIdService.Support
{
    public class RequestHelper
    {
        public static Dictionary<string, string> DecodeRequestFormUrlencoded(string parametros)
        {
            var keys = new Dictionary<string, string>();

            var items = parametros.Split('&');

            foreach (var item in items)
            {
                // Splitting at most twice keeps later '=' in the value: "a=b=c" gives key "a" and
                // value "b=c". Values are not URL-decoded.
                var itemKeyValue = item.Split(new char[] { '=' }, 2);

                // A pair without '=', including an empty input, leaves no index 1 and throws
                // IndexOutOfRangeException. A repeated key makes Add throw ArgumentException.
                keys.Add(itemKeyValue[0], itemKeyValue[1]);
            }

            return keys;
        }

        public static byte[] ReadToEnd(System.IO.Stream stream)
        {
            long originalPosition = 0;

            // Seekable streams are rewound so the whole content is read, and the finally restores
            // the caller's position.
            if (stream.CanSeek)
            {
                originalPosition = stream.Position;
                stream.Position = 0;
            }

            try
            {
                // Pre-sizes the buffer to the known length, capped at int.MaxValue; unseekable
                // streams start empty and grow.
                var initialCapacity = stream.CanSeek ? (int)Math.Min(stream.Length, int.MaxValue) : 0;

                using (var memoryStream = new MemoryStream(initialCapacity))
                {
                    stream.CopyTo(memoryStream, 81920);

                    // GetBuffer returns the internal array without copying, which matches the data
                    // only when the array is exactly full. Otherwise ToArray copies just the
                    // written bytes.
                    return memoryStream.Length == memoryStream.Capacity ? memoryStream.GetBuffer() : memoryStream.ToArray();
                }
            }
            finally
            {
                if (stream.CanSeek)
                {
                    stream.Position = originalPosition;
                }
            }
        }

        /// <summary>
        /// Takes the last ','-separated entry of X-Forwarded-For, and of it the last ':'-separated
        /// segment (an IPv4 address mapped as ::ffff:a.b.c.d), else the socket's remote address.
        /// </summary>
        public static string GetIpRequest() {
            var properties = System.ServiceModel.OperationContext.Current.IncomingMessageProperties;
            // Read up front because it is the fallback when the header yields nothing.
            var endpointLoadBalancer = properties[System.ServiceModel.Channels.RemoteEndpointMessageProperty.Name] as System.ServiceModel.Channels.RemoteEndpointMessageProperty;

            string ip = string.Empty;

            if (properties.Keys.Contains(System.ServiceModel.Channels.HttpRequestMessageProperty.Name))
            {
                var httpRequest = properties[System.ServiceModel.Channels.HttpRequestMessageProperty.Name] as System.ServiceModel.Channels.HttpRequestMessageProperty;
                if (httpRequest != null && httpRequest.Headers["X-Forwarded-For"] != null)
                    ip = httpRequest.Headers["X-Forwarded-For"].Split(',').LastOrDefault().Split(':').LastOrDefault().Trim();
            }

            if (string.IsNullOrEmpty(ip))
                ip = endpointLoadBalancer.Address;

            return ip;
        }

    }
}
