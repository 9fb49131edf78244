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
        public int newDBid;
        public CyvaVelEntities ctx = new CyvaVelEntities();
        private Dictionary<int, configCacheDb> cfgDb = new Dictionary<int, configCacheDb>();
        private Dictionary<int, configCache> cfg = new Dictionary<int, configCache>();
        private string dbstr = string.Empty;

        public string dbString()
        {
            return WebConfigurationManager.AppSettings["ConnectiongString"];
        }

        public void AspNet_changeDb()
        {
            // The providers are set up once; each use points them at the signed-in caller's
            // company database (the configured one when no caller is signed in).
            string connectionString = companyId > 0 ? SCS.databaseString(companyId) : dbString();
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

            cfg = SCS.DictionaryConfig(out cfgDb);
            string userName = string.Empty;
            if (ServiceSecurityContext.Current!=null)
            {
                userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            }
            else if (HttpContext.Current!=null&&HttpContext.Current.User!=null)
            {
                userName = HttpContext.Current.User.Identity.Name;
            }
            if (string.IsNullOrWhiteSpace(userName) || userName.IndexOf(':') <= 0)
            {
                List<configCacheDb> cfgDblist = cfgDb.Values.OrderBy(x => x.icount).ToList();
              
                if (cfgDblist.Count > 0)
                {
                    ConnectionTools.ChangeDatabase(
                        db, cfgDblist[0].initialCatalog, cfgDblist[0].dataSource, cfgDblist[0].userId, cfgDblist[0].password);
                }
                newDBid = cfgDblist[0].ID;
            }
            else
            {
                int companyId = Convert.ToInt32(userName.Substring(0, userName.IndexOf(':')));

                ConnectionTools.ChangeDatabase(
               db, cfgDb[cfg[companyId].dbId].initialCatalog, cfgDb[cfg[companyId].dbId].dataSource, cfgDb[cfg[companyId].dbId].userId, cfgDb[cfg[companyId].dbId].password);
                newDBid = cfg[companyId].dbId;
            }
        }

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
