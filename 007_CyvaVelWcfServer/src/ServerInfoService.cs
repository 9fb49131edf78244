using System;
using System.Security.Cryptography;
using System.Web.Security;
using CyvaVel.WcfCommon;

namespace CyvaVel.WcfServer
{
    public class ServerInfoService : BaseService, IServerInfoService
    {
        /// <summary>
        /// The server's RSA key pair for this run; clients get its public half as XML.
        /// </summary>
        private static readonly RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024);

        public ServerInfo GetServerInfo()
        {
            return new ServerInfo { DateTime = DateTime.Now, XmlKey = rsa.ToXmlString(false) };
        }

        public string ChangePassword(string UserName, string OldPassword, string NewPassword)
        {
            this.AspNet_changeDb();
            if (!Membership.Provider.ChangePassword(UserName, OldPassword, NewPassword)) return "statusggerror";
            // Sign-in checks the company's cached users: drop them so the new password counts.
            ServerCore.SCS.updateCompanyUsers(Convert.ToInt32(UserName.Split(':')[0]));
            return "statusggok";
        }
    }

    public class ExampleService : IExampleService
    {
        public int Sum(int a, int b)
        {
            return a + b;
        }
    }
}
