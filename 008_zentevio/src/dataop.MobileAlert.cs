using MIDALOR.COM;
using MIDALOR.COM.SQLWrap;
using CyvaVel.WcfCommon;
using CyvaVel.WcfCommon.DTO;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.SqlClient;

using System.Web;


using Newtonsoft.Json;




using System.Net.Http;
using System.Net.Http.Headers;

using System.Runtime.Caching;

namespace zentevio
{
    public partial class dataop
    {
        public static DataTable MobileAlert(string appId, string appSecret, string appName, string db_conn, List<ListItemValuePair> list, int? companyId)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("title", typeof(string));
            dt.Columns.Add("body", typeof(string));
            dt.Columns.Add("users", typeof(string));
            dt.Columns.Add("categoryId", typeof(int));
            dt.Columns.Add("gid", typeof(Guid));
            dt.Columns.Add("id", typeof(int));

            foreach (var item in list)
            {
                // Only records carrying a field with ptyeId 13 take part, and its value is read as
                // the status id.
                var status = item.list.FirstOrDefault(y => y.ptyeId == 13);
                if (status != null)
                {
                    long statusId = Convert.ToInt64(status.value);
                    // The batch returns result sets in a fixed order that the code reads by index.
                    // 0 holds the flow rules for this status, 1 the company's users with their
                    // comma-joined role ids, 2 the category, 3 the status, and 4 the copy rules
                    // with notifyFlag unset. Reordering the queries changes every index below.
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
                    int id = 0;
                    Guid gid = Guid.Empty;
                    // The record row becomes result set 5 only for saved records. Every read of
                    // Tables[5] is therefore guarded by itemId > 0, and unsaved records read from
                    // the item itself instead.
                    if (item.itemId > 0)
                    {
                        sql += string.Format(@"
                                                select * from CyvaVel_{0} where ID = {1}
                                                ", item.categoryId, item.itemId);
                        id = item.itemId;
                    }
                    else
                    {
                        // An unsaved record gets a fresh server_identity, and the same gid is
                        // stored in each returned row so the caller can match alerts to the item.
                        // For saved records gid stays Guid.Empty and id carries the item id.
                        gid = Guid.NewGuid();
                        item.server_identity = gid;
                    }
                    DataSet ds = DataProvider.GetDataSet(sql, db_conn, new SqlParameter("@companyId", (object)companyId ?? DBNull.Value));
                    string beizhu = string.Empty;
                    string xingming = string.Empty;
                    string name = string.Empty;
                    //抄送
                    if (ds.Tables[4].Rows.Count > 0)
                    {
                        List<string> users = new List<string>();
                        foreach (DataRow row in ds.Tables[4].Rows)
                        {
                            // name is reset for each copy rule, so the title uses the content of
                            // the last rule that has contentPats.
                            name = string.Empty;
                            //正文字段拼接
                            if (row["contentPats"] != DBNull.Value)
                            {
                                // Each entry in contentPats is a field id. On the record row it
                                // maps to a column named "c" plus the id, so id 7 reads column c7.
                                var arr = row["contentPats"].ToString().Split(',').ToList();
                                foreach (var arrItem in arr)
                                {
                                    var pId = arrItem;

                                    if (item.itemId > 0)
                                    {
                                        if (ds.Tables[5].Rows.Count > 0 && ds.Tables[5].Rows[0]["c" + pId] != DBNull.Value)
                                        {
                                            name += ds.Tables[5].Rows[0]["c" + pId].ToString() + " ";
                                        }

                                    }
                                    else
                                    {
                                        var val = (item.GETVAL(Convert.ToInt32(pId)));
                                        name = name + (string)(Convert.ToString(val) + " ");
                                    }
                                }
                                // HTML tags are stripped before the 50-character cut, so markup
                                // doesn't use up the length or get split mid-tag.
                                name = Regex.Replace(name, "<[^>]*?>", "");
                                if (name.Length > 50) name = name.Substring(0, 50);
                            }


                            string[] cs;
                            //配置抄送用户

                            if (row["ccUserPats"] != DBNull.Value && !string.IsNullOrWhiteSpace(row["ccUserPats"].ToString()))
                            {
                                var arr = row["ccUserPats"].ToString().Split(',').ToList();
                                List<string> _l = new List<string>();

                                foreach (var arrItem in arr)
                                {
                                    var pId = arrItem;
                                    if (item.itemId > 0)
                                    {
                                        if (ds.Tables[5].Rows.Count > 0 && ds.Tables[5].Rows[0]["c" + pId] != DBNull.Value)
                                        {
                                            _l.Add(ds.Tables[5].Rows[0]["c" + pId].ToString());
                                        }

                                    }
                                    else
                                    {
                                        // For unsaved records, user fields must hold Guid values,
                                        // and an empty field adds no one.
                                        Guid? v = (Guid?)(item.GETVAL(Convert.ToInt32(pId)));
                                        if(v.HasValue) _l.Add(v.Value.ToString());
                                    }
                                }
                                users.AddRange(_l);
                            }
                            if (row["ccUsers"] != DBNull.Value && !string.IsNullOrWhiteSpace(row["ccUsers"].ToString()))
                            {
                                // Configured copy users are lowercased so they match the
                                // lowercased user ids used elsewhere.
                                cs = row["ccUsers"].ToString().ToLower().Split(',');
                                users.AddRange(cs);

                            }

                        }

                        var title = "[抄送]" + appName + " 新的业务消息";
                        // "DEFINE" is removed from the category name wherever it is shown.
                        var body = ds.Tables[2].Rows[0]["categoryName"].ToString().Replace("DEFINE", "") + " " + ds.Tables[3].Rows[0]["statusName"].ToString() + "   ";
                        if (!string.IsNullOrWhiteSpace(name))
                        {
                            title = "[抄送] " + name + " " + ds.Tables[2].Rows[0]["categoryName"].ToString().Replace("DEFINE", "");
                        }


                        // The first list is passed empty, so recipients are addressed only through
                        // the users list.
                        var res = tool.sendMobileAlert(appId, appSecret, new List<string> { }, users, title, body);
                        tool.LOG(res);

                        DataRow dr = dt.NewRow();
                        dr["title"] = title;
                        dr["body"] = body;
                        dr["users"] = string.Join(",", users);
                        dr["categoryId"] = item.categoryId;
                        dr["gid"] = gid;
                        dr["id"] = id;
                        dt.Rows.Add(dr);

                    }
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        List<string> users = new List<string>();
                        foreach (DataRow row in ds.Tables[0].Rows)
                        {
                            // Rules whose notifyFlag is true add no recipients and no text.
                            if (row["notifyFlag"] != DBNull.Value && Convert.ToBoolean(row["notifyFlag"]))
                            {

                            }
                            else
                            {
                                beizhu = string.Empty;

                                // With departmentInherit set, role members are limited to the
                                // department of the user named by createUserPat. Without it, every
                                // company user in the role is included.
                                var departmentInherit = row["departmentInherit"] != DBNull.Value && Convert.ToBoolean(row["departmentInherit"]) ? true : false;

                                if (row["userId"] != DBNull.Value)
                                {
                                    users.Add(row["userId"].ToString().ToLower());
                                }
                                if (!departmentInherit && row["roleId"] != DBNull.Value)
                                {
                                    // The role id is matched as a substring of the comma-joined
                                    // RoleIds, which are lowercased here. The role id itself is
                                    // used as it stands.
                                    var _l = ds.Tables[1].AsEnumerable().Where(c => c.Field<string>("RoleIds").ToLower().Contains(row["roleId"].ToString())).Select(c => c.Field<Guid?>("UserId").ToString()).ToList();
                                    users.AddRange(_l);
                                }

                                if (row["createUserPat"] != DBNull.Value)
                                {
                                    // It starts as a new random Guid, so when the field holds no
                                    // value, no user matches and xingming and departmentId stay
                                    // null.
                                    Guid allowUser = Guid.NewGuid();
                                    var pId = Convert.ToInt32(row["createUserPat"]);

                                    if (item.itemId > 0)
                                    {
                                        if (ds.Tables[5].Rows.Count > 0 && ds.Tables[5].Rows[0]["c" + pId] != DBNull.Value)
                                        {
                                            // For saved records, the column text must parse as a
                                            // Guid or the constructor throws.
                                            allowUser = new Guid(ds.Tables[5].Rows[0]["c" + pId].ToString());
                                        }
                                    }
                                    else
                                    {

                                        Guid? v = (Guid?)(item.GETVAL(pId));
                                        if (v.HasValue) allowUser = (Guid)v;
                                    }


                                    var dr = ds.Tables[1].AsEnumerable().Where(c => c.Field<Guid?>("UserId") == allowUser).FirstOrDefault();
                                    // xingming and beizhu are overwritten by each rule, so the
                                    // alert shows values from the last qualifying rule.
                                    xingming = dr != null ? dr.Field<string>("xingming") : null;
                                    var departmentId = dr != null ? dr.Field<int?>("departmentId") : null;

                                    // If the creator isn't found, departmentId is null, and only
                                    // users with a null department in that role match.
                                    if (departmentInherit && row["roleId"] != DBNull.Value)
                                    {
                                        var _l = ds.Tables[1].AsEnumerable().Where(c => c.Field<int?>("departmentId") == departmentId && c.Field<string>("RoleIds").ToLower().Contains(row["roleId"].ToString())).Select(c => c.Field<Guid?>("UserId").ToString()).ToList();
                                        users.AddRange(_l);
                                    }

                                }


                                //提示用户可见
                                if (row["informUserPats"] != DBNull.Value && !string.IsNullOrWhiteSpace(row["informUserPats"].ToString()))
                                {
                                    var arr = row["informUserPats"].ToString().Split(',').ToList();
                                    List<string> _l = new List<string>();

                                    foreach (var arrItem in arr)
                                    {
                                        var pId = arrItem;
                                        if (item.itemId > 0)
                                        {
                                            if (ds.Tables[5].Rows.Count > 0 && ds.Tables[5].Rows[0]["c" + pId] != DBNull.Value)
                                            {
                                                _l.Add(ds.Tables[5].Rows[0]["c" + pId].ToString());
                                            }

                                        }
                                        else
                                        {
                                            Guid? v = (Guid?)(item.GETVAL(Convert.ToInt32(pId)));
                                            if (v.HasValue) _l.Add(v.Value.ToString());
                                        }
                                    }
                                    users.AddRange(_l);
                                }

                                //正文字段拼接
                                if (row["contentPats"] != DBNull.Value)
                                {
                                    var arr = row["contentPats"].ToString().Split(',').ToList();
                                    foreach (var arrItem in arr)
                                    {
                                        var pId = arrItem;
                                        if (item.itemId > 0)
                                        {
                                            if (ds.Tables[5].Rows.Count > 0 && ds.Tables[5].Rows[0]["c" + pId] != DBNull.Value)
                                            {
                                                beizhu += ds.Tables[5].Rows[0]["c" + pId].ToString() + " ";
                                            }

                                        }
                                        else
                                        {
                                            var val = (item.GETVAL(Convert.ToInt32(pId)));
                                            beizhu = beizhu + (string)(Convert.ToString(val) + " ");
                                        }
                                    }
                                    beizhu = Regex.Replace(beizhu, "<[^>]*?>", "");
                                    if (beizhu.Length > 50) beizhu = beizhu.Substring(0, 50);
                                }
                            }
                        }

                        // A single alert goes to everyone gathered from all rules, but only when
                        // both the category and the status rows exist.
                        if (ds.Tables[2].Rows.Count > 0 && ds.Tables[3].Rows.Count > 0)
                        {
                            var title = appName + " 新的业务消息";
                            string body = ds.Tables[2].Rows[0]["categoryName"].ToString().Replace("DEFINE", "") + " " + ds.Tables[3].Rows[0]["statusName"].ToString() + "   " + xingming;
                            // Without content text, the title is the generic app message. With it,
                            // the title leads with the content, then the category, then the name.
                            if (!string.IsNullOrWhiteSpace(beizhu))
                            {
                                title = beizhu + " " + ds.Tables[2].Rows[0]["categoryName"].ToString().Replace("DEFINE", "") + " " + xingming;
                            }

                            var res = tool.sendMobileAlert(appId, appSecret, new List<string> { }, users, title, body);
                            tool.LOG(res);

                            // Each sent alert adds one row. A record can yield up to two rows, one
                            // for copy users and one for workflow recipients.
                            DataRow dr = dt.NewRow();
                            dr["title"] = title;
                            dr["body"] = body;
                            dr["users"] = string.Join(",", users);
                            dr["categoryId"] = item.categoryId;
                            dr["gid"] = gid;
                            dr["id"] = id;
                            dt.Rows.Add(dr);
                        }
                    }
                }
            }
            // The table is empty when no record carries a status field or no rules match.
            return dt;
        }


    }
}
