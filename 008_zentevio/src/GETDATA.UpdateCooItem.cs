using MIDALOR.COM;
using Newtonsoft.Json;
using CyvaVel.WcfCommon.DTO;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;

using System.Data.SqlClient;
using System.Linq;
using System.Text;
using MIDALOR.COM.SQLWrap;

using  CyvaVel.Core;



namespace zentevio  {
    public partial class GETDATA : zentevio.ZENTEVIOBase {
        public bool UpdateCooItem(ListItemValuePair a, GETDATA gd) {
            a.list = a.list.Where(x => x.ptyeId != (int)PropertyType.Id).ToList();
            if (a.itemId > 0) {
                var cateId = a.categoryId;

                var f = gd.pats;

                var g = f.Where(c => c.categoryId == cateId && c.showInAdd == "1").ToList();
                var parameters = new List<SqlParameter>();
                var i = parameters;
                var j = g;
                var k = new List<int>();

                var sb = new StringBuilder();
                foreach (var s in a.list) {

                    if (k.Contains(s.patternId)) continue;
                    if (!j.Any(q => q.ID == s.patternId)) continue;

                    k.Add(s.patternId);
                    switch (s.ptyeId) {
                        case 16:
                            break;
                        case 10: {
                                string attNames = null;
                                if (s.value != null && s.value.ToString().IsSplitInt()) {
                                    var dt_att = DataProvider.GetDataTable(
                                                                        "select * from   Attachment where  ID in (" +
                                                                        (s.value) + ") "
                                                                        , gd.getConfig("db_conn"));
                                    var att_ids = s.value.ToString().Split(',').ToList();

                                    var attIds = att_ids.SelectMany(c =>
                                    dt_att.Select().Where(d => Convert.ToInt32(c) == d.Field<int?>("ID")),
                                    (c, d) => new { c, d })
                                        .Where(c => Convert.ToInt32(c.c) == c.d.Field<int?>("ID"))
                                        .Select(c => c.d.Field<Guid?>("att_identity")).ToList();

                                    if (attIds.Count > 0) {
                                        attNames = string.Join(",", attIds);

                                    }


                                }
                                sb.AppendFormat(",c{0} = @c{0}", s.patternId);
                                var paramenter
                                             = MakeParameter(s.ptyeId,
                                                             s.patternId,
                                                             attNames);

                                parameters.Add(paramenter);
                                break;
                            }
                        case 11: {
                                string attNames = null;
                                if (s.value != null && s.value.ToString().IsInt()) {
                                    var dt_att_maps = DataProvider.GetDataTable(
                                       @"select  stuff((select  ',' +  isnull(CONVERT(nvarchar(36),  att_identity ),'')    from  Attachment

 where  ID in (" +
                                    (s.value) + @")  for xml path('')),1,1,'')"
                         , gd.getConfig("db_conn"));
                                    if (dt_att_maps.Rows.Count > 0 && dt_att_maps.Rows[0][0] != DBNull.Value) {
                                        attNames = dt_att_maps.Rows[0][0].ToString().Trim(',');
                                    }

                                }
                                sb.AppendFormat(",c{0} = @c{0}", s.patternId);
                                var paramenter
                                             = MakeParameter(s.ptyeId,
                                                             s.patternId,
                                                             attNames);

                                parameters.Add(paramenter);
                                break;
                            }
                        default: {
                                sb.AppendFormat(",c{0} = @c{0}", s.patternId);
                                var paramenter
                                            = MakeParameter(s.ptyeId,
                                                            s.patternId,
                                                            s.value);

                                parameters.Add(paramenter);
                            }
                            break;



                    }
                }// end of each ptye
                sb.AppendFormat(",status={0}", 1);

                var sql = string.Empty;
                sql = " update [dbo].["

                 + "CyvaVel_" + cateId + "] set " + sb.ToString().Trim(',') + " where ID = " + a.itemId;

                if (a.list.Count == 0) {
                    sql = " update [dbo].["

                 + "CyvaVel_" + cateId + "] set status=1 where ID = " + a.itemId;
                }


                if (sb.ToString().Length > 3 || a.list.Count == 0) {
                    DataProvider.ExecuteSql(
                                        sql,
                                        gd.getConfig("db_conn")
                                        , parameters.ToArray()
                                        );

                }

                var cc = gd.viewJoins;

                if (a.list.Any(x => x.ptyeId == 14)) {
                    var ls14 = a.list.Where(x => x.ptyeId == 14).ToList();
                    foreach (var ls14_ in ls14) {
                        var pat14 = f.Find(c => c.ID == ls14_.patternId);
                        var viewJoin = cc.Find(c => c.linkId == ls14_.patternId);
                        if (viewJoin != null && ls14_.value != null && ls14_.value.ToString().IsSplitInt()) {
                            var sb14 = new StringBuilder();
                            sb14.AppendFormat(@"delete from  CyvaVel_{0}  where c{2} ={4}   and c{1} not in ({3})", pat14.categoryId, pat14.ID, viewJoin.baseId, ls14_.value, a.itemId);
                            var sids = ls14_.value.ToString().Split(',');
                            foreach (var sid in sids) {
                                sb14.AppendFormat(@" 
                           if not exists (select top 1 * from  [dbo].[CyvaVel_{0}] where c{1}= {3} and c{2}={4})
                                                          begin
                            insert into CyvaVel_{0}(c{1},c{2},status) values({3},{4},1)
                                                          end
                          ",
                          pat14.categoryId, pat14.ID, viewJoin.baseId, sid, a.itemId);
                            }
                            DataProvider.ExecuteNonQuery(sb14.ToString(), gd.getConfig("db_conn"));
                        }
                    }
                }

                if (g.Any(x => x.pTypeId == (int)PropertyType.Tree)) {

                    var pt51 = g.FirstOrDefault(x => x.pTypeId == 5 && !string.IsNullOrWhiteSpace(x.property) && x.property.ToLower().Contains("inherit"));

                    if (pt51 == null) {
                        pt51 = g.FirstOrDefault(x => x.pTypeId == 5);
                    }
                    if (pt51 != null && a.list.Any(x => x.ptyeId == (int)PropertyType.Tree) && a.list.Any(x => x.patternId == pt51.ID)) {
                        var v51 = a.list.Find(x => x.patternId == pt51.ID);
                        var ds = GetCooDataTableList(a.categoryId, " ID = " + a.itemId, gd);

                        var treePath = ds[0].row["treeNode"].ToString() + "." + ds[0].ID;
                        treePath = treePath.Trim('.');

                        var sqlTree = string.Format(@" update CyvaVel_{0} set  treeText=@treeText  where 
                     treeNode =@treeNode   ", a.categoryId);
                        DataProvider.ExecuteSql(sqlTree, gd.getConfig("db_conn"),
                            new[] { new SqlParameter("@treeText", v51.value.ToString()), new SqlParameter("@treeNode", treePath) });
                    }
                }

                if (a.list.Any(x => x.ptyeId == (int)PropertyType.Tree) && g.Any(x => x.pTypeId == (int)PropertyType.Tree)) {
                    var pt18 = g.FirstOrDefault(x => x.pTypeId == (int)PropertyType.Tree);
                    var v18 = a.list.Find(x => x.ptyeId == (int)PropertyType.Tree);
                    var parents = GetCooDataTableList(pt18.categoryId, " server_identity= '" + v18.value.ToString().Replace("'", "''") + "' ", gd);
                    var ds = GetCooDataTableList(pt18.categoryId, " ID = " + a.itemId, gd);

                    if (parents.Count > 0 && parents[0].row.Table.Columns.Contains("treeNode")) {
                        var parentPath = parents[0].row["treeNode"].ToString() + "." + parents[0].ID;
                        parentPath = parentPath.Trim('.');

                        var treePath = ds[0].row["treeNode"].ToString() + "." + ds[0].ID;
                        treePath = treePath.Trim('.');

                        var pathPattern = treePath.Replace(".", @"\.");

                        var depth = parentPath.Split('.').Length;

                        var treeText = string.Empty;
                        var inheritPattern = g.FirstOrDefault(x => x.pTypeId == 5 && !string.IsNullOrWhiteSpace(x.property) && x.property.ToLower().Contains("inherit"));
                        if (inheritPattern != null) {
                            treeText = parents[0].row["c" + inheritPattern.ID].ToString();
                        } else {
                            var valuePattern = g.FirstOrDefault(x => x.pTypeId == 5);
                            if (valuePattern != null) {
                                treeText = parents[0].row["c" + valuePattern.ID].ToString();
                            }
                        }

                        var sqlMove = string.Format(@" update CyvaVel_{0} set treeNode = [dbo].[ufn_RegExReplace](treeNode,'^' + @movePattern,@moveTarget,0)  where 
                     treeNode = @movePath or [dbo].[ufn_RegExIsMatch](treeNode,'^' + @movePattern + '\.',1)=1  ",
                            a.categoryId);

                        var sql2 =
                        @"  
                                      {5}
                                    
	                                  update CyvaVel_{0} set treeNode = @parentPath,treeText = @parentTreeText ,depth='{4}' where  ID = {3}
	                                   
                                ";

                        sql2 = string.Format(sql2, pt18.categoryId, null, null, a.itemId, depth, sqlMove);

                        DataProvider.ExecuteSql(sql2, gd.getConfig("db_conn"),
                            new[] {
                                new SqlParameter("@movePattern", pathPattern),
                                new SqlParameter("@moveTarget", parentPath + "." + a.itemId),
                                new SqlParameter("@movePath", treePath),
                                new SqlParameter("@parentPath", parentPath),
                                new SqlParameter("@parentTreeText", treeText)
                            });
                    }
                }

                if (a.list.Any(x => x.ptyeId == 10 || x.ptyeId == 11)) {
                    // update attachment map table
                    var attachmentIds = new List<int>();
                    foreach (var v10 in a.list.Where(x => x.ptyeId == 10)) {
                        var v = v10;

                        if (v.value != null && v.value.ToString().IsSplitInt()) {
                            var ss = v.value.ToString().Split(',');
                            foreach (var s in ss) {
                                attachmentIds.Add(Convert.ToInt32(s));
                            }
                        }

                    }

                    foreach (var v11 in a.list.Where(x => x.ptyeId == 11)) {
                        var v = v11;
                        if (v.value != null && v.value.ToString().IsInt()) {
                            attachmentIds.Add(Convert.ToInt32(v.value));
                        }


                    }





                    // attachments that are already mapped

                    var dt_nInA = attachmentIds.Count == 0 ? new DataTable() : DataProvider.GetDataTable(@"select aa.id from Attachment  aa inner join AttachmentMap bb on aa.att_identity = bb.att_identity

where aa.ID   in (" + string.Join(",", attachmentIds) + ")", gd.getConfig("db_conn"));

                    var id_inA = new List<int>();
                    for (var i_ = 0; i_ < dt_nInA.Rows.Count; i_++) {
                        id_inA.Add(Convert.ToInt32(dt_nInA.Rows[i_][0]));
                    }

                    var k2 = attachmentIds.Except(id_inA).ToList();



                    foreach (var add in k2) {
                        var dt_AHave = DataProvider.GetDataTable(
                            string.Format(@"select top 1 * from Attachment where ID={0} ", add)

                            , gd.getConfig("db_conn"));

                        var cToA = GetCooDataTableList(a.categoryId, "ID = " + a.itemId, gd);

                        var att_identity = Guid.Empty;
                        if (dt_AHave.Rows.Count > 0 && cToA.Count>0) {
                            if (cToA[0].row.Table.Columns.Contains("server_identity"))
                                if (cToA[0].row["server_identity"] != DBNull.Value) {
                                    att_identity = new Guid(cToA[0].row["server_identity"].ToString());
                                }


                            string sql_InserUserToCateAttachment = string.Format(@"
						insert into AttachmentMap(itemId,categoryId,companyId,att_identity,server_identity)
						values({0},{1},{2},'{3}','{4}')						
						", a.itemId, a.categoryId, gd.companyId, dt_AHave.Rows[0]["att_identity"].ToString(), att_identity);

                            DataProvider.ExecuteNonQuery(
                                                                            sql_InserUserToCateAttachment
                                                                            , gd.getConfig("db_conn"));
                        }//end of map
                    }

                }
                return true;
            } // end of if
            return false;

        }


    }
}
