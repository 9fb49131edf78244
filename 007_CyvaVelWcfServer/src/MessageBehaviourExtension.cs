/*
 * Attaches a new ServerMessageInspector to each endpoint dispatcher when the host applies its
 * service behaviors, so every message on every endpoint passes through an inspector. The
 * binding-parameter and validation hooks do nothing.
 */
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace CyvaVel.WcfServer
{
    /// <summary>
    /// Adds ServerMessageInspector to every endpoint of the service.
    /// </summary>
    public class MessageBehaviourExtension : IServiceBehavior
    {
        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher channelDispatcher in serviceHostBase.ChannelDispatchers)
            {
                foreach (EndpointDispatcher endpointDispatcher in channelDispatcher.Endpoints)
                {
                    // Channel dispatchers exist only once the host is opening, which is when this
                    // method runs. Each endpoint receives its own inspector instance.
                    endpointDispatcher.DispatchRuntime.MessageInspectors.Add(new ServerMessageInspector());
                }
            }
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }
}
