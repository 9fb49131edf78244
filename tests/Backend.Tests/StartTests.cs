using System;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using CyvaVel.WcfCommon;
using Xunit;

namespace Backend.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Starts the server as README does (stubs/start-server.sh; the SQL Server stand-in is
        /// already up), calls it on its configured addresses, then stops it by closing its input.
        /// </summary>
        [Fact]
        public void StartCommandServesSumAndServerInfo()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
            string root = Path.GetFullPath(Path.Combine(bin, "../../../../.."));
            string config = Path.GetFileName(Path.GetDirectoryName(bin));
            var server = Process.Start(new ProcessStartInfo("bash", "stubs/start-server.sh " + config)
            {
                WorkingDirectory = root, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
            });
            try
            {
                Assert.Contains("started", server.StandardOutput.ReadLine());
                var binding = new BasicHttpBinding();
                Assert.Equal(5, new ChannelFactory<IExampleService>(binding, "http://127.0.0.1:8730/ExampleService").CreateChannel().Sum(2, 3));
                Assert.Contains("<Modulus>", new ChannelFactory<IServerInfoService>(binding, "http://127.0.0.1:8730/ServerInfoService").CreateChannel().GetServerInfo().XmlKey);
            }
            finally
            {
                server.StandardInput.Close();
                Assert.True(server.WaitForExit(30000));
            }
        }
    }
}
