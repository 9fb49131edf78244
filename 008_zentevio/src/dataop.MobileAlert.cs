/*
 * Builds and sends mobile push alerts for workflow status changes, and returns one record for each
 * alert sent. For every item that carries a status value, MobileAlert runs one SQL batch. The
 * batch loads the matching flow rules, the company's users with their role ids, the category and
 * status names, the copy rules and, for a saved item, its data row. Field values named by a rule
 * are read from that saved row's "c" plus id columns, or from the item itself through GETVAL when
 * the item is new. Copy rules and regular rules each give at most one alert per item, sent through
 * tool.sendMobileAlert, logged with tool.LOG and added as a row of the returned table.
 */
using MIDALOR.COM.SQLWrap;
using CyvaVel.WcfCommon.DTO;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.SqlClient;









namespace zentevio
{
    public partial class dataop
    {
        /// <summary>
        /// appId and appSecret go straight to tool.sendMobileAlert, appName goes into titles, and
        /// db_conn and companyId drive the query. An item with no element of ptyeId 13 is skipped
        /// and produces no alert, so an empty list returns an empty table.
        /// </summary>
        public static DataTable MobileAlert(string appId, string appSecret, string appName, string db_conn, List<ListItemValuePair> list, int? companyId)
        {
            // Each row records one sent alert, with users as the comma-joined recipient list. For
            // a new item gid holds its fresh Guid and id is 0; for a saved item id holds itemId
            // and gid is Guid.Empty.
            DataTable alerts = new DataTable();
            alerts.Columns.Add("title", typeof(string));
            alerts.Columns.Add("body", typeof(string));
            alerts.Columns.Add("users", typeof(string));
            alerts.Columns.Add("categoryId", typeof(int));
            alerts.Columns.Add("gid", typeof(Guid));
            alerts.Columns.Add("id", typeof(int));

            foreach (var item in list)
            {
                // The list element with ptyeId 13 holds the status; its value is the status id
                // that selects the rules below.
                var status = item.list.FirstOrDefault(y => y.ptyeId == 13);
                if (status != null)
                {
                    long statusId = Convert.ToInt64(status.value);
                    // {0} is the category id and {1} the status id, formatted into the text; only
                    // companyId is passed as a parameter, and a null companyId is sent as
                    // DBNull.Value. The result sets are read by index below: 0 flow rules whose
                    // tagId1 is the status, 1 company users with a comma-joined RoleIds built by
                    // STUFF/FOR XML PATH (an empty string when they have no roles), 2 the category
                    // row, 3 the status row, 4 copy rules for tagId2 that name cc users and have a
                    // zero or null notifyFlag.
                    string sql = string.Format(
                                    @" select * from CyvaVelflow where tagId1={1} and categoryId={0} 
                                            
                                            select    aa.UserId, isnull(cc.RoleIds,'') as RoleIds, bb.departmentId,bb.xingming  from  [dbo].[aspnet_Membership] aa inner join        
                                                                            [dbo].[aspnet_Users] bb on aa.UserId = bb.UserId  left join  
                                                                                (
                                                                                SELECT UserId, RoleIds = 
                                                                                    STUFF((SELECT ',' + convert(nvarchar(50), RoleId)
                                                                                           FROM  [dbo].[aspnet_UsersInRoles] b 
                                                                                           WHERE b.UserId= a.UserId 
                                                                                          FOR XML PATH('')), 1, 1, '')
                                                                                FROM  [dbo].[aspnet_UsersInRoles] a
                                                                                GROUP BY UserId  )   cc on cc.UserId = aa.UserId  where  aa.companyId =@companyId	  
                                            
                                            
                                                        select * from CooCategory where ID = {0}			
                                                        select * from CooStatus where ID = {1}	
                                                         select * from CyvaVelflow where tagId2={1} and categoryId={0} and ( ccUsers is not null or ccUserPats is not null ) and isnull(notifyFlag,0)=0
                                                        ", item.categoryId, statusId);
                    // id and gid are set on only one branch below; the other keeps 0 or
                    // Guid.Empty.
                    int id = 0;
                    Guid gid = Guid.Empty;
                    // A positive itemId means the item is already stored, so its row is appended
                    // as result set 5. Every later read of Tables[5] sits behind the same itemId >
                    // 0 test, because the set is absent otherwise.
                    if (item.itemId > 0)
                    {
                        sql += string.Format(@"
                                                select * from CyvaVel_{0} where ID = {1}
                                                ", item.categoryId, item.itemId);
                        id = item.itemId;
                    }
                    else
                    {
                        // The fresh Guid is written back onto the item through server_identity, so
                        // the caller holds the same value that appears in the gid column.
                        gid = Guid.NewGuid();
                        item.server_identity = gid;
                    }
                    DataSet ds = DataProvider.GetDataSet(sql, db_conn, new SqlParameter("@companyId", (object)companyId ?? DBNull.Value));
                    string ruleContent = string.Empty;
                    string xingming = string.Empty;
                    string ccContent = string.Empty;
                    //抄送
                    if (ds.Tables[4].Rows.Count > 0)
                    {
                        // Recipients of all copy rules go into one list and one alert; duplicates
                        // are not removed.
                        List<string> users = new List<string>();
                        foreach (DataRow row in ds.Tables[4].Rows)
                        {
                            // ccContent is reset for each copy rule, so the title uses the content of
                            // the last rule that has contentPats.
                            ccContent = string.Empty;
                            //正文字段拼接
                            if (row["contentPats"] != DBNull.Value)
                            {
                                // contentPats is a comma-separated list of field ids; on the
                                // new-item path each id goes through Convert.ToInt32, so a
                                // non-numeric entry throws there.
                                var patIds = row["contentPats"].ToString().Split(',').ToList();
                                foreach (var patId in patIds)
                                {
                                    if (item.itemId > 0)
                                    {
                                        // A saved item's fields are columns named c plus the field
                                        // id, so field 7 is column c7. Null columns are skipped
                                        // here, whereas on the new-item path a null value still
                                        // adds a space.
                                        if (ds.Tables[5].Rows.Count > 0 && ds.Tables[5].Rows[0]["c" + patId] != DBNull.Value)
                                        {
                                            ccContent += ds.Tables[5].Rows[0]["c" + patId].ToString() + " ";
                                        }

                                    }
                                    else
                                    {
                                        var fieldValue = (item.GETVAL(Convert.ToInt32(patId)));
                                        ccContent = ccContent + (Convert.ToString(fieldValue) + " ");
                                    }
                                }
                                // Strips anything shaped like an HTML tag, then keeps at most 50
                                // characters. For example, fields 3 and 7 holding Hello and
                                // <b>World</b> give "Hello <b>World</b> ", which becomes "Hello
                                // World ", 12 characters, untouched by the cut.
                                ccContent = Regex.Replace(ccContent, "<[^>]*?>", "");
                                if (ccContent.Length > 50) ccContent = ccContent.Substring(0, 50);
                            }


                            string[] ccUsers;
                            //配置抄送用户

                            if (row["ccUserPats"] != DBNull.Value && !string.IsNullOrWhiteSpace(row["ccUserPats"].ToString()))
                            {
                                // ccUserPats names fields whose values are user ids; only non-null
                                // values are added, as text.
                                var patIds = row["ccUserPats"].ToString().Split(',').ToList();
                                List<string> fieldUsers = new List<string>();

                                foreach (var patId in patIds)
                                {
                                    if (item.itemId > 0)
                                    {
                                        if (ds.Tables[5].Rows.Count > 0 && ds.Tables[5].Rows[0]["c" + patId] != DBNull.Value)
                                        {
                                            fieldUsers.Add(ds.Tables[5].Rows[0]["c" + patId].ToString());
                                        }

                                    }
                                    else
                                    {
                                        // On a new item the field value must be a Guid or null;
                                        // any other boxed type makes this cast throw.
                                        Guid? fieldUser = (Guid?)(item.GETVAL(Convert.ToInt32(patId)));
                                        if(fieldUser.HasValue) fieldUsers.Add(fieldUser.Value.ToString());
                                    }
                                }
                                users.AddRange(fieldUsers);
                            }
                            if (row["ccUsers"] != DBNull.Value && !string.IsNullOrWhiteSpace(row["ccUsers"].ToString()))
                            {
                                // Fixed copy recipients are lower-cased before splitting, while
                                // ids taken from field values are added as stored.
                                ccUsers = row["ccUsers"].ToString().ToLower().Split(',');
                                users.AddRange(ccUsers);

                            }

                        }

                        // The default title names only the app. When the last copy rule with
                        // contentPats yielded text, that text plus the category name replace it.
                        var title = "[抄送]" + appName + " 新的业务消息";
                        // The body is the category name with the literal DEFINE removed, followed
                        // by the status name, both taken from row 0 of sets 2 and 3.
                        var body = ds.Tables[2].Rows[0]["categoryName"].ToString().Replace("DEFINE", "") + " " + ds.Tables[3].Rows[0]["statusName"].ToString() + "   ";
                        if (!string.IsNullOrWhiteSpace(ccContent))
                        {
                            title = "[抄送] " + ccContent + " " + ds.Tables[2].Rows[0]["categoryName"].ToString().Replace("DEFINE", "");
                        }


                        // The first list argument is passed empty, so only users carries
                        // recipients; the response is only passed to tool.LOG.
                        var response = tool.sendMobileAlert(appId, appSecret, new List<string> { }, users, title, body);
                        tool.LOG(response);

                        // The copy alert shares categoryId, gid and id with this item's regular
                        // alert; its title carries the [抄送] prefix.
                        DataRow alert = alerts.NewRow();
                        alert["title"] = title;
                        alert["body"] = body;
                        alert["users"] = string.Join(",", users);
                        alert["categoryId"] = item.categoryId;
                        alert["gid"] = gid;
                        alert["id"] = id;
                        alerts.Rows.Add(alert);

                    }
                    // Regular flow rules for the status come next; recipients from all of them go
                    // into one list and one alert.
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        List<string> users = new List<string>();
                        foreach (DataRow row in ds.Tables[0].Rows)
                        {
                            // A rule with a true notifyFlag is skipped entirely and adds no
                            // recipients, content or creator name.
                            if (row["notifyFlag"] != DBNull.Value && Convert.ToBoolean(row["notifyFlag"]))
                            {

                            }
                            else
                            {
                                ruleContent = string.Empty;

                                // departmentInherit decides how roleId is applied. Without it,
                                // every company user holding the role is added. With it, only role
                                // holders in the creator's department are added, which happens
                                // only when createUserPat is also set.
                                var departmentInherit = row["departmentInherit"] != DBNull.Value && Convert.ToBoolean(row["departmentInherit"]);

                                if (row["userId"] != DBNull.Value)
                                {
                                    // Fixed user ids are lower-cased so they match the lower-case
                                    // form that Guid.ToString gives for ids added elsewhere.
                                    users.Add(row["userId"].ToString().ToLower());
                                }
                                if (!departmentInherit && row["roleId"] != DBNull.Value)
                                {
                                    // The role match is a substring test against the lower-cased,
                                    // comma-joined RoleIds. Users without roles carry an empty
                                    // string, so they never match a non-empty roleId.
                                    var roleUsers = ds.Tables[1].AsEnumerable().Where(c => c.Field<string>("RoleIds").ToLower().Contains(row["roleId"].ToString())).Select(c => c.Field<Guid?>("UserId").ToString()).ToList();
                                    users.AddRange(roleUsers);
                                }

                                if (row["createUserPat"] != DBNull.Value)
                                {
                                    // The creator starts as a random Guid, so when the field is
                                    // empty or null the lookup below finds no user.
                                    Guid creatorId = Guid.NewGuid();
                                    var patId = Convert.ToInt32(row["createUserPat"]);

                                    if (item.itemId > 0)
                                    {
                                        if (ds.Tables[5].Rows.Count > 0 && ds.Tables[5].Rows[0]["c" + patId] != DBNull.Value)
                                        {
                                            // The stored field text must parse as a Guid, or the
                                            // constructor throws.
                                            creatorId = new Guid(ds.Tables[5].Rows[0]["c" + patId].ToString());
                                        }
                                    }
                                    else
                                    {

                                        Guid? creator = (Guid?)(item.GETVAL(patId));
                                        if (creator.HasValue) creatorId = (Guid)creator;
                                    }


                                    // When no company user matches creatorId, both xingming and
                                    // departmentId below become null.
                                    var creatorRow = ds.Tables[1].AsEnumerable().Where(c => c.Field<Guid?>("UserId") == creatorId).FirstOrDefault();
                                    // xingming and ruleContent are overwritten by each rule, so the
                                    // alert shows values from the last qualifying rule.
                                    xingming = creatorRow != null ? creatorRow.Field<string>("xingming") : null;
                                    var departmentId = creatorRow != null ? creatorRow.Field<int?>("departmentId") : null;

                                    // Role holders are limited to those whose departmentId equals
                                    // the creator's, using the same substring role test as above.
                                    if (departmentInherit && row["roleId"] != DBNull.Value)
                                    {
                                        var roleUsers = ds.Tables[1].AsEnumerable().Where(c => c.Field<int?>("departmentId") == departmentId && c.Field<string>("RoleIds").ToLower().Contains(row["roleId"].ToString())).Select(c => c.Field<Guid?>("UserId").ToString()).ToList();
                                        users.AddRange(roleUsers);
                                    }

                                }


                                //提示用户可见
                                if (row["informUserPats"] != DBNull.Value && !string.IsNullOrWhiteSpace(row["informUserPats"].ToString()))
                                {
                                    // informUserPats works like ccUserPats: each named field adds
                                    // its user id, read from the saved row or from the new item.
                                    var patIds = row["informUserPats"].ToString().Split(',').ToList();
                                    List<string> fieldUsers = new List<string>();

                                    foreach (var patId in patIds)
                                    {
                                        if (item.itemId > 0)
                                        {
                                            if (ds.Tables[5].Rows.Count > 0 && ds.Tables[5].Rows[0]["c" + patId] != DBNull.Value)
                                            {
                                                fieldUsers.Add(ds.Tables[5].Rows[0]["c" + patId].ToString());
                                            }

                                        }
                                        else
                                        {
                                            Guid? fieldUser = (Guid?)(item.GETVAL(Convert.ToInt32(patId)));
                                            if (fieldUser.HasValue) fieldUsers.Add(fieldUser.Value.ToString());
                                        }
                                    }
                                    users.AddRange(fieldUsers);
                                }

                                //正文字段拼接
                                if (row["contentPats"] != DBNull.Value)
                                {
                                    // Builds ruleContent the same way ccContent is built for copy
                                    // rules: field values joined with spaces, tags stripped, and
                                    // the result cut to 50 characters.
                                    var patIds = row["contentPats"].ToString().Split(',').ToList();
                                    foreach (var patId in patIds)
                                    {
                                        if (item.itemId > 0)
                                        {
                                            if (ds.Tables[5].Rows.Count > 0 && ds.Tables[5].Rows[0]["c" + patId] != DBNull.Value)
                                            {
                                                ruleContent += ds.Tables[5].Rows[0]["c" + patId].ToString() + " ";
                                            }

                                        }
                                        else
                                        {
                                            var fieldValue = (item.GETVAL(Convert.ToInt32(patId)));
                                            ruleContent = ruleContent + (Convert.ToString(fieldValue) + " ");
                                        }
                                    }
                                    ruleContent = Regex.Replace(ruleContent, "<[^>]*?>", "");
                                    if (ruleContent.Length > 50) ruleContent = ruleContent.Substring(0, 50);
                                }
                            }
                        }

                        // The regular alert is sent only when both the category row and the status
                        // row exist. It is sent even if every rule was skipped, in which case
                        // users is empty.
                        if (ds.Tables[2].Rows.Count > 0 && ds.Tables[3].Rows.Count > 0)
                        {
                            var title = appName + " 新的业务消息";
                            // xingming ends the body; it stays empty when no rule had
                            // createUserPat, and adds nothing when it is null because the creator
                            // was not found.
                            string body = ds.Tables[2].Rows[0]["categoryName"].ToString().Replace("DEFINE", "") + " " + ds.Tables[3].Rows[0]["statusName"].ToString() + "   " + xingming;
                            if (!string.IsNullOrWhiteSpace(ruleContent))
                            {
                                // When rule content exists, the title becomes that content, then
                                // the category name without DEFINE, then the creator's name.
                                title = ruleContent + " " + ds.Tables[2].Rows[0]["categoryName"].ToString().Replace("DEFINE", "") + " " + xingming;
                            }

                            // As with the copy alert, recipients go only in the users argument,
                            // and the response is only logged.
                            var response = tool.sendMobileAlert(appId, appSecret, new List<string> { }, users, title, body);
                            tool.LOG(response);

                            DataRow alert = alerts.NewRow();
                            alert["title"] = title;
                            alert["body"] = body;
                            alert["users"] = string.Join(",", users);
                            alert["categoryId"] = item.categoryId;
                            alert["gid"] = gid;
                            alert["id"] = id;
                            alerts.Rows.Add(alert);
                        }
                    }
                }
            }
            // Rows appear in send order: for each item, its copy alert comes before its regular
            // alert.
            return alerts;
        }


    }
}
