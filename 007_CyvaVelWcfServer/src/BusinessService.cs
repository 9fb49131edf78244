using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Dynamic;
using System.Linq.Expressions;
using System.Web.Security;
using CyvaVel.Core;
using CyvaVel.Data.Mapping;
using CyvaVel.WcfCommon;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfServer.ServerCore;
using CyvaVel.WcfServer.ServerCore.Service;
using MIDALOR.COM.SQLWrap;

namespace CyvaVel.WcfServer
{
    /// <summary>
    /// The company's settings: every list and change is scoped to the caller's company (the
    /// "companyId:" prefix of the signed-in name). This part holds the shared helpers, the company,
    /// groups, apps, the caller's password, users and roles; BusinessService.CategorySettings.cs holds the rest.
    /// </summary>
    public partial class BusinessService : BaseService, IBusinessService
    {
        private bool dbChosen;

        /// <summary>The entities, pointed at the caller's company database on first use.</summary>
        private CyvaVelEntities db
        {
            get
            {
                if (!dbChosen) { changeDatabase(ctx); dbChosen = true; }
                return ctx;
            }
        }

        private string dbstring { get { return SCS.databaseString(companyId); } }

        private static D Dto<D>(object x) where D : new()
        {
            if (x == null) return default(D);
            var d = new D();
            CompareDiff.CopyClassToDTO(x, d);
            return d;
        }

        /// <summary>
        /// The company's rows of a set, narrowed by a Dynamic LINQ predicate over the entity's
        /// members (e.g. "categoryId == 3 and pName.Contains(\"a\")"), as DTOs.
        /// </summary>
        private List<D> ListOf<E, D>(IQueryable<E> set, string linqExpression) where D : new()
        {
            var x = Expression.Parameter(typeof(E), "x");
            var own = Expression.Lambda<Func<E, bool>>(Expression.Equal(Expression.Property(x, "companyId"), Expression.Constant((int?)companyId, typeof(int?))), x);
            var q = set.Where(own);
            if (!string.IsNullOrWhiteSpace(linqExpression)) q = q.Where(linqExpression);
            return q.ToList().Select(e => Dto<D>(e)).ToList();
        }

        /// <summary>Filters rows already read for the company with a Dynamic LINQ predicate.</summary>
        private static List<T> Filter<T>(List<T> rows, string linqExpression)
        {
            return string.IsNullOrWhiteSpace(linqExpression) ? rows : rows.AsQueryable().Where(linqExpression).ToList();
        }

        private E Own<E>(E e) where E : class
        {
            return e != null && (int?)typeof(E).GetProperty("companyId").GetValue(e, null) == companyId ? e : null;
        }

        private void Stamp(object e)
        {
            e.GetType().GetProperty("companyId").SetValue(e, (int?)companyId, null);
            var t = e.GetType().GetProperty("t");
            if (t != null) t.SetValue(e, (DateTime?)DateTime.Now, null);
        }

        /// <summary>
        /// Applies inserts, updates (found by key, the company's own only) and deletes by key in one
        /// SaveChanges, then bumps the cache's CooCacheTime and refreshes SCS. Returns the inserted
        /// rows with their new ids.
        /// </summary>
        private List<E> Bulk<E, D>(DbSet<E> set, List<D> insertList, List<D> updateList, IEnumerable delKeys, Func<D, object> key, string cacheName, Action<D, E> fill = null) where E : class, new()
        {
            fill = fill ?? ((d, e) => CompareDiff.CopyClassToDTO(d, e));
            var added = new List<E>();
            foreach (var d in insertList ?? new List<D>())
            {
                var e = new E();
                fill(d, e);
                Stamp(e);
                added.Add(set.Add(e));
            }
            foreach (var d in updateList ?? new List<D>())
            {
                var e = Own(set.Find(key(d)));
                if (e == null) continue;
                fill(d, e);
                Stamp(e);
            }
            foreach (var k in delKeys ?? new object[0])
            {
                var e = Own(set.Find(k));
                if (e != null) set.Remove(e);
            }
            db.SaveChanges();
            Touch(cacheName);
            return added;
        }

        private void Touch(string cacheName)
        {
            common.updateCacheTime(cacheName, companyId);
            SCS.updateCompanyLists(companyId);
            SCS.updateCompanyUsers(companyId);
        }

        /// <summary>authStr names the grantee: a role id (Guid) or a user pattern id (int).</summary>
        private static void Grantee(string authStr, Action<Guid?> role, Action<int?> pattern)
        {
            Guid g;
            int p;
            if (Guid.TryParse(authStr, out g)) role(g);
            else if (int.TryParse(authStr, out p)) pattern(p);
        }

        #region 公司服务
        public CompanyDTO GetCurrentCompany()
        {
            return SCS.ListCompany().FirstOrDefault(x => x.ID == companyId) ?? new CompanyDTO();
        }

        public void BulkAdapterUsersAutoGroup(List<CooUsersAutoGroupDTO> insertList, List<CooUsersAutoGroupDTO> delList)
        {
            Bulk(db.CooUsersAutoGroups, insertList, null, (delList ?? new List<CooUsersAutoGroupDTO>()).Select(x => x.ID), x => x.ID, "Users");
        }

        public List<CooUsersAutoGroupDTO> listUsersAutoGroup()
        {
            return ListOf<CooUsersAutoGroup, CooUsersAutoGroupDTO>(db.CooUsersAutoGroups, null);
        }

        public void BulkAdapterUsersInGroup(List<CooUsersInGroupDTO> insertList, List<CooUsersInGroupDTO> delList)
        {
            Bulk(db.CooUsersInGroups, insertList, null, (delList ?? new List<CooUsersInGroupDTO>()).Select(x => x.ID), x => x.ID, "Users");
        }

        public List<CooUsersInGroupDTO> listUsersInGroupDTO()
        {
            return ListOf<CooUsersInGroup, CooUsersInGroupDTO>(db.CooUsersInGroups, null);
        }

        public void BulkAdapterGroups(List<CooCategoryGroupDTO> insertList, List<CooCategoryGroupDTO> updateList, List<Guid> delList)
        {
            Bulk(db.CooCategoryGroups, insertList, updateList, delList, x => x.groupId, "Users");
        }

        public List<CooCategoryGroupDTO> listCategoryGroupDTO()
        {
            return ListOf<CooCategoryGroup, CooCategoryGroupDTO>(db.CooCategoryGroups, null);
        }
        #endregion

        #region App 权限服务
        public List<CooAppDTO> listApps(string linqExpression)
        {
            return ListOf<CooApp, CooAppDTO>(db.CooApps, linqExpression);
        }

        public void BulkAdapterApps(List<CooAppDTO> insertList, List<CooAppDTO> updateList, List<int> delIds)
        {
            Bulk(db.CooApps, insertList, updateList, delIds, x => x.ID, "category");
        }
        #endregion

        #region 改密码服务
        /// <summary>Sets the caller's own password in aspnet_Membership (hashed with a new salt, as CreateUser writes it).</summary>
        public void ChangePassword(string newPassword)
        {
            SetPassword(Guser, newPassword);
            SCS.updateCompanyUsers(companyId);
        }

        private void SetPassword(Guid userId, string password)
        {
            string salt = SCS.NewSalt();
            DataProvider.ExecuteSql("update [dbo].[aspnet_Membership] set Password=@Password, PasswordSalt=@PasswordSalt, PasswordFormat=1 where UserId=@UserId", dbstring,
                new SqlParameter("@Password", SCS.HashPassword(password, salt)), new SqlParameter("@PasswordSalt", salt), new SqlParameter("@UserId", userId));
        }
        #endregion

        #region 用户
        public List<aspnet_UsersDTO> listUsers(string linqExpression)
        {
            return ListOf<aspnet_Users, aspnet_UsersDTO>(db.aspnet_Users, linqExpression);
        }

        public List<cUser> listCusers(string linqExpression)
        {
            return Filter(SCS.ListCompanyUsers(companyId), linqExpression);
        }

        /// <summary>Users with their password, approval, department and roles (ids and names, comma separated).</summary>
        public List<UserViewDTO> listUserView(string linqExpression)
        {
            var ds = DataProvider.GetDataSet(@"select u.UserId, u.UserName, u.xingming, m.Password, m.IsApproved, u.departmentId from [dbo].[aspnet_Users] u inner join [dbo].[aspnet_Membership] m on m.UserId=u.UserId where u.companyId=@companyId
                select ur.UserId, r.RoleId, r.RoleName from [dbo].[aspnet_UsersInRoles] ur inner join [dbo].[aspnet_Roles] r on r.RoleId=ur.RoleId where r.companyId=@companyId", dbstring, new SqlParameter("@companyId", companyId));
            var roles = ds.Tables[1].AsEnumerable().Select(r => new { u = (Guid)r["UserId"], id = r["RoleId"].ToString(), name = r["RoleName"].ToString() }).ToList();
            var users = ds.Tables[0].AsEnumerable().Select(DataRowExt.To<UserViewDTO>).ToList();
            foreach (var u in users)
            {
                u.roles = string.Join(",", roles.Where(x => x.u == u.UserId).Select(x => x.id));
                u.roleNames = string.Join(",", roles.Where(x => x.u == u.UserId).Select(x => x.name));
            }
            return Filter(users, linqExpression);
        }

        /// <summary>
        /// Users are named "companyId:name" in the membership store; roles are given as role ids
        /// (comma separated); delStrs are user ids.
        /// </summary>
        public void BulkAdapterUsers(List<UserViewDTO> insertList, List<UserViewDTO> updateList, List<string> delStrs)
        {
            this.AspNet_changeDb();
            foreach (var u in insertList ?? new List<UserViewDTO>())
            {
                string salt = SCS.NewSalt();
                SqlParameter id = new SqlParameter("@UserId", SqlDbType.UniqueIdentifier) { Direction = ParameterDirection.Output };
                DataProvider.ProcedureScalar("[dbo].[aspnet_Membership_CreateUser]", dbstring, new SqlParameter("@ApplicationName", "CyvaVel"),
                    new SqlParameter("@UserName", companyId + ":" + u.UserName), new SqlParameter("@Password", SCS.HashPassword(u.Password, salt)), new SqlParameter("@PasswordSalt", salt),
                    new SqlParameter("@Email", string.Empty), new SqlParameter("@PasswordQuestion", string.Empty), new SqlParameter("@PasswordAnswer", string.Empty),
                    new SqlParameter("@IsApproved", u.IsApproved), new SqlParameter("@CurrentTimeUtc", DateTime.Now), new SqlParameter("@CreateDate", DateTime.Now),
                    new SqlParameter("@UniqueEmail", SqlDbType.BigInt), new SqlParameter("@PasswordFormat", SqlDbType.Int) { Value = 1 }, id);
                u.UserId = new Guid(id.Value.ToString());
                UserDetails(u);
            }
            foreach (var u in updateList ?? new List<UserViewDTO>())
            {
                var c = SCS.ListCompanyUsers(companyId).FirstOrDefault(x => x.UserId == u.UserId);
                if (c == null) continue;
                // listUserView gives the kept (hashed) password; sent back unchanged, it stays.
                if (!string.IsNullOrEmpty(u.Password) && u.Password != c.PassWord) SetPassword(u.UserId, u.Password);
                var old = Roles.GetRolesForUser(c.UserName);
                if (old.Length > 0) Roles.RemoveUserFromRoles(c.UserName, old);
                UserDetails(u);
            }
            foreach (var s in delStrs ?? new List<string>())
            {
                var c = SCS.ListCompanyUsers(companyId).FirstOrDefault(x => x.UserId.ToString() == s);
                if (c != null) Membership.DeleteUser(c.UserName, true);
            }
            Touch("Users");
        }

        /// <summary>Writes the company, name, department and approval of a user and puts it in its roles.</summary>
        private void UserDetails(UserViewDTO u)
        {
            DataProvider.ExecuteSql(@"update [dbo].[aspnet_Users] set companyId=@companyId, xingming=@xingming, departmentId=@departmentId where UserId=@UserId
                update [dbo].[aspnet_Membership] set companyId=@companyId, IsApproved=@IsApproved where UserId=@UserId", dbstring,
                new SqlParameter("@companyId", companyId), new SqlParameter("@IsApproved", u.IsApproved), new SqlParameter("@xingming", (object)u.xingming ?? DBNull.Value),
                new SqlParameter("@departmentId", (object)u.departmentId ?? DBNull.Value), new SqlParameter("@UserId", u.UserId));
            var ids = (u.roles ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(Guid.Parse).ToList();
            var names = db.aspnet_Roles.Where(r => ids.Contains(r.RoleId) && r.companyId == companyId).Select(r => r.RoleName).ToArray();
            if (names.Length == 0) return;
            var userName = db.aspnet_Users.Where(x => x.UserId == u.UserId).Select(x => x.UserName).First();
            Roles.AddUserToRoles(userName, names);
            DataProvider.ExecuteSql("update [dbo].[aspnet_UsersInRoles] set companyId=@companyId where UserId=@UserId", dbstring,
                new SqlParameter("@companyId", companyId), new SqlParameter("@UserId", u.UserId));
        }
        #endregion

        #region Role 角色服务
        /// <summary>Creates the role "companyId:roleName" through the role provider; returns its id.</summary>
        public string CreateRoles(string roleName, string roleDesc)
        {
            this.AspNet_changeDb();
            string name = companyId + ":" + roleName;
            Roles.CreateRole(name);
            var r = db.aspnet_Roles.First(x => x.RoleName == name);
            r.companyId = companyId;
            r.Description = roleDesc;
            r.t = DateTime.Now;
            db.SaveChanges();
            Touch("roles");
            return r.RoleId.ToString();
        }

        public List<CooItemRoleDTO> listRolesDTO(string linqExpression)
        {
            return ListOf<aspnet_Roles, CooItemRoleDTO>(db.aspnet_Roles, linqExpression);
        }

        /// <summary>The company's roles with the name of the category each belongs to (as RoleView).</summary>
        public DataTable listRoles()
        {
            var dt = DataProvider.GetDataTable(@"select r.RoleId, r.companyId, r.categoryId, r.RoleName, r.Description, c.categoryName from [dbo].[aspnet_Roles] r
                left join [dbo].[CooCategory] c on c.ID=r.categoryId where r.companyId=@companyId order by r.RoleName", dbstring, new SqlParameter("@companyId", companyId));
            dt.TableName = "roles";
            return dt;
        }

        public bool updateRoles(string roleId, string roleName, string roleDesc, int categoryId)
        {
            var r = Own(db.aspnet_Roles.Find(new Guid(roleId)));
            if (r == null) return false;
            r.RoleName = companyId + ":" + roleName;
            r.LoweredRoleName = r.RoleName.ToLower();
            r.Description = roleDesc;
            r.categoryId = categoryId;
            r.t = DateTime.Now;
            db.SaveChanges();
            Touch("roles");
            return true;
        }

        /// <summary>RoleName is given without the "companyId:" prefix; delStrs are role ids.</summary>
        public void BulkAdapterRoles(List<CooItemRoleDTO> insertList, List<CooItemRoleDTO> updateList, List<string> delStrs)
        {
            foreach (var r in insertList ?? new List<CooItemRoleDTO>())
                updateRoles(CreateRoles(r.RoleName, r.Description), r.RoleName, r.Description, r.categoryId ?? 0);
            foreach (var r in updateList ?? new List<CooItemRoleDTO>())
                updateRoles(r.RoleId.ToString(), r.RoleName, r.Description, r.categoryId ?? 0);
            foreach (var s in delStrs ?? new List<string>())
                delRoles(s);
        }

        public bool delRoles(string roleId)
        {
            var r = Own(db.aspnet_Roles.Find(new Guid(roleId)));
            if (r == null) return false;
            this.AspNet_changeDb();
            bool done = Roles.DeleteRole(r.RoleName, false);
            Touch("roles");
            return done;
        }

        public List<aspnet_UsersInRolesDTO> listAspnet_UsersInRoles(string linqExpression)
        {
            return ListOf<aspnet_UsersInRoles, aspnet_UsersInRolesDTO>(db.aspnet_UsersInRoles, linqExpression);
        }
        #endregion
    }
}
