using System;
using System.Collections.Specialized;
using System.Web.Security;
using System.Reflection;
using System.ServiceModel;

namespace CyvaVel.WcfServer.ServerCore
{
    public class CooMembershipProvider : SqlMembershipProvider
    {
        public override void Initialize(string name, NameValueCollection config)
        {
            base.Initialize(name, config);
            // Replaces the private connection string of SqlMembershipProvider by reflection with the
            // database of the caller that sets the provider up; as that happens once, each later
            // use is pointed at its own caller's company database by BaseService.AspNet_changeDb.
            FieldInfo fi = this.GetType().BaseType.GetField("_sqlConnectionString", BindingFlags.NonPublic | BindingFlags.Instance);
            string confi = ServiceSecurityContext.Current.PrimaryIdentity.Name;
            if (!String.IsNullOrWhiteSpace(confi))
            {
                // Throws when the identity name has no colon or a non-numeric prefix; with an
                // empty name the configured connection string stays.
                fi.SetValue(this, SCS.databaseString(Convert.ToInt32(confi.Substring(0, confi.IndexOf(':')))));
            }

        }
    }
}
