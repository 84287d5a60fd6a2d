/*
 * Endpoint behavior whose one effect is to attach a CorsMessageInspector to the endpoint's
 * dispatch runtime, so each request and reply on that endpoint passes through it. The other three
 * interface members are required and left empty.
 */
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.ServiceModel;

namespace IntegradorVDSControlIdService.Support
{
    public class CorsBehavior : IEndpointBehavior
    {
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint,
            EndpointDispatcher endpointDispatcher)
        {
            endpointDispatcher.DispatchRuntime.MessageInspectors
                .Add(new CorsMessageInspector());
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }
}
