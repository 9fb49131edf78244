/*
 * Registers companies with their first administrator, signs users in by company, and wraps ASP.NET
 * membership calls for the caller's company. CreateUser first rejects a company name already in
 * the cached company list. It then either takes over a placeholder company whose name contains
 * "__pre", by renaming it and rewriting its admin's name, password and email, or it creates a new
 * company: a central row, a coo link to the database picked by changeDatabase, then the company
 * row, cache timestamps, admin user and two roles in that database. User and role names carry a
 * "<companyId>:" prefix, which Login and ChangePassword rely on. After writes, the SCS company and
 * user caches are refreshed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Security;

using CyvaVel.Core;
using CyvaVel.Data.Mapping;
using CyvaVel.WcfCommon;
using CyvaVel.WcfCommon.DTO;
using System.Data.SqlClient;
using System.Data;
using MIDALOR.COM.SQLWrap;

namespace CyvaVel.WcfServer
{
    public class AccountService : BaseService, IAccountService
    {

        /// <summary>
        /// The name check is case-insensitive through ToLower, so a null companyName throws rather
        /// than returning false; msg is set on every path that returns.
        /// </summary>
        public bool CreateUser(string UserName, string Password, string Email, out string msg, string companyName)
        {
            if (ServerCore.SCS.ListCompany().Any(x => x.cname.ToLower() == companyName.ToLower()))
            {
                msg = "公司名已存在！";
                return false;
            }

            // The central table is searched for the first placeholder by cname order; escape '\'
            // makes each underscore literal, so only names containing "__pre" match rather than
            // any two characters followed by "pre".
            DataTable preCompanies = TmpDataProvider.GetDataTable(@"select top 1 * from [dbo].[Company] where cname like '%\_\_pre%' escape '\' order by cname");
            if (preCompanies.Rows.Count > 0)
            {
                ///sql   for company
                string preDbString = ServerCore.SCS.databaseString(Convert.ToInt32(preCompanies.Rows[0]["ID"]));

                // The placeholder must also exist in its company database; if it does not, control
                // falls through to creating a brand-new company.
                DataTable preCompanyRows = DataProvider.GetDataTable(@"select top 1 * from [dbo].[Company] where cname like '%\_\_pre%' escape '\' order by cname", preDbString);
                if (preCompanyRows.Rows.Count > 0)
                {
                    List<SqlParameter> plist = new List<SqlParameter>();
                    plist.Add(new SqlParameter("@cname", companyName));
                    plist.Add(new SqlParameter("@oldcname", preCompanyRows.Rows[0]["cname"].ToString()));

                    // Both the central and the company copies are renamed, each matched by the old
                    // cname, with cname and dname set to the new company name.
                    TmpDataProvider.GetDataSet(@"update [dbo].[Company] set cname =@cname ,dname=@cname where  cname =@oldcname ", plist.ToArray());
                    DataProvider.GetDataSet(@"update [dbo].[Company] set cname =@cname ,dname=@cname where  cname =@oldcname ", preDbString, plist.ToArray());

                    plist = new List<SqlParameter>();
                    plist.Add(new SqlParameter("@UserName", UserName));
                    plist.Add(new SqlParameter("@LowerName", UserName.ToLower()));
                    // xingming gets the name with any leading "digits:" prefix removed, for
                    // example "12:alice" becomes "alice" and "alice" stays "alice".
                    plist.Add(new SqlParameter("@xingming", System.Text.RegularExpressions.Regex.Replace(UserName, @"^\d+:", "")));
                    plist.Add(new SqlParameter("@sadmin", preCompanyRows.Rows[0]["sadmin"].ToString()));
                    // The lookbehind keeps the stored "<id>:" prefix and replaces only the text
                    // after it, so "7:oldname" with @UserName "bob" becomes "7:bob"; the row
                    // changed is the one named by the company's sadmin.
                    DataProvider.GetDataSet(@"update [dbo].[aspnet_Users]  set UserName = [dbo].[ufn_RegExReplace](UserName,'(?<=\d+:).+',@UserName,1) , LoweredUserName = [dbo].[ufn_RegExReplace](LoweredUserName,'(?<=\d+:).+',@LowerName,1) ,xingming = @xingming   where UserId =@sadmin ", preDbString, plist.ToArray());
                    plist = new List<SqlParameter>();
                    // A new salt is hashed with the password, and PasswordFormat 1 is set, as in
                    // the new-company path below.
                    string preSalt = ServerCore.SCS.NewSalt();
                    plist.Add(new SqlParameter("@Password", ServerCore.SCS.HashPassword(Password, preSalt)));
                    plist.Add(new SqlParameter("@PasswordSalt", preSalt));
                    plist.Add(new SqlParameter("@Email", Email));
                    plist.Add(new SqlParameter("@LoweredEmail", Email.ToLower()));
                    plist.Add(new SqlParameter("@sadmin", preCompanyRows.Rows[0]["sadmin"].ToString()));
                    DataProvider.GetDataSet(@"update [dbo].[aspnet_Membership] set Password = @Password , PasswordSalt = @PasswordSalt , PasswordFormat = 1 , Email =@Email , LoweredEmail=@LoweredEmail where UserId =@sadmin ", preDbString, plist.ToArray());
                    // Both caches are refreshed so Login sees the new company name and the admin's
                    // new password.
                    ServerCore.SCS.updateCompany();
                    ServerCore.SCS.updateCompanyUsers(Convert.ToInt32(preCompanyRows.Rows[0]["ID"]));
                    msg = "注册成功！";
                    return true;
                }
            }






            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@cname", companyName));
            parameters.Add(new SqlParameter("@dname", companyName));


            // The insert and SCOPE_IDENTITY run in one batch, so the new company ID comes back in
            // the first cell of the first table.
            int companyId = Convert.ToInt32(TmpDataProvider.GetDataSet(@"insert into [company](cname,dname) values(@cname,@dname) 
                                          select    SCOPE_IDENTITY() as iid ", parameters.ToArray()).Tables[0].Rows[0][0]);

            // changeDatabase sets newDBid, which the coo row below stores; for a caller whose name
            // has no "<id>:" prefix it is the database with the lowest icount.
            changeDatabase(ctx);
            parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@companyId", companyId));
            parameters.Add(new SqlParameter("@dbId", newDBid));
            TmpDataProvider.ExecuteScalar(@"insert into [coo](companyId,dbId) values(@companyId,@dbId)", parameters.ToArray());

            
            // The caches are refreshed after the coo link is written and before databaseString is
            // asked for the new company's connection.
            ServerCore.SCS.updateCompany();
            ServerCore.SCS.updateConfig();
            
            ///sql   for company

            string dbstring = ServerCore.SCS.databaseString(companyId);




            parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@ID", companyId));
            parameters.Add(new SqlParameter("@cname", companyName));
            parameters.Add(new SqlParameter("@dname", companyName));


            // The company database gets its own Company row with the same ID as the central one.
            DataProvider.GetDataSet(@"insert into [dbo].[Company](ID,cname,dname) values(@ID,@cname,@dname)", dbstring, parameters.ToArray());
           

#region
            // Each named cache gets a CooCacheTime row for this company, stamped with the current
            // time, and is saved one entry at a time through ctx, the context passed to
            // changeDatabase above.
            foreach (string cacheName in new string[]{"category","roles","pattern","status","columnAuth","Auth","ViewList",
            "Page","Element","Event","Users","WorkFlow","TagAuth","PageAuth","Tag","ItemOrder","Template"})
            {
                CooCacheTime cacheEntry = new CooCacheTime();
                cacheEntry.cacheName = cacheName;
                cacheEntry.cacheTime = DateTime.Now;
                cacheEntry.companyId = companyId;
                ctx.CooCacheTime.Add(cacheEntry);
                ctx.SaveChanges();
            }
            #endregion

            // creator keeps the bare name for xingming, while UserName gains the company prefix,
            // for example "alice" in company 15 becomes "15:alice".
            string creator=UserName;
            UserName = companyId + ":" + UserName;

            Guid userId = new Guid();
            
            parameters = new List<SqlParameter>();
            string salt = ServerCore.SCS.NewSalt();
            parameters.Add(new SqlParameter("@UserName", UserName));
            parameters.Add(new SqlParameter("@ApplicationName", "CyvaVel"));
            parameters.Add(new SqlParameter("@Password", ServerCore.SCS.HashPassword(Password, salt)));
            parameters.Add(new SqlParameter("@Email", Email));
            parameters.Add(new SqlParameter("@PasswordSalt", salt));
            parameters.Add(new SqlParameter("@PasswordQuestion", string.Empty));
            parameters.Add(new SqlParameter("@PasswordAnswer", string.Empty));
            parameters.Add(new SqlParameter("@IsApproved", true));
            parameters.Add(new SqlParameter("@CurrentTimeUtc", DateTime.Now));
            parameters.Add(new SqlParameter("@CreateDate", DateTime.Now));
            parameters.Add(new SqlParameter("@UniqueEmail", SqlDbType.BigInt));
            parameters.Add(new SqlParameter("@PasswordFormat", SqlDbType.Int) { Value = 1 });
            SqlParameter userIdParam=new SqlParameter("@UserId", userId);
            userIdParam.Direction = ParameterDirection.Output;
            parameters.Add(userIdParam);
            // The admin is created in the company database under application name "CyvaVel";
            // @UserId is an output parameter and is read back once the procedure returns.
            DataProvider.ProcedureScalar("[dbo].[aspnet_Membership_CreateUser]", dbstring, parameters.ToArray());


            userId = new Guid(userIdParam.Value.ToString());

            // One batch tags the membership and user rows with companyId, sets xingming to the
            // bare creator name through StringExtensions.sqlChar, and records the new user as the
            // company's sadmin.
            DataProvider.ExecuteNonQuery(@"update  [dbo].[aspnet_Membership] set companyId=" + companyId + @" where userid='" + userId.ToString() + @"' 
                                              update  [dbo].[aspnet_Users] set companyId=" + companyId + @" ,xingming='"+StringExtensions.sqlChar(creator)+@"' where userid='" + userId.ToString() + @" ' 
                                              update  [dbo].[Company] set sadmin='" + userId.ToString() + @"' where id= "+companyId, dbstring);

            
            // Role names carry the same prefix, for example "15:admin" and, further down,
            // "15:user".
            string adminRoleName=companyId+":admin";

            parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@ApplicationName", "CyvaVel"));
            parameters.Add(new SqlParameter("@RoleName", adminRoleName));
           
            DataProvider.ProcedureScalar("[dbo].[aspnet_Roles_CreateRole]", dbstring, parameters.ToArray());

            // The batch reads the RoleId of the new role and also tags the role with companyId and
            // a description; the number of rows returned decides whether the admin is added to the
            // role.
            DataTable adminRoleRows = DataProvider.GetDataTable(@"select RoleId from    [dbo].[aspnet_Roles] where RoleName= '" + StringExtensions.sqlChar(adminRoleName) + @"'                  
                update  [dbo].[aspnet_Roles] set  companyId=" + companyId + @",Description='Administrator' where RoleName='" + StringExtensions.sqlChar(adminRoleName) + @"' ", dbstring);

            if (adminRoleRows.Rows.Count > 0)
            {
                parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@ApplicationName", "CyvaVel"));
                parameters.Add(new SqlParameter("@UserNames", UserName));
                parameters.Add(new SqlParameter("@RoleNames", adminRoleName));
                parameters.Add(new SqlParameter("@CurrentTimeUtc", DateTime.Now));
                // The prefixed admin name is added to the admin role, and then that user's
                // UsersInRoles rows are tagged with companyId.
                DataProvider.ProcedureScalar("[dbo].[aspnet_UsersInRoles_AddUsersToRoles]", dbstring, parameters.ToArray());
                DataProvider.ExecuteNonQuery(@"update   [dbo].[aspnet_UsersInRoles]  set companyId=" + companyId + @" where UserId='" + userId.ToString() + @"'", dbstring);

            }

            // The user role is created and tagged the same way, but no user is added to it.
            string userRoleName=companyId+":user";
            parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@ApplicationName", "CyvaVel"));
            parameters.Add(new SqlParameter("@RoleName", userRoleName));

            DataProvider.ProcedureScalar("[dbo].[aspnet_Roles_CreateRole]", dbstring, parameters.ToArray());

            DataProvider.GetDataTable(@"select RoleId from    [dbo].[aspnet_Roles] where RoleName= '" + StringExtensions.sqlChar(userRoleName) + @"'                  
                update  [dbo].[aspnet_Roles] set  companyId=" + companyId + @",Description='user' where RoleName='" + StringExtensions.sqlChar(userRoleName) + @"' ", dbstring);

            ServerCore.SCS.updateCompanyUsers(companyId);

            msg = "注册成功！";
            return true;
        }
        /// <summary>
        /// companyId stays 0 and false is returned when no company name matches (compared
        /// case-insensitively); once a company matches, companyId is set even if the password
        /// fails. For example, "alice" in company 15 is checked as "15:alice".
        /// </summary>
        public bool Login(string username, string password, string company, out int companyId)
        {
            companyId = 0;
            List<CompanyDTO> companies = ServerCore.SCS.ListCompany().Where(x => x.cname.ToLower() == company.ToLower()).ToList();
            if (companies.Count == 0)
            {
                return false;
            }
            companyId = companies[0].ID;
            username = companyId + ":" + username;
            if (ServerCore.SCS.ValidateUser(username, password))
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// UserName is passed to the membership provider unchanged, so it must already carry its
        /// "&lt;id&gt;:" prefix; the lookup runs against the database chosen by AspNet_changeDb.
        /// </summary>
        public bool CheckUserName(string UserName)
        {
            this.AspNet_changeDb();
            return Membership.GetUser(UserName) != null;
        }
        /// <summary>
        /// UserName must carry the "&lt;id&gt;:" prefix, because the text before the first colon is
        /// converted to the company ID; a name without a colon reaches Convert.ToInt32 whole.
        /// </summary>
        public string ChangePassword(string UserName, string OldPassword, string NewPassword)
        {
            this.AspNet_changeDb();
            if (!Membership.Provider.ChangePassword(UserName, OldPassword, NewPassword)) return "statusggerror";
            // Sign-in checks the company's cached users: drop them so the new password counts.
            ServerCore.SCS.updateCompanyUsers(Convert.ToInt32(UserName.Split(':')[0]));
            return "statusggok";
        }
        public MembershipUser GetUser(string UserName)
        {
            this.AspNet_changeDb();
            return Membership.GetUser(UserName);
        }
        /// <summary>
        /// The name match here is exact and case-sensitive, unlike Login; a blank or unknown name
        /// yields an empty CompanyDTO instead of null.
        /// </summary>
        public CompanyDTO GetCurrentCompany(string companyName)
        {
            if (string.IsNullOrWhiteSpace(companyName))
            {
                return new CompanyDTO(); 
            }
            List<CompanyDTO> companies = ServerCore.SCS.ListCompany().Where(x => x.cname == companyName).ToList();
            if (companies.Count > 0)
            {
                return companies[0];
            }
            return new CompanyDTO(); 
        }
    }
}
