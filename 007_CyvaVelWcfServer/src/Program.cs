using System;
using System.Threading;

namespace CyvaVel.WcfServer
{
    /// <summary>
    /// Opens the services configured in CyvaVel.WcfServer.exe.config and keeps them open until
    /// Ctrl+C or the end of standard input, then closes them.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            new Thread(() => { while (Console.In.ReadLine() != null) { } stop.Set(); }) { IsBackground = true }.Start();

            AppServer.Start();
            var services = new ServiceManager();
            services.OpenAll();
            Console.WriteLine("CyvaVel.WcfServer started (Ctrl+C or end of input stops it)");

            stop.WaitOne();
            services.CloseAll();
            AppServer.Close();
        }
    }
}
