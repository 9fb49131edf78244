/*
 * Adds a "cacheTime" header to each outgoing reply, holding the cache times listed for the
 * caller's company. Requests pass through unchanged. On reply, the company id is taken from the
 * caller's identity name, from the part before the first colon.
 */
using System;
using System.ServiceModel.Channels;
using System.ServiceModel;
using Service = CyvaVel.WcfServer.ServerCore.Service;

namespace CyvaVel.WcfServer
{
    public class ServerMessageInspector :  System.ServiceModel.Dispatcher.IDispatchMessageInspector
    {
        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            return null;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            int companyId = 0;
            string userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;
            if (!String.IsNullOrWhiteSpace(userName))
            {
                // For a name like "12:x" this gives 12. If the name is blank or the prefix is not
                // a number, companyId stays 0.
                Int32.TryParse(userName.Substring(0, userName.IndexOf(':')), out companyId);
            }

            var cacheTime = Service.common.listCacheTime(companyId);
            MessageHeader header = MessageHeader.CreateHeader("cacheTime", "http://localhost", cacheTime);
            reply.Headers.Add(header);
        }
    }

}
