/*
 * Declares a POST endpoint that takes a visitor hash id from the last path segment and returns
 * nothing.
 */
using System;
using System.Web;
using System.ServiceModel;
using System.ServiceModel.Web;


namespace IntegradorVDSControlIdService
{
    [ServiceContract]
    public interface IForAcessoService
    {

        [OperationContract]
        [WebInvoke(Method = "POST",
        ResponseFormat = WebMessageFormat.Json,
        UriTemplate = "baixar_visitante/{hashId}")]
        void BaixarVisitante(String hashId);      

    }

}
