/*
 * Base class for the WCF services that derives everything from the caller's name, taken from
 * ServiceSecurityContext or, failing that, from HttpContext. A name of the form
 * "<companyId>:<name>" yields the company ID, and Grole and Guser then find that user in SCS's
 * cached company users. changeDatabase points a DbContext at the caller's company database, or at
 * the database with the lowest icount for callers without a prefix, and records the chosen
 * database in newDBid. AspNet_changeDb instead repoints the membership and role providers'
 * connection string.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.ServiceModel;
using System.Web;
using System.Reflection;
using System.Web.Configuration;
using System.Web.Security;
using CyvaVel.Data.Mapping;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfServer.ServerCore;

namespace CyvaVel.WcfServer
{
    public class BaseService
    {
        /// <summary>
        /// newDBid is set only by changeDatabase, and CreateUser reads it immediately after calling
        /// that method.
        /// </summary>
        public int newDBid;
        /// <summary>
        /// Each service instance creates its own context, which changeDatabase can repoint.
        /// </summary>
        public CyvaVelEntities ctx = new CyvaVelEntities();
        private Dictionary<int, configCacheDb> databases = new Dictionary<int, configCacheDb>();
        private Dictionary<int, configCache> companyConfigs = new Dictionary<int, configCache>();

        public string dbString()
        {
            // The appSettings key is read exactly as spelled, "ConnectiongString".
            return WebConfigurationManager.AppSettings["ConnectiongString"];
        }

        public void AspNet_changeDb()
        {
            // The providers are set up once; each use points them at the signed-in caller's
            // company database (the configured one when no caller is signed in).
            string connectionString = companyId > 0 ? SCS.databaseString(companyId) : dbString();
            // The private _sqlConnectionString field declared on the provider's base type is
            // overwritten by reflection; if that field is not found, the provider keeps its
            // current connection. Membership.Provider and Roles.Provider are static, so the change
            // holds for all later calls in the app domain.
            FieldInfo membershipField = Membership.Provider.GetType().BaseType.GetField(
               "_sqlConnectionString", BindingFlags.NonPublic | BindingFlags.Instance);
            if (membershipField != null)
            {
                membershipField.SetValue(Membership.Provider, connectionString);
            }
            FieldInfo roleField = System.Web.Security.Roles.Provider.GetType().BaseType.GetField(
                "_sqlConnectionString", BindingFlags.NonPublic | BindingFlags.Instance);
            if (roleField != null)
            {
                roleField.SetValue(Roles.Provider, connectionString);
            }
        }


        public void changeDatabase(DbContext db)
        {

            // Both dictionaries are reloaded from SCS on every call: databases is keyed by
            // database ID, and companyConfigs by company ID with a dbId for each company.
            companyConfigs = SCS.DictionaryConfig(out databases);
            string userName = string.Empty;
            if (ServiceSecurityContext.Current!=null)
            {
                userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            }
            else if (HttpContext.Current!=null&&HttpContext.Current.User!=null)
            {
                userName = HttpContext.Current.User.Identity.Name;
            }
            // An empty name, or one with no colon after the first character (such as "alice" or
            // ":alice"), takes the fallback branch.
            if (string.IsNullOrWhiteSpace(userName) || userName.IndexOf(':') <= 0)
            {
                // Databases are sorted by ascending icount and the first is used, so icounts 5, 2
                // and 9 select the database with 2.
                List<configCacheDb> databasesByCount = databases.Values.OrderBy(x => x.icount).ToList();
              
                if (databasesByCount.Count > 0)
                {
                    ConnectionTools.ChangeDatabase(
                        db, databasesByCount[0].initialCatalog, databasesByCount[0].dataSource, databasesByCount[0].userId, databasesByCount[0].password);
                }
                newDBid = databasesByCount[0].ID;
            }
            else
            {
                // "15:alice" gives company 15, whose dbId in companyConfigs selects the entry in
                // databases; a non-numeric prefix makes Convert.ToInt32 throw here, while the
                // companyId property returns 0 instead.
                int companyId = Convert.ToInt32(userName.Substring(0, userName.IndexOf(':')));

                ConnectionTools.ChangeDatabase(
               db, databases[companyConfigs[companyId].dbId].initialCatalog, databases[companyConfigs[companyId].dbId].dataSource, databases[companyConfigs[companyId].dbId].userId, databases[companyConfigs[companyId].dbId].password);
                newDBid = companyConfigs[companyId].dbId;
            }
        }

        /// <summary>
        /// Returns 0 when there is no caller, no prefix or a prefix that is not an integer, so
        /// "15:alice" gives 15 and "x:alice" gives 0.
        /// </summary>
        public int companyId
        {
            get
            {
                int companyId = 0;
                string userName = string.Empty;
                if (ServiceSecurityContext.Current != null)
                {
                    userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

                }
                else if (HttpContext.Current != null && HttpContext.Current.User != null)
                {
                    userName = HttpContext.Current.User.Identity.Name;
                }
                if (!string.IsNullOrWhiteSpace(userName) && userName.IndexOf(':') > 0)
                { int.TryParse(userName.Substring(0, userName.IndexOf(':')), out companyId); }
                return companyId;
            }
        }

        /// <summary>
        /// Returns the RoleIds of the first cached user in the caller's company whose full prefixed
        /// name matches case-insensitively; the result is empty when companyId is 0 or no user
        /// matches.
        /// </summary>
        public string Grole
        {
            get
            {
                string roleIds = string.Empty;
                string userName=string.Empty;
                if (ServiceSecurityContext.Current!=null)
                {
                    userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

                }
                else if (HttpContext.Current!=null&&HttpContext.Current.User!=null)
                {
                    userName = HttpContext.Current.User.Identity.Name;
                }
                if (companyId > 0)
                {
                    List<cUser> users = SCS.ListCompanyUsers(companyId).Where(x => x.UserName.ToLower() == userName.ToLower()).ToList();
                    if (users.Count > 0)
                    {
                        roleIds = users[0].RoleIds;
                    }
                }
                return roleIds;
            }
        }
        /// <summary>
        /// Finds the user the same way as Grole and returns that user's UserId, or Guid.Empty when
        /// there is no company or no match.
        /// </summary>
        public Guid Guser
        {
            get
            {
                Guid userId = Guid.Empty;
                string userName=string.Empty;
                if (ServiceSecurityContext.Current!=null)
                {
                    userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

                }
                else if (HttpContext.Current!=null&&HttpContext.Current.User!=null)
                {
                    userName = HttpContext.Current.User.Identity.Name;
                }
                if (companyId > 0)
                {
                    List<cUser> users = SCS.ListCompanyUsers(companyId).Where(x => x.UserName.ToLower() == userName.ToLower()).ToList();
                    if (users.Count > 0)
                    {
                        userId = users[0].UserId.Value;
                    }
                }
                return userId;
            }
        }




        /// <summary>
        /// Returns the raw identity name, including any "&lt;id&gt;:" prefix, or an empty string
        /// when neither context has a user.
        /// </summary>
        public string currentUserName
        {
            get
            {
                string userName = string.Empty;
                if (ServiceSecurityContext.Current!=null)
                {
                    userName=ServiceSecurityContext.Current.PrimaryIdentity.Name;
                }
                else if (HttpContext.Current!=null&&HttpContext.Current.User!=null)
                {
                    userName=HttpContext.Current.User.Identity.Name;
                }
                return userName;
            }
        }

    }
}
