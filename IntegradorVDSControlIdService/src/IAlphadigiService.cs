/*
 * Declares the WCF JSON endpoints that receive event and heartbeat posts, with Bare bodies
 * deserialized straight into the parameter without a wrapper object.
 */
using System;
using System.Web;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.IO;


namespace IntegradorVDSControlIdService
{
    [ServiceContract]
    interface IAlphadigiService
    {

        [OperationContract]
        [WebInvoke(Method = "POST",
        BodyStyle = WebMessageBodyStyle.Bare,
        RequestFormat = WebMessageFormat.Json,
        ResponseFormat = WebMessageFormat.Json, UriTemplate = "/Event")]
        Stream Event(RequestAlpha AlphaEvent);


        /// <summary>
        /// Returning Stream lets the implementation write the raw response body itself.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
        BodyStyle = WebMessageBodyStyle.Bare,
        RequestFormat = WebMessageFormat.Json,
        ResponseFormat = WebMessageFormat.Json, UriTemplate = "/Heartbeat")]
        Stream heartbeat(ReceiveHeartbeat Heartbeat);
    }
}
