/*
 * Declares two WCF POST endpoints for access controller events and license plate events, each
 * taking the raw request body as a Stream.
 */
using System;
using System.Web;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.IO;


namespace IntegradorVDSControlIdService
{
    [ServiceContract]
    public interface IHikvisionService
    {

        [OperationContract]
        [WebInvoke(Method = "POST",
        ResponseFormat = WebMessageFormat.Json, 
        UriTemplate = "/AccessControllerEvent")]
        void AccessControllerEvent(Stream stream);


        /// <summary>
        /// Because the body is an untyped Stream, the implementation must read and parse the plate
        /// event format itself.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
        ResponseFormat = WebMessageFormat.Json,
        UriTemplate = "/EventLpr")]
        void LprEvent(Stream stream);
    }

}
