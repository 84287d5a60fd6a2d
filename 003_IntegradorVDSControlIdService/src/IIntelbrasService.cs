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
        /// No OperationContract, so this method is not exposed as an operation of the contract.
        /// </summary>
        [WebInvoke(Method = "GET",
        UriTemplate = "/KeepAliveBioT")]
        void KeepAlive();


        /// <summary>
        /// No OperationContract; the ResponseBioT return is serialised as JSON if this is exposed.
        /// </summary>
        [WebInvoke(Method = "POST",
        BodyStyle = WebMessageBodyStyle.Bare,
        RequestFormat = WebMessageFormat.Json,
        ResponseFormat = WebMessageFormat.Json, UriTemplate = "/IntelbrasBioTEvent")]
        ResponseBioT EventoFacialBioT(Stream eventBioT);


        /// <summary>
        /// No OperationContract, so this member stays off the contract like KeepAlive.
        /// </summary>
        [WebInvoke(Method = "POST",
        BodyStyle = WebMessageBodyStyle.Bare,
        RequestFormat = WebMessageFormat.Json,
        ResponseFormat = WebMessageFormat.Json, UriTemplate = "/CtBioTEvent")]
        void EventoCt3000(Stream eventoCt3000);
    }
}
