using System;
using System.Web;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.IO;

namespace IntegradorVDSControlIdService
{
    [ServiceContract]
    public interface IIntelbrasService
    {

        [OperationContract]
        [WebInvoke(Method = "POST",
        BodyStyle = WebMessageBodyStyle.Bare,
        RequestFormat = WebMessageFormat.Json,
        ResponseFormat = WebMessageFormat.Json, UriTemplate = "/IntelbrasXpeEvent")]
        void EventXpe(DoorLog xpeEvent);


        /// <summary>
        /// Keepalive of the BioT terminals.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
        UriTemplate = "/KeepAliveBioT")]
        void KeepAlive();


        /// <summary>
        /// The ResponseBioT return is serialised as JSON.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
        BodyStyle = WebMessageBodyStyle.Bare,
        RequestFormat = WebMessageFormat.Json,
        ResponseFormat = WebMessageFormat.Json, UriTemplate = "/IntelbrasBioTEvent")]
        ResponseBioT EventoFacialBioT(Stream eventBioT);


        /// <summary>
        /// CT3000 events, posted by the controller to the path the Integrador configures.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
        BodyStyle = WebMessageBodyStyle.Bare,
        RequestFormat = WebMessageFormat.Json,
        ResponseFormat = WebMessageFormat.Json, UriTemplate = "/CtBioTEvent")]
        void EventoCt3000(Stream eventoCt3000);
    }
}
