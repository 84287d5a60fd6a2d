/*
 * Service-wide form of CorsBehavior. When the host applies dispatch behaviors, it walks every
 * channel dispatcher and every endpoint under each one, adding a CorsMessageInspector to all of
 * them. One registration therefore covers every endpoint of the service.
 */
using System.ServiceModel.Description;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace IntegradorVDSControlIdService.Support
{
    public class CorsServiceBehavior : IServiceBehavior
    {
        public void AddBindingParameters(ServiceDescription serviceDescription,
            ServiceHostBase serviceHostBase,
            System.Collections.ObjectModel.Collection<ServiceEndpoint> endpoints,
            BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription,
            ServiceHostBase serviceHostBase)
        {
            foreach (var channelDispatcher in serviceHostBase.ChannelDispatchers)
            {
                // The cast is needed because ChannelDispatchers holds ChannelDispatcherBase items,
                // which expose no Endpoints. An entry of another type would throw
                // InvalidCastException.
                foreach (var endpoint in ((ChannelDispatcher)channelDispatcher).Endpoints)
                {
                    endpoint.DispatchRuntime.MessageInspectors.Add(new CorsMessageInspector());
                }
            }
        }

        public void Validate(ServiceDescription serviceDescription,
            ServiceHostBase serviceHostBase)
        {
        }
    }
}
