/*
 * Starts the real server as a separate process through a bash script and calls its services over
 * HTTP at the addresses it serves. WithServer waits until the server's first output line contains
 * "started", runs the calls, and in every case closes the server's standard input and waits up to
 * 30 seconds for it to exit. Tests that need signed-in calls register their own companies and send
 * a Credentials header for "id:user".
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using CyvaVel.WcfCommon;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfServer;
using Xunit;

namespace Backend.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Starts the server as README does (stubs/start-server.sh; the SQL Server stand-in is
        /// already up), runs the calls against its configured addresses, then stops it by closing
        /// its input.
        /// </summary>
        private static void WithServer(Action calls)
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
            // Goes five levels up: from <repo>/tests/Backend.Tests/bin/Debug/<fw> this reaches
            // <repo>, where the script path is relative.
            string root = Path.GetFullPath(Path.Combine(bin, "../../../../.."));
            // The name of the output folder's parent, for example Debug for .../bin/Debug/<fw>, is
            // passed to the script as its argument.
            string config = Path.GetFileName(Path.GetDirectoryName(bin));
            var server = Process.Start(new ProcessStartInfo("bash", "stubs/start-server.sh " + config)
            {
                WorkingDirectory = root, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
            });
            try
            {
                // ReadLine blocks until the server prints its first line, so the calls start only
                // after that line contains "started".
                Assert.Contains("started", server.StandardOutput.ReadLine());
                calls();
            }
            finally
            {
                // Closing stdin tells the server to stop, and the process must exit within 30,000
                // ms.
                server.StandardInput.Close();
                Assert.True(server.WaitForExit(30000));
            }
        }

        private static T Client<T>()
        {
            // Each address is this base plus the contract name without its leading I.
            return new ChannelFactory<T>(BusinessFixture.ClientBinding(), "http://127.0.0.1:8730/" + typeof(T).Name.Substring(1)).CreateChannel();
        }

        [Fact]
        public void StartCommandServesSumAndServerInfo()
        {
            WithServer(() =>
            {
                Assert.Equal(5, Client<IExampleService>().Sum(2, 3));
                Assert.Contains("<Modulus>", Client<IServerInfoService>().GetServerInfo().XmlKey);
            });
        }

        /// <summary>A write the database refuses is not left behind for the next caller.</summary>
        [Fact]
        public void EachCallGetsItsOwnServiceInstance()
        {
            WithServer(() =>
            {
                int a = Register(), b = Register();
                var group = new List<CooCategoryGroupDTO> { new CooCategoryGroupDTO { groupId = Guid.NewGuid(), groupName = "g" } };
                // Trace: the same groupId sent twice for company a fails the second time; company
                // b's app insert must then succeed and be the only app listApps finds.
                Business(a, s => s.BulkAdapterGroups(group, null, null));
                Assert.ThrowsAny<FaultException>(() => Business(a, s => s.BulkAdapterGroups(group, null, null)));
                Business(b, s => s.BulkAdapterApps(new List<CooAppDTO> { new CooAppDTO { pName = "app", status = true } }, null, null));
                Business(b, s => Assert.Single(s.listApps("pName == \"app\"")));
            });
        }

        /// <summary>A failed import answers with a plain fault, without the exception's details.</summary>
        [Fact]
        public void WebServiceFaultHidesTheExceptionDetails()
        {
            WithServer(() =>
            {
                var company = "co" + Guid.NewGuid().ToString("N").Substring(0, 10);
                string msg;
                Assert.True(Client<IAccountService>().CreateUser("boss", "pw1", "x@example.com", out msg, company), msg);
                var e = Assert.ThrowsAny<FaultException>(() => Client<ICooWebService>().testData(new WSDLMessage { companyName = company, username = "boss", password = "pw1" }));
                // FaultException<ExceptionDetail> is the form that carries server exception
                // details, so this fault must be the plain kind, and its text must not name a
                // NullReferenceException.
                Assert.IsNotType<FaultException<ExceptionDetail>>(e);
                Assert.DoesNotContain("NullReference", e.Message);
            });
        }

        private static int Register()
        {
            string msg;
            int cid;
            var company = "co" + Guid.NewGuid().ToString("N").Substring(0, 10);
            // Every registration uses a fresh company name with the same user and password, which
            // Business relies on.
            Assert.True(Client<IAccountService>().CreateUser("boss", "pw1", "x@example.com", out msg, company), msg);
            Client<IAccountService>().Login("boss", "pw1", company, out cid);
            return cid;
        }

        /// <summary>Calls BusinessService as "cid:boss" with the Credentials header.</summary>
        private static void Business(int cid, Action<IBusinessService> call)
        {
            var client = Client<IBusinessService>();
            using (new OperationContextScope((IContextChannel)client))
            {
                OperationContext.Current.OutgoingMessageHeaders.Add(new Credentials { UserName = cid + ":boss", Password = "pw1" }.ToMessageHeader());
                call(client);
            }
        }
    }
}
