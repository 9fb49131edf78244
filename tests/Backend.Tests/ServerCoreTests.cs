/*
 * Hosts four WCF services in the test process on loopback, then creates one company and its first
 * user through the account service in the fixture's constructor. xUnit builds ServerCoreFixture
 * once for ServerCoreTests, so every test shares the hosts, that company, its id and the "id:user"
 * caller name. Tests that need other accounts register their own companies under random names. A
 * client reaches a service at Base plus its class name, found by stripping the contract's leading
 * I. Signed-in calls add a Credentials header inside an OperationContextScope.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.ServiceModel;
using System.ServiceModel.Description;
using CyvaVel.WcfCommon;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfServer;
using CyvaVel.WcfServer.ServerCore;
using WcfIdentity;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Hosts the server core's services on loopback against the SQL Server stand-in and registers
    /// one company through AccountService.CreateUser, as a client would.
    /// </summary>
    public class ServerCoreFixture : IDisposable
    {
        /// <summary>
        /// Each service listens at this base plus its class name, for example Base +
        /// "AccountService".
        /// </summary>
        public const string Base = "http://127.0.0.1:18751/";
        private readonly List<ServiceHost> hosts = new List<ServiceHost>();
        /// <summary>
        /// "co" plus the first 10 hex digits of a new Guid, giving a fresh company name on each run
        /// against the shared database.
        /// </summary>
        public readonly string Company = "co" + Guid.NewGuid().ToString("N").Substring(0, 10);
        public readonly string User = "boss";
        public readonly string Password = "pw1";
        /// <summary>
        /// Created, Msg and CompanyId are filled in by the constructor's registration and login and
        /// are then read by the tests.
        /// </summary>
        public bool Created;
        public string Msg;
        public int CompanyId;

        public ServerCoreFixture()
        {
            Open(typeof(AccountService), typeof(IAccountService), false);
            Open(typeof(ServerInfoService), typeof(IServerInfoService), false);
            Open(typeof(ExampleService), typeof(IExampleService), false);
            // Only CooItemService requires a caller and carries the extra message behavior, so
            // only its operations need the Credentials header.
            Open(typeof(CooItemService), typeof(ICooItemService), true).Description.Behaviors.Add(new MessageBehaviourExtension());
            BusinessFixture.OnOwnThread(() => { foreach (var h in hosts) h.Open(); });
            // Registration failures are caught into Msg instead of thrown, so the fixture still
            // builds and the registration test reports the server's message as its failure text.
            try
            {
                Created = Client<IAccountService>().CreateUser(User, Password, "boss@example.com", out Msg, Company);
                // Login fills CompanyId, which Caller and the direct database check both depend
                // on.
                Client<IAccountService>().Login(User, Password, Company, out CompanyId);
            }
            catch (Exception e)
            {
                Msg = e.Message;
            }
        }

        private ServiceHost Open(Type service, Type contract, bool requireCaller)
        {
            var host = new ServiceHost(service, new Uri(Base + service.Name));
            // 1 << 24 is 16,777,216 bytes, the largest message each endpoint will accept.
            host.AddServiceEndpoint(contract, new BasicHttpBinding { MaxReceivedMessageSize = 1 << 24 }, "");
            // Faults from these hosts carry the server-side exception details.
            host.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
            host.Description.Behaviors.Add(new ChallengeSecurityBehavior(requireCaller));
            hosts.Add(host);
            return host;
        }

        public T Client<T>()
        {
            var name = typeof(T).Name.Substring(1);
            return new ChannelFactory<T>(BusinessFixture.ClientBinding(), Base + name).CreateChannel();
        }

        /// <summary>Calls a signed-in operation with the Credentials header.</summary>
        public R SignedIn<T, R>(string userName, string password, Func<T, R> call)
        {
            var client = Client<T>();
            // The scope makes OperationContext.Current belong to this channel, so the header added
            // next goes out with the call made inside the scope; a call after the using block
            // would go without it.
            using (new OperationContextScope((IContextChannel)client))
            {
                OperationContext.Current.OutgoingMessageHeaders.Add(new Credentials { UserName = userName, Password = password }.ToMessageHeader());
                return call(client);
            }
        }

        public void Dispose()
        {
            BusinessFixture.OnOwnThread(() => { foreach (var h in hosts) h.Close(); });
        }
    }

    public class ServerCoreTests : IClassFixture<ServerCoreFixture>
    {
        private readonly ServerCoreFixture f;

        public ServerCoreTests(ServerCoreFixture f)
        {
            this.f = f;
        }

        /// <summary>
        /// User names are stored as company id, a colon and the user, for example "12:" plus the
        /// user for company 12, as the SQL lookup and GetUser below show.
        /// </summary>
        private string Caller { get { return f.CompanyId + ":" + f.User; } }

        [Fact]
        public void CreateUserRegistersANewCompanyAndLoginFindsIt()
        {
            Assert.True(f.Created, f.Msg);
            Assert.True(f.CompanyId > 0);
        }

        [Fact]
        public void CreateUserTakesOverAPreMadeCompany()
        {
            var pre = "a__pre" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var taken = "co" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var account = f.Client<IAccountService>();
            string msg;
            // The first registration uses a name starting with a__pre; after it, a second owner
            // registering a new name must be able to log in there, and that company must keep the
            // requested name.
            Assert.True(account.CreateUser("first", "p1", "a@example.com", out msg, pre), msg);
            Assert.True(account.CreateUser("owner", "p2", "b@example.com", out msg, taken), msg);
            int cid;
            Assert.True(account.Login("owner", "p2", taken, out cid));
            Assert.Equal(taken, account.GetCurrentCompany(taken).cname);
        }

        [Fact]
        public void CreateUserLeavesACompanyWithPreInItsName()
        {
            // This name contains pre but doesn't start with a__pre; after another registration,
            // the first user must still be able to log in to it.
            var real = "xypre" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var account = f.Client<IAccountService>();
            string msg;
            int cid;
            Assert.True(account.CreateUser("alice", "pa", "a@example.com", out msg, real), msg);
            Assert.True(account.CreateUser("bob", "pb", "b@example.com", out msg, "co" + Guid.NewGuid().ToString("N").Substring(0, 10)), msg);
            Assert.True(account.Login("alice", "pa", real, out cid));
        }

        [Fact]
        public void CreateUserKeepsThePasswordHashed()
        {
            // Enlist=false keeps this direct connection out of any ambient transaction; the stored
            // password must differ from the plain one.
            using (var c = new SqlConnection(SCS.databaseString(f.CompanyId) + ";Enlist=false"))
            {
                c.Open();
                var cmd = new SqlCommand("select m.Password from [dbo].[aspnet_Membership] m inner join [dbo].[aspnet_Users] u on u.UserId=m.UserId where u.UserName=@name", c);
                cmd.Parameters.AddWithValue("@name", Caller);
                Assert.NotEqual(f.Password, (string)cmd.ExecuteScalar());
            }
        }

        [Fact]
        public void LoginRefusesAWrongPassword()
        {
            int cid;
            Assert.False(f.Client<IAccountService>().Login(f.User, "wrong", f.Company, out cid));
        }

        [Fact]
        public void GetUserReadsTheMember()
        {
            Assert.Equal(Caller, f.Client<IAccountService>().GetUser(Caller).UserName);
        }

        [Fact]
        public void GetCurrentCompanyGivesTheCompany()
        {
            Assert.Equal(f.CompanyId, f.Client<IAccountService>().GetCurrentCompany(f.Company).ID);
        }

        [Fact]
        public void CheckUserNameTellsATakenName()
        {
            Assert.True(f.Client<IAccountService>().CheckUserName(Caller));
        }

        [Fact]
        public void ChangePasswordChangesIt()
        {
            var account = f.Client<IAccountService>();
            var user = "clerk";
            var company = "co" + Guid.NewGuid().ToString("N").Substring(0, 10);
            string msg;
            int cid;
            Assert.True(account.CreateUser(user, "old", "c@example.com", out msg, company), msg);
            account.Login(user, "old", company, out cid);
            // A successful change answers "statusggok", and afterwards only the new password logs
            // in.
            Assert.Equal("statusggok", account.ChangePassword(cid + ":" + user, "old", "new"));
            Assert.True(account.Login(user, "new", company, out cid));
        }

        [Fact]
        public void ServerInfoGivesTimeAndPublicKey()
        {
            var info = f.Client<IServerInfoService>().GetServerInfo();
            // The public key comes as RSA key XML, which contains a <Modulus> element.
            Assert.Contains("<Modulus>", info.XmlKey);
            // The server clock must be within 5 minutes of the test machine's clock.
            Assert.True(Math.Abs((info.DateTime - DateTime.Now).TotalMinutes) < 5);
        }

        [Fact]
        public void ServerInfoChangePasswordRefusesAWrongOldPassword()
        {
            // A wrong old password answers "statusggerror" instead of throwing.
            Assert.Equal("statusggerror", f.Client<IServerInfoService>().ChangePassword(Caller, "wrong", "x"));
        }

        [Fact]
        public void ExampleSums()
        {
            Assert.Equal(5, f.Client<IExampleService>().Sum(2, 3));
        }

        [Fact]
        public void SignedInCallsWorkInTheCallersCompany()
        {
            Assert.True(f.SignedIn<ICooItemService, bool>(Caller, f.Password, c => c.CreateMSG(new CooMessageRWDTO { mContent = "hello" }, null)));
            // Only this test adds messages to the fixture's company, so the listing finds exactly
            // one item, and it carries the company id taken from the caller name.
            var list = f.SignedIn<ICooItemService, CooMessageRWListDTO>(Caller, f.Password, c => c.ListCooMessage(null, 0, 1, 10));
            Assert.Equal(1, list.itemCount);
            Assert.Equal(f.CompanyId, list.listItems[0].companyId);
        }

        [Fact]
        public void SignInHeaderWithBadCredentialsIsRefused()
        {
            // A wrong password in the header comes back as a FaultException whose text names the
            // bad credentials.
            var e = Assert.Throws<FaultException>(() => f.SignedIn<ICooItemService, int>(Caller, "wrong", c => c.ListCount(1)));
            Assert.Contains("Incorrect credentials!", e.Message);
        }
    }
}
