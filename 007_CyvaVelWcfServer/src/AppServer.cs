/*
 * Holds one static WCF ServiceHost for ServerInfoService, built once with per-call instancing;
 * Start opens it and Close closes it.
 */
using System.ServiceModel;

namespace CyvaVel.WcfServer
{
    public static class AppServer
    {
        private static ServiceHost host;
        static AppServer()
        {
            host = new ServiceHost(typeof(ServerInfoService));
            host.Description.Behaviors.Find<ServiceBehaviorAttribute>().InstanceContextMode = InstanceContextMode.PerCall;
        }

        public static void Start()
        {
            host.Open();
        }

        public static void Close()
        {
            host.Close();
        }
    }
}
