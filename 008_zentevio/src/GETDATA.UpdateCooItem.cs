/*
 * Saves an edited item of a category table by writing its submitted field values, then keeps
 * dependent data in step. After the main UPDATE it rewrites link rows for type-14 fields. It also
 * propagates tree text and moves subtrees when a Tree field is present, and records attachment
 * mappings for type-10 and type-11 fields. Only fields whose pattern belongs to the category and
 * has showInAdd "1" are written. The method returns false without touching the database unless
 * itemId is positive.
 */
using CyvaVel.WcfCommon.DTO;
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
            // Drops Id-type fields from the caller's item, so they are neither written nor counted
            // by the list checks below.
            a.list = a.list.Where(x => x.ptyeId != (int)PropertyType.Id).ToList();
            if (a.itemId > 0) {
                var categoryId = a.categoryId;

                var allPats = gd.pats;

                // A field is written only when its patternId matches one of these patterns by ID;
                // any other field is skipped silently.
                var addPats = allPats.Where(c => c.categoryId == categoryId && c.showInAdd == "1").ToList();
                var parameters = new List<SqlParameter>();
                var seenPatternIds = new List<int>();

                var setClause = new StringBuilder();
                foreach (var field in a.list) {

                    // When a pattern id appears twice, only its first field is written.
                    if (seenPatternIds.Contains(field.patternId)) continue;
                    if (!addPats.Any(q => q.ID == field.patternId)) continue;

                    seenPatternIds.Add(field.patternId);
                    switch (field.ptyeId) {
                        // Type-16 fields are skipped and add no SET entry.
                        case 16:
                            break;
                        // The value is a comma list of Attachment IDs, replaced by their
                        // att_identity values joined in the order the IDs were given; "4,2" gives
                        // the identity of row 4, then that of row 2. IDs with no row are dropped.
                        // If none match, or the value fails IsSplitInt, attNames stays null and is
                        // passed to MakeParameter as the value.
                        case 10: {
                                string attNames = null;
                                if (field.value != null && field.value.ToString().IsSplitInt()) {
                                    var attachments = DataProvider.GetDataTable(
                                                                        "select * from   Attachment where  ID in (" +
                                                                        (field.value) + ") "
                                                                        , gd.getConfig("db_conn"));
                                    var attIdTexts = field.value.ToString().Split(',').ToList();

                                    var attIds = attIdTexts.SelectMany(c =>
                                    attachments.Select().Where(d => Convert.ToInt32(c) == d.Field<int?>("ID")),
                                    (c, d) => new { c, d })
                                        .Where(c => Convert.ToInt32(c.c) == c.d.Field<int?>("ID"))
                                        .Select(c => c.d.Field<Guid?>("att_identity")).ToList();

                                    if (attIds.Count > 0) {
                                        attNames = string.Join(",", attIds);

                                    }


                                }
                                // Each column gets a named parameter @c{patternId}, so pattern 12
                                // adds ",c12 = @c12"; the leading comma is trimmed when the
                                // statement is built.
                                setClause.AppendFormat(",c{0} = @c{0}", field.patternId);
                                var parameter
                                             = MakeParameter(field.ptyeId,
                                                             field.patternId,
                                                             attNames);

                                parameters.Add(parameter);
                                break;
                            }
                        // A type-11 value is a single Attachment ID. The stuff/for xml path query
                        // returns its att_identity as text, trimmed of commas; attNames stays null
                        // when nothing is found.
                        case 11: {
                                string attNames = null;
                                if (field.value != null && field.value.ToString().IsInt()) {
                                    var attIdentityList = DataProvider.GetDataTable(
                                       @"select  stuff((select  ',' +  isnull(CONVERT(nvarchar(36),  att_identity ),'')    from  Attachment

 where  ID in (" +
                                    (field.value) + @")  for xml path('')),1,1,'')"
                         , gd.getConfig("db_conn"));
                                    if (attIdentityList.Rows.Count > 0 && attIdentityList.Rows[0][0] != DBNull.Value) {
                                        attNames = attIdentityList.Rows[0][0].ToString().Trim(',');
                                    }

                                }
                                setClause.AppendFormat(",c{0} = @c{0}", field.patternId);
                                var parameter
                                             = MakeParameter(field.ptyeId,
                                                             field.patternId,
                                                             attNames);

                                parameters.Add(parameter);
                                break;
                            }
                        default: {
                                setClause.AppendFormat(",c{0} = @c{0}", field.patternId);
                                var parameter
                                            = MakeParameter(field.ptyeId,
                                                            field.patternId,
                                                            field.value);

                                parameters.Add(parameter);
                            }
                            break;



                    }
                }// end of each ptye
                // status is set to 1 by every update, including the status-only statement used
                // when no fields remain.
                setClause.AppendFormat(",status={0}", 1);

                var sql = string.Empty;
                sql = " update [dbo].["

                 + "CyvaVel_" + categoryId + "] set " + setClause.ToString().Trim(',') + " where ID = " + a.itemId;

                // With no fields left after the Id filter, only status is set.
                if (a.list.Count == 0) {
                    sql = " update [dbo].["

                 + "CyvaVel_" + categoryId + "] set status=1 where ID = " + a.itemId;
                }


                if (setClause.ToString().Length > 3 || a.list.Count == 0) {
                    DataProvider.ExecuteSql(
                                        sql,
                                        gd.getConfig("db_conn")
                                        , parameters.ToArray()
                                        );

                }

                var joins = gd.viewJoins;

                // Each type-14 field whose pattern has a view join replaces this item's link rows
                // in the link pattern's category table. Rows whose base column points at the item
                // and whose link column is not in the new list are deleted, then each listed id is
                // inserted if that pair is missing. For example, value "3,5" for item 7 deletes
                // rows with base 7 and a link outside 3 and 5, then ensures (3,7) and (5,7) exist,
                // all in one batch.
                if (a.list.Any(x => x.ptyeId == 14)) {
                    var linkFields = a.list.Where(x => x.ptyeId == 14).ToList();
                    foreach (var linkField in linkFields) {
                        var linkPat = allPats.Find(c => c.ID == linkField.patternId);
                        var viewJoin = joins.Find(c => c.linkId == linkField.patternId);
                        if (viewJoin != null && linkField.value != null && linkField.value.ToString().IsSplitInt()) {
                            var linkSql = new StringBuilder();
                            linkSql.AppendFormat(@"delete from  CyvaVel_{0}  where c{2} ={4}   and c{1} not in ({3})", linkPat.categoryId, linkPat.ID, viewJoin.baseId, linkField.value, a.itemId);
                            var linkedIds = linkField.value.ToString().Split(',');
                            foreach (var linkedId in linkedIds) {
                                linkSql.AppendFormat(@" 
                           if not exists (select top 1 * from  [dbo].[CyvaVel_{0}] where c{1}= {3} and c{2}={4})
                                                          begin
                            insert into CyvaVel_{0}(c{1},c{2},status) values({3},{4},1)
                                                          end
                          ",
                          linkPat.categoryId, linkPat.ID, viewJoin.baseId, linkedId, a.itemId);
                            }
                            DataProvider.ExecuteNonQuery(linkSql.ToString(), gd.getConfig("db_conn"));
                        }
                    }
                }

                // When the category has a Tree pattern, the type-5 pattern whose property contains
                // "inherit" supplies the tree text, or else the first type-5 pattern does. If that
                // field and a Tree field were both submitted, rows whose treeNode equals this
                // item's own path (its direct children) get the new text; treeNode "1.4" with ID 9
                // gives the path "1.4.9".
                if (addPats.Any(x => x.pTypeId == (int)PropertyType.Tree)) {

                    var textPat = addPats.FirstOrDefault(x => x.pTypeId == 5 && !string.IsNullOrWhiteSpace(x.property) && x.property.ToLower().Contains("inherit"));

                    if (textPat == null) {
                        textPat = addPats.FirstOrDefault(x => x.pTypeId == 5);
                    }
                    if (textPat != null && a.list.Any(x => x.ptyeId == (int)PropertyType.Tree) && a.list.Any(x => x.patternId == textPat.ID)) {
                        var textField = a.list.Find(x => x.patternId == textPat.ID);
                        var itemRows = GetCooDataTableList(a.categoryId, " ID = " + a.itemId, gd);

                        var treePath = itemRows[0].row["treeNode"].ToString() + "." + itemRows[0].ID;
                        treePath = treePath.Trim('.');

                        var sqlTree = string.Format(@" update CyvaVel_{0} set  treeText=@treeText  where 
                     treeNode =@treeNode   ", a.categoryId);
                        DataProvider.ExecuteSql(sqlTree, gd.getConfig("db_conn"),
                            new[] { new SqlParameter("@treeText", textField.value.ToString()), new SqlParameter("@treeNode", treePath) });
                    }
                }

                // The Tree field's value is the server_identity of the new parent, and the item
                // and its subtree are moved under it. Worked example: parent treeNode "1" with ID
                // 4 gives parentPath "1.4" and depth 2. Item 9 with treeNode "2" has path "2.9",
                // so descendants at "2.9" or "2.9.x" are rewritten to start with "1.4.9".
                if (a.list.Any(x => x.ptyeId == (int)PropertyType.Tree) && addPats.Any(x => x.pTypeId == (int)PropertyType.Tree)) {
                    var treePat = addPats.FirstOrDefault(x => x.pTypeId == (int)PropertyType.Tree);
                    var treeField = a.list.Find(x => x.ptyeId == (int)PropertyType.Tree);
                    var parents = GetCooDataTableList(treePat.categoryId, " server_identity= '" + treeField.value.ToString().Replace("'", "''") + "' ", gd);
                    var itemRows = GetCooDataTableList(treePat.categoryId, " ID = " + a.itemId, gd);

                    if (parents.Count > 0 && parents[0].row.Table.Columns.Contains("treeNode")) {
                        var parentPath = parents[0].row["treeNode"].ToString() + "." + parents[0].ID;
                        parentPath = parentPath.Trim('.');

                        var treePath = itemRows[0].row["treeNode"].ToString() + "." + itemRows[0].ID;
                        treePath = treePath.Trim('.');

                        // Dots are escaped so the path matches literally; otherwise "2.9" would
                        // also match "219".
                        var pathPattern = treePath.Replace(".", @"\.");

                        var depth = parentPath.Split('.').Length;

                        var treeText = string.Empty;
                        // The item's new treeText comes from the new parent's row: from the
                        // inherit-marked type-5 column if there is one, else from the first type-5
                        // column.
                        var inheritPattern = addPats.FirstOrDefault(x => x.pTypeId == 5 && !string.IsNullOrWhiteSpace(x.property) && x.property.ToLower().Contains("inherit"));
                        if (inheritPattern != null) {
                            treeText = parents[0].row["c" + inheritPattern.ID].ToString();
                        } else {
                            var valuePattern = addPats.FirstOrDefault(x => x.pTypeId == 5);
                            if (valuePattern != null) {
                                treeText = parents[0].row["c" + valuePattern.ID].ToString();
                            }
                        }

                        var sqlMove = string.Format(@" update CyvaVel_{0} set treeNode = [dbo].[ufn_RegExReplace](treeNode,'^' + @movePattern,@moveTarget,0)  where 
                     treeNode = @movePath or [dbo].[ufn_RegExIsMatch](treeNode,'^' + @movePattern + '\.',1)=1  ",
                            a.categoryId);

                        var treeSql =
                        @"  
                                      {5}
                                    
	                                  update CyvaVel_{0} set treeNode = @parentPath,treeText = @parentTreeText ,depth='{4}' where  ID = {3}
	                                   
                                ";

                        // The subtree move ({5}) runs in the same batch before the item's own row
                        // is set to treeNode = parentPath. The item's old treeNode is not equal to
                        // its path and does not start with it, so the move only touches
                        // descendants.
                        treeSql = string.Format(treeSql, treePat.categoryId, null, null, a.itemId, depth, sqlMove);

                        DataProvider.ExecuteSql(treeSql, gd.getConfig("db_conn"),
                            new[] {
                                new SqlParameter("@movePattern", pathPattern),
                                new SqlParameter("@moveTarget", parentPath + "." + a.itemId),
                                new SqlParameter("@movePath", treePath),
                                new SqlParameter("@parentPath", parentPath),
                                new SqlParameter("@parentTreeText", treeText)
                            });
                    }
                }

                // Collects attachment IDs from type-10 comma lists and type-11 single values, then
                // inserts an AttachmentMap row for each one whose att_identity is not yet mapped.
                if (a.list.Any(x => x.ptyeId == 10 || x.ptyeId == 11)) {
                    // update attachment map table
                    var attachmentIds = new List<int>();
                    foreach (var field in a.list.Where(x => x.ptyeId == 10)) {

                        if (field.value != null && field.value.ToString().IsSplitInt()) {
                            var ids = field.value.ToString().Split(',');
                            foreach (var id in ids) {
                                attachmentIds.Add(Convert.ToInt32(id));
                            }
                        }

                    }

                    foreach (var field in a.list.Where(x => x.ptyeId == 11)) {
                        if (field.value != null && field.value.ToString().IsInt()) {
                            attachmentIds.Add(Convert.ToInt32(field.value));
                        }


                    }





                    // attachments that are already mapped

                    var mappedRows = attachmentIds.Count == 0 ? new DataTable() : DataProvider.GetDataTable(@"select aa.id from Attachment  aa inner join AttachmentMap bb on aa.att_identity = bb.att_identity

where aa.ID   in (" + string.Join(",", attachmentIds) + ")", gd.getConfig("db_conn"));

                    var mappedIds = new List<int>();
                    for (var rowIndex = 0; rowIndex < mappedRows.Rows.Count; rowIndex++) {
                        mappedIds.Add(Convert.ToInt32(mappedRows.Rows[rowIndex][0]));
                    }

                    // Except also removes duplicates, so an ID given twice is mapped once.
                    var unmappedIds = attachmentIds.Except(mappedIds).ToList();



                    foreach (var attachmentId in unmappedIds) {
                        var attachment = DataProvider.GetDataTable(
                            string.Format(@"select top 1 * from Attachment where ID={0} ", attachmentId)

                            , gd.getConfig("db_conn"));

                        // The item's server_identity is read again for each attachment; if the
                        // column is missing or null, Guid.Empty goes into the map row.
                        var itemRows = GetCooDataTableList(a.categoryId, "ID = " + a.itemId, gd);

                        var itemIdentity = Guid.Empty;
                        // An ID with no Attachment row, or an item that cannot be found, is
                        // skipped without a map entry.
                        if (attachment.Rows.Count > 0 && itemRows.Count>0) {
                            if (itemRows[0].row.Table.Columns.Contains("server_identity"))
                                if (itemRows[0].row["server_identity"] != DBNull.Value) {
                                    itemIdentity = new Guid(itemRows[0].row["server_identity"].ToString());
                                }


                            string mapSql = string.Format(@"
						insert into AttachmentMap(itemId,categoryId,companyId,att_identity,server_identity)
						values({0},{1},{2},'{3}','{4}')						
						", a.itemId, a.categoryId, gd.companyId, attachment.Rows[0]["att_identity"].ToString(), itemIdentity);

                            DataProvider.ExecuteNonQuery(
                                                                            mapSql
                                                                            , gd.getConfig("db_conn"));
                        }//end of map
                    }

                }
                // true only means the update path ran for a positive itemId; it does not report
                // how many rows changed.
                return true;
            } // end of if
            return false;

        }


    }
}
