/*
 * Adds CORS headers to WCF web replies. AfterReceiveRequest sets the headers and status 200 for
 * OPTIONS requests, and BeforeSendReply sets them on every web reply. AddCorsHeaders first strips
 * existing copies so each header appears once.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.ServiceModel;

using System.ServiceModel.Web;
using System.Net;

namespace IntegradorVDSControlIdService.Support
{
    public class CorsMessageInspector : IDispatchMessageInspector
    {
        /// <summary>
        /// Returns null because no correlation state is needed; BeforeSendReply does not use it.
        /// </summary>
        public object AfterReceiveRequest(ref Message request, IClientChannel channel,
            InstanceContext instanceContext)
        {
            var context = WebOperationContext.Current;
            // The context is null outside a web operation, and the ?. keeps such calls from
            // throwing.
            if (context?.IncomingRequest.Method == "OPTIONS")
            {
                AddCorsHeaders();
                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.OK;
            }
            return null;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            if (WebOperationContext.Current != null)
            {
                AddCorsHeaders();
            }
        }

        private void AddCorsHeaders()
        {
            var context = WebOperationContext.Current;

            if (context?.OutgoingResponse?.Headers != null)
            {
                var headers = context.OutgoingResponse.Headers;

                var corsHeaders = new[]
                {
                "Access-Control-Allow-Origin",
                "Access-Control-Allow-Methods",
                "Access-Control-Allow-Headers",
                "Access-Control-Allow-Credentials",
                "Access-Control-Max-Age"
            };

                foreach (var header in corsHeaders)
                {
                    // Clears earlier values, so an OPTIONS request passes through this method
                    // twice and still ends with one value per header.
                    while (headers[header] != null)
                    {
                        headers.Remove(header);
                    }
                }

                // Allow-Credentials and Max-Age are removed above but not added again, so replies
                // carry neither.
                headers.Add("Access-Control-Allow-Origin", "*");
                headers.Add("Access-Control-Allow-Methods", "GET, POST, PUT, DELETE, OPTIONS");
                headers.Add("Access-Control-Allow-Headers", "Content-Type, Authorization, X-Requested-With");
            }
        }
    }
}
