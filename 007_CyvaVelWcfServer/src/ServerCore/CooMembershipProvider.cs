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
            FieldInfo connectionStringField = this.GetType().BaseType.GetField("_sqlConnectionString", BindingFlags.NonPublic | BindingFlags.Instance);
            string identityName = ServiceSecurityContext.Current.PrimaryIdentity.Name;
            if (!String.IsNullOrWhiteSpace(identityName))
            {
                // Throws when the identity name has no colon or a non-numeric prefix; with an
                // empty name the configured connection string stays.
                connectionStringField.SetValue(this, SCS.databaseString(Convert.ToInt32(identityName.Substring(0, identityName.IndexOf(':')))));
            }

        }
    }
}
