/*
 * Declares one catch-all WCF endpoint that takes any HTTP method on any single-segment path and
 * returns a raw Stream.
 */
using System;
using System.Web;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.IO;

namespace IntegradorVDSControlIdService
{
    [ServiceContract]
    public interface IZKtecoService
    {
        [OperationContract]
        [WebInvoke(Method = "*",
            UriTemplate = "/{param}")]
        
        Stream Request(String param);

    }
}
