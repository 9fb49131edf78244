/*
 * Hosts six WCF services, each in its own ServiceHost that creates a new service instance per
 * call. OpenAll opens them in a fixed order and keeps them in a list, and CloseAll closes each
 * host in that list.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace CyvaVel.WcfServer
{
    public class ServiceManager
    {
        private readonly List<ServiceHost> serviceHosts = new List<ServiceHost>();

        public void OpenAll()
        {
            // If any host fails to open, the hosts after it are never opened. Hosts opened before
            // the failure stay open.
            try
            {
                OpenHost<ExampleService>();
                OpenHost<AccountService>();
                OpenHost<BusinessService>();

                OpenHost<CooItemService>();
                OpenHost<CooFileService>();
                OpenHost<CooWebService>();
            }
            catch (System.Exception ex)
            {
                // Logs the inner exception when there is one, otherwise the exception itself.
                ServerCore.SysLog.LogTxt((ex.InnerException ?? ex).ToString());
            }
        }

        public void CloseAll()
        {
            foreach (ServiceHost serviceHost in serviceHosts)
            {
                serviceHost.Close();
            }
        }

        private void OpenHost<T>()
        {
            var serviceType = typeof(T);
            var serviceHost = new ServiceHost(serviceType);
            // Sets per-call mode over whatever mode the service's own attribute declares.
            serviceHost.Description.Behaviors.Find<ServiceBehaviorAttribute>().InstanceContextMode = InstanceContextMode.PerCall;

            if (typeof(CooItemService) == serviceType)
            {
                serviceHost.Description.Behaviors.Add(new MessageBehaviourExtension()); //增加全局信息拦截器
            }
            serviceHost.Open();
            // A host is listed only after Open succeeds, so CloseAll never closes a host that
            // failed to open.
            serviceHosts.Add(serviceHost);
        }
    }
}
