/*
 * Declares one WCF endpoint whose empty UriTemplate receives JSON event posts at the service base
 * address itself.
 */
using System;
using System.Web;
using System.ServiceModel;
using System.ServiceModel.Web;


namespace IntegradorVDSControlIdService
{
    [ServiceContract]
    public interface IBravasService
    {

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "", Method = "POST")]
        void Event(Request e);

    }

}
