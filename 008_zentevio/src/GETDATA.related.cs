using System;
using System.Collections.Generic;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using CyvaVel.WcfCommon.DTO;
using System.Text.RegularExpressions;
using CyvaVel.WcfCommon;
using MIDALOR.COM.SQLWrap;


namespace zentevio
{
    public partial class GETDATA : ZENTEVIOBase
    {

        /// <summary>
        /// Saves the related records of item one level deep, and their related records one level
        /// further, linking each to its parent through join fields found in gd.viewJoins.
        /// </summary>
        protected void related(ListItemValuePair item, GETDATA gd)
        {
            var vj = gd.viewJoins;


            item = wrapItem(item, gd);
            if (item.relatedList != null && item.relatedList.Count > 0)
            {
                var reData = string.Empty;
                var vals = new List<KeyValuePair<int, int>>();
                foreach (var it in item.relatedList)
                {
                    var vj2 = vj.Where(t => t.v_categoryId == it.categoryId).ToList();
                    if (vj2.Count > 0)
                    {
                        ItemValuePair itv = new ItemValuePair()
                        {
                            ptyeId = 23,
                            patternId = vj2[0].baseId.Value,
                            value = item.server_identity
                        };
                        // Any join field already present for this pattern is dropped first, so the
                        // record carries exactly one link to the parent.
                        it.list = it.list.Where(t => t.patternId != vj2[0].baseId.Value).ToList();
                        it.list.Add(itv);
                    }
                    // The wrap is built from the absolute id, so a record marked for removal with
                    // a negative id still resolves to its stored row.
                    var rWrap = wrapId(new IdWrap(Math.Abs(it.itemId), it.server_identity ?? Guid.Empty), it.categoryId, gd);
                    // The sign of itemId picks the action: zero creates, positive updates,
                    // negative marks the row inactive.
                    if (it.itemId == 0)
                    {
                        rWrap = createItem(it, gd);
                    }
                    else if (it.itemId > 0) UpdateCooItem(it, gd);
                    else
                    {
                        // Stripping non-digits removes the minus sign, so -42 becomes "42" in the
                        // id list.
                        reData += "," + Regex.Replace(it.itemId.ToString(), @"\D", "");
                        vals.Add(new KeyValuePair<int, int>(it.categoryId, it.itemId));
                    }
                    reData = reData.Trim(',');



                    if (it.relatedList != null)
                    {
                        var reData1 = new List<KeyValuePair<int, int>>();
                        foreach (var it2 in it.relatedList)
                        {

                            // A grandchild gets two links: one to its direct parent, using the
                            // identity returned by wrapId or createItem, and one to the top item.
                            var vj3 = vj.Where(t => t.v_categoryId == item.categoryId).ToList();
                            if (vj3.Count > 0)
                            {
                                ItemValuePair itv = new ItemValuePair()
                                {
                                    ptyeId = 23,
                                    patternId = vj3[0].baseId.Value,
                                    value = rWrap.SERVER_IDENTITY
                                };
                                it2.list = it2.list.Where(t => t.patternId != vj3[0].baseId.Value).ToList();
                                it2.list.Add(itv);
                            }

                            var vj4 = vj.Where(t => t.v_categoryId == it.categoryId).ToList();
                            if (vj4.Count > 0)
                            {
                                ItemValuePair itv = new ItemValuePair()
                                {
                                    ptyeId = 23,
                                    patternId = vj4[0].baseId.Value,
                                    value = item.server_identity
                                };
                                it2.list = it2.list.Where(t => t.patternId != vj4[0].baseId.Value).ToList();
                                it2.list.Add(itv);
                            }

                            var rWrap2 = wrapId(new IdWrap(it2.itemId, it2.server_identity ?? Guid.Empty), it2.categoryId, gd);
                            // Here creation depends on the resolved wrap id, not on itemId being
                            // zero as it does for direct children.
                            if (rWrap2.ID == 0)
                            {
                                rWrap2 = createItem(it2, gd);
                            }
                            else if (it2.itemId > 0) UpdateCooItem(it2, gd);
                            else
                            {
                                reData1.Add(new KeyValuePair<int, int>(it2.categoryId, Math.Abs(it2.itemId)));
                            }
                        }
                        if (reData1.Count > 0)
                        {
                            // Grandchildren may belong to different categories, so the ids are
                            // updated in the table of each one's own category.
                            foreach (var g in reData1.GroupBy(t => t.Key))
                                DataProvider.ExecuteSql(@"update  [dbo].[CyvaVel_" + g.Key + @"]  set [status]=0   where ID in (" + string.Join(",", g.Select(t => t.Value)) + ") ", gd.getConfig("db_conn"));
                            var vals2 = new List<KeyValuePair<int, int>>();
                            vals2 = reData1.Select(t => new KeyValuePair<int, int>(t.Key, t.Value)).ToList();
                        }
                    }

                }

                // Removals of direct children are deferred until the loop ends and sent as one
                // batch, one update per record because categories may differ.
                if (vals.Count > 0)
                {
                    var sql = string.Empty;
                    foreach (var v in vals)
                    {
                        sql += @"
                       update  [dbo].[CyvaVel_" + v.Key + @"] set [status]=0    where ID in (" + Math.Abs(v.Value) + @")
                        ";
                    }
                    DataProvider.ExecuteSql(sql, gd.getConfig("db_conn"));
                    var vals2 = new List<KeyValuePair<int, int>>();
                    vals2 = vals.Select(c => new KeyValuePair<int, int>(c.Key, c.Value)).ToList();


                }

            }

        }


    }
}
