/*
 * Serves the company settings calls: lists read rows through ListOf, which adds the company filter
 * as an expression tree, or through Filter over lists SCS already holds, and then applies an
 * optional Dynamic LINQ string. Entity changes go through Bulk, which fills and stamps new rows,
 * finds updated and deleted rows by key through Own, saves once and then calls Touch. Users and
 * roles go through the ASP.NET Membership and Roles providers and raw SQL on dbstring, and
 * AspNet_changeDb is called before those provider calls. The db property switches ctx to the
 * company database once per service instance, on first use.
 */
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
        /// <summary>
        /// Set once db has switched ctx, so the switch runs at most once for this instance.
        /// </summary>
        private bool dbChosen;

        /// <summary>The entities, pointed at the caller's company database on first use.</summary>
        private CyvaVelEntities db
        {
            get
            {
                // Only reads through db make the switch, so reading ctx directly before the first
                // db access uses whatever database ctx already points at.
                if (!dbChosen) { changeDatabase(ctx); dbChosen = true; }
                return ctx;
            }
        }

        /// <summary>
        /// Connection string for the caller's company, used by every raw SQL call through
        /// DataProvider in this class.
        /// </summary>
        private string dbstring { get { return SCS.databaseString(companyId); } }

        /// <summary>
        /// Fills a new D from the entity through CompareDiff.CopyClassToDTO, so a null entity gives
        /// default(D), which is null when D is a class.
        /// </summary>
        private static D Dto<D>(object entity) where D : new()
        {
            if (entity == null) return default(D);
            var dto = new D();
            CompareDiff.CopyClassToDTO(entity, dto);
            return dto;
        }

        /// <summary>
        /// The company's rows of a set, narrowed by a Dynamic LINQ predicate over the entity's
        /// members (e.g. "categoryId == 3 and pName.Contains(\"a\")"), as DTOs.
        /// </summary>
        private List<D> ListOf<E, D>(IQueryable<E> set, string linqExpression) where D : new()
        {
            // Builds x => x.companyId == companyId as an expression tree, so one helper serves any
            // entity and EF turns the filter into SQL. The constant is typed int?, so E needs a
            // nullable int companyId property; if the property is missing, Expression.Property
            // throws.
            var x = Expression.Parameter(typeof(E), "x");
            var own = Expression.Lambda<Func<E, bool>>(Expression.Equal(Expression.Property(x, "companyId"), Expression.Constant((int?)companyId, typeof(int?))), x);
            var rows = set.Where(own);
            // The caller's predicate is added after the company filter, so it can only narrow the
            // company's rows. A null or blank string skips it, and a string Dynamic LINQ cannot
            // parse throws.
            if (!string.IsNullOrWhiteSpace(linqExpression)) rows = rows.Where(linqExpression);
            // ToList runs the query first because the Dto mapping can't be translated to SQL.
            return rows.ToList().Select(e => Dto<D>(e)).ToList();
        }

        /// <summary>Filters rows already read for the company with a Dynamic LINQ predicate.</summary>
        private static List<T> Filter<T>(List<T> rows, string linqExpression)
        {
            // The rows come from SCS already scoped to the company. A blank expression returns the
            // same list instance, not a copy.
            return string.IsNullOrWhiteSpace(linqExpression) ? rows : rows.AsQueryable().Where(linqExpression).ToList();
        }

        private E Own<E>(E entity) where E : class
        {
            // Reads companyId through reflection. A null entity or one owned by another company
            // (for example companyId 9 when the caller's is 7) gives null, which callers treat as
            // not found.
            return entity != null && (int?)typeof(E).GetProperty("companyId").GetValue(entity, null) == companyId ? entity : null;
        }

        private void Stamp(object entity)
        {
            // Overwrites whatever companyId the DTO carried, so a row can't be inserted or moved
            // into another company. The time is set only on entities that have a t property.
            entity.GetType().GetProperty("companyId").SetValue(entity, companyId, null);
            var timeProperty = entity.GetType().GetProperty("t");
            if (timeProperty != null) timeProperty.SetValue(entity, DateTime.Now, null);
        }

        /// <summary>
        /// Applies inserts, updates (found by key, the company's own only) and deletes by key in one
        /// SaveChanges, then bumps the cache's CooCacheTime and refreshes SCS. Returns the inserted
        /// rows with their new ids.
        /// </summary>
        private List<E> Bulk<E, D>(DbSet<E> set, List<D> insertList, List<D> updateList, IEnumerable delKeys, Func<D, object> key, string cacheName, Action<D, E> fill = null) where E : class, new()
        {
            // Stamp runs after fill, so its companyId and time take priority over any the fill
            // copied.
            fill = fill ?? ((d, e) => CompareDiff.CopyClassToDTO(d, e));
            var added = new List<E>();
            foreach (var dto in insertList ?? new List<D>())
            {
                var entity = new E();
                fill(dto, entity);
                Stamp(entity);
                // set.Add returns the tracked entity, and SaveChanges at the end fills in its
                // generated ID, so the returned list carries the new ids.
                added.Add(set.Add(entity));
            }
            foreach (var dto in updateList ?? new List<D>())
            {
                // Find checks tracked entities first and then the database. A key that isn't
                // found, or that belongs to another company, is skipped without an error.
                var entity = Own(set.Find(key(dto)));
                if (entity == null) continue;
                fill(dto, entity);
                Stamp(entity);
            }
            // Delete keys work the same way: missing or foreign ids are ignored.
            foreach (var delKey in delKeys ?? new object[0])
            {
                var entity = Own(set.Find(delKey));
                if (entity != null) set.Remove(entity);
            }
            // Inserts, updates and deletes go to the database in one SaveChanges. If it throws,
            // Touch is not reached and the cache time stays as it was.
            db.SaveChanges();
            Touch(cacheName);
            return added;
        }

        private void Touch(string cacheName)
        {
            // Bumps the cache time of the named list for this company, then asks SCS to update its
            // company lists and users.
            common.updateCacheTime(cacheName, companyId);
            SCS.updateCompanyLists(companyId);
            SCS.updateCompanyUsers(companyId);
        }

        /// <summary>authStr names the grantee: a role id (Guid) or a user pattern id (int).</summary>
        private static void Grantee(string authStr, Action<Guid?> role, Action<int?> pattern)
        {
            // The Guid parse is tried first. "12" is not a Guid, so it goes to pattern 12. A
            // string that parses as neither calls no callback.
            Guid roleId;
            int patternId;
            if (Guid.TryParse(authStr, out roleId)) role(roleId);
            else if (int.TryParse(authStr, out patternId)) pattern(patternId);
        }

        #region 公司服务
        public CompanyDTO GetCurrentCompany()
        {
            // Returns an empty CompanyDTO instead of null when SCS does not list the company.
            return SCS.ListCompany().FirstOrDefault(x => x.ID == companyId) ?? new CompanyDTO();
        }

        public void BulkAdapterUsersAutoGroup(List<CooUsersAutoGroupDTO> insertList, List<CooUsersAutoGroupDTO> delList)
        {
            // The only edits are inserts and deletes by ID. The change bumps the "Users" cache.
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
            // Groups are keyed by their Guid groupId, so the Guid delete list is passed directly
            // as keys.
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
            // App changes bump the "category" cache, not "Users".
            Bulk(db.CooApps, insertList, updateList, delIds, x => x.ID, "category");
        }
        #endregion

        #region 改密码服务
        /// <summary>Sets the caller's own password in aspnet_Membership (hashed with a new salt, as CreateUser writes it).</summary>
        public void ChangePassword(string newPassword)
        {
            // Only the users list in SCS is updated; no cache time is bumped.
            SetPassword(Guser, newPassword);
            SCS.updateCompanyUsers(companyId);
        }

        private void SetPassword(Guid userId, string password)
        {
            // Each change gets a fresh salt. PasswordFormat 1 is the membership Hashed format, so
            // the stored value must be the hash of the password with that salt.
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
            // Read from the users SCS holds for the company, not from the database.
            return Filter(SCS.ListCompanyUsers(companyId), linqExpression);
        }

        /// <summary>Users with their password, approval, department and roles (ids and names, comma separated).</summary>
        public List<UserViewDTO> listUserView(string linqExpression)
        {
            // One batch returns two result sets: Tables[0] has the company's users joined to their
            // membership, and Tables[1] has the memberships in the company's roles.
            var tables = DataProvider.GetDataSet(@"select u.UserId, u.UserName, u.xingming, m.Password, m.IsApproved, u.departmentId from [dbo].[aspnet_Users] u inner join [dbo].[aspnet_Membership] m on m.UserId=u.UserId where u.companyId=@companyId
                select ur.UserId, r.RoleId, r.RoleName from [dbo].[aspnet_UsersInRoles] ur inner join [dbo].[aspnet_Roles] r on r.RoleId=ur.RoleId where r.companyId=@companyId", dbstring, new SqlParameter("@companyId", companyId));
            // Role ids are kept as strings so they can be joined with commas below.
            var roles = tables.Tables[1].AsEnumerable().Select(r => new { userId = (Guid)r["UserId"], id = r["RoleId"].ToString(), name = r["RoleName"].ToString() }).ToList();
            var users = tables.Tables[0].AsEnumerable().Select(DataRowExt.To<UserViewDTO>).ToList();
            foreach (var user in users)
            {
                // Both strings come from the same filtered list in the same order. For example,
                // roles A and B give "idA,idB" and "nameA,nameB", and the names keep their stored
                // "companyId:" prefix.
                user.roles = string.Join(",", roles.Where(x => x.userId == user.UserId).Select(x => x.id));
                user.roleNames = string.Join(",", roles.Where(x => x.userId == user.UserId).Select(x => x.name));
            }
            // The filter runs on the built DTOs, so an expression may test roles or roleNames.
            return Filter(users, linqExpression);
        }

        /// <summary>
        /// Users are named "companyId:name" in the membership store; roles are given as role ids
        /// (comma separated); delStrs are user ids.
        /// </summary>
        public void BulkAdapterUsers(List<UserViewDTO> insertList, List<UserViewDTO> updateList, List<string> delStrs)
        {
            // AspNet_changeDb runs before any Roles or Membership call below.
            this.AspNet_changeDb();
            foreach (var user in insertList ?? new List<UserViewDTO>())
            {
                // A new salt per user. The password is hashed here and stored with PasswordFormat
                // 1, the same way SetPassword stores it.
                string salt = SCS.NewSalt();
                SqlParameter userIdParam = new SqlParameter("@UserId", SqlDbType.UniqueIdentifier) { Direction = ParameterDirection.Output };
                // The user name carries the company prefix: company 7 and "li" give "7:li". The
                // procedure returns the new id through the @UserId output parameter.
                DataProvider.ProcedureScalar("[dbo].[aspnet_Membership_CreateUser]", dbstring, new SqlParameter("@ApplicationName", "CyvaVel"),
                    new SqlParameter("@UserName", companyId + ":" + user.UserName), new SqlParameter("@Password", SCS.HashPassword(user.Password, salt)), new SqlParameter("@PasswordSalt", salt),
                    new SqlParameter("@Email", string.Empty), new SqlParameter("@PasswordQuestion", string.Empty), new SqlParameter("@PasswordAnswer", string.Empty),
                    new SqlParameter("@IsApproved", user.IsApproved), new SqlParameter("@CurrentTimeUtc", DateTime.Now), new SqlParameter("@CreateDate", DateTime.Now),
                    new SqlParameter("@UniqueEmail", SqlDbType.BigInt), new SqlParameter("@PasswordFormat", SqlDbType.Int) { Value = 1 }, userIdParam);
                // The new id is read from the output parameter before UserDetails, which updates
                // rows by UserId.
                user.UserId = new Guid(userIdParam.Value.ToString());
                UserDetails(user);
            }
            foreach (var user in updateList ?? new List<UserViewDTO>())
            {
                // Only users SCS lists for this company can be updated; any other id is skipped.
                var current = SCS.ListCompanyUsers(companyId).FirstOrDefault(x => x.UserId == user.UserId);
                if (current == null) continue;
                // listUserView gives the kept (hashed) password; sent back unchanged, it stays.
                if (!string.IsNullOrEmpty(user.Password) && user.Password != current.PassWord) SetPassword(user.UserId, user.Password);
                // All existing roles are removed first and UserDetails adds back those in
                // user.roles. The list therefore replaces the old roles, and an empty list leaves
                // the user with none.
                var oldRoles = Roles.GetRolesForUser(current.UserName);
                if (oldRoles.Length > 0) Roles.RemoveUserFromRoles(current.UserName, oldRoles);
                UserDetails(user);
            }
            foreach (var userId in delStrs ?? new List<string>())
            {
                // Ids are compared as Guid strings. Passing true to DeleteUser also removes the
                // user's related membership data.
                var current = SCS.ListCompanyUsers(companyId).FirstOrDefault(x => x.UserId.ToString() == userId);
                if (current != null) Membership.DeleteUser(current.UserName, true);
            }
            // Touch runs once, after all three lists are applied.
            Touch("Users");
        }

        /// <summary>Writes the company, name, department and approval of a user and puts it in its roles.</summary>
        private void UserDetails(UserViewDTO user)
        {
            // Null name or department is sent as DBNull, because a SqlParameter whose value is
            // null counts as not supplied.
            DataProvider.ExecuteSql(@"update [dbo].[aspnet_Users] set companyId=@companyId, xingming=@xingming, departmentId=@departmentId where UserId=@UserId
                update [dbo].[aspnet_Membership] set companyId=@companyId, IsApproved=@IsApproved where UserId=@UserId", dbstring,
                new SqlParameter("@companyId", companyId), new SqlParameter("@IsApproved", user.IsApproved), new SqlParameter("@xingming", (object)user.xingming ?? DBNull.Value),
                new SqlParameter("@departmentId", (object)user.departmentId ?? DBNull.Value), new SqlParameter("@UserId", user.UserId));
            // Empty entries are dropped. An entry that is not a Guid makes Guid.Parse throw, which
            // stops this call and the rest of the bulk.
            var ids = (user.roles ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(Guid.Parse).ToList();
            // Ids of roles owned by other companies are dropped. The names carry the "companyId:"
            // prefix that the role provider knows them by.
            var names = db.aspnet_Roles.Where(r => ids.Contains(r.RoleId) && r.companyId == companyId).Select(r => r.RoleName).ToArray();
            // With no roles left, the method returns before the provider call and the UsersInRoles
            // update.
            if (names.Length == 0) return;
            // Roles works by user name, so the stored, prefixed name is read back. First throws if
            // the user row is missing.
            var userName = db.aspnet_Users.Where(x => x.UserId == user.UserId).Select(x => x.UserName).First();
            Roles.AddUserToRoles(userName, names);
            // Stamps the company on the membership rows the role provider just wrote.
            DataProvider.ExecuteSql("update [dbo].[aspnet_UsersInRoles] set companyId=@companyId where UserId=@UserId", dbstring,
                new SqlParameter("@companyId", companyId), new SqlParameter("@UserId", user.UserId));
        }
        #endregion

        #region Role 角色服务
        /// <summary>Creates the role "companyId:roleName" through the role provider; returns its id.</summary>
        public string CreateRoles(string roleName, string roleDesc)
        {
            this.AspNet_changeDb();
            // Company 7 and "admin" give the role "7:admin".
            string name = companyId + ":" + roleName;
            Roles.CreateRole(name);
            // The row the provider just wrote is read back to set company, description and time.
            // First throws if no role has that name.
            var role = db.aspnet_Roles.First(x => x.RoleName == name);
            role.companyId = companyId;
            role.Description = roleDesc;
            role.t = DateTime.Now;
            db.SaveChanges();
            Touch("roles");
            // Returns the new role id as a string; BulkAdapterRoles passes it straight to
            // updateRoles.
            return role.RoleId.ToString();
        }

        public List<CooItemRoleDTO> listRolesDTO(string linqExpression)
        {
            return ListOf<aspnet_Roles, CooItemRoleDTO>(db.aspnet_Roles, linqExpression);
        }

        /// <summary>The company's roles with the name of the category each belongs to (as RoleView).</summary>
        public DataTable listRoles()
        {
            // The left join keeps roles without a category, whose categoryName is then null.
            var roles = DataProvider.GetDataTable(@"select r.RoleId, r.companyId, r.categoryId, r.RoleName, r.Description, c.categoryName from [dbo].[aspnet_Roles] r
                left join [dbo].[CooCategory] c on c.ID=r.categoryId where r.companyId=@companyId order by r.RoleName", dbstring, new SqlParameter("@companyId", companyId));
            // A DataTable cannot be serialized without a TableName, so one is set before it is
            // returned.
            roles.TableName = "roles";
            return roles;
        }

        public bool updateRoles(string roleId, string roleName, string roleDesc, int categoryId)
        {
            // new Guid throws on a malformed id. A role owned by another company gives false and
            // nothing is changed.
            var role = Own(db.aspnet_Roles.Find(new Guid(roleId)));
            if (role == null) return false;
            // The caller passes the bare name and the prefix is added again. LoweredRoleName is
            // kept in step because the SQL role provider looks roles up by the lowered name.
            role.RoleName = companyId + ":" + roleName;
            role.LoweredRoleName = role.RoleName.ToLower();
            role.Description = roleDesc;
            role.categoryId = categoryId;
            role.t = DateTime.Now;
            db.SaveChanges();
            Touch("roles");
            return true;
        }

        /// <summary>RoleName is given without the "companyId:" prefix; delStrs are role ids.</summary>
        public void BulkAdapterRoles(List<CooItemRoleDTO> insertList, List<CooItemRoleDTO> updateList, List<string> delStrs)
        {
            // Inserts create the role and then update it to set the category, so each inserted
            // role calls Touch twice. A null categoryId is stored as 0.
            foreach (var role in insertList ?? new List<CooItemRoleDTO>())
                updateRoles(CreateRoles(role.RoleName, role.Description), role.RoleName, role.Description, role.categoryId ?? 0);
            foreach (var role in updateList ?? new List<CooItemRoleDTO>())
                updateRoles(role.RoleId.ToString(), role.RoleName, role.Description, role.categoryId ?? 0);
            foreach (var roleId in delStrs ?? new List<string>())
                delRoles(roleId);
        }

        public bool delRoles(string roleId)
        {
            var role = Own(db.aspnet_Roles.Find(new Guid(roleId)));
            if (role == null) return false;
            this.AspNet_changeDb();
            // The ownership check runs before AspNet_changeDb. Passing false lets the provider
            // delete the role even when users are still in it.
            bool done = Roles.DeleteRole(role.RoleName, false);
            Touch("roles");
            return done;
        }

        public List<aspnet_UsersInRolesDTO> listAspnet_UsersInRoles(string linqExpression)
        {
            // No extra shaping: the company's role memberships as DTOs.
            return ListOf<aspnet_UsersInRoles, aspnet_UsersInRolesDTO>(db.aspnet_UsersInRoles, linqExpression);
        }
        #endregion
    }
}
