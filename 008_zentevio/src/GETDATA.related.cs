/*
 * Saves the related items nested under an item. Each child and each of its grandchildren is
 * created, updated or queued for removal according to its id. Before that, links to their parents
 * are written into their value lists. The view joins on gd choose which pattern holds each link,
 * keyed by category. Removals are applied as SQL updates that set status to 0 in a table per
 * category: a child's grandchildren right after that child, and the children after all of them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CyvaVel.WcfCommon.DTO;
using System.Text.RegularExpressions;
using MIDALOR.COM.SQLWrap;


namespace zentevio
{
    public partial class GETDATA : ZENTEVIOBase
    {

        protected void related(ListItemValuePair item, GETDATA gd)
        {
            var joins = gd.viewJoins;


            // item is replaced by the result of wrapItem before its server_identity is read as the
            // link value for children and grandchildren.
            item = wrapItem(item, gd);
            if (item.relatedList != null && item.relatedList.Count > 0)
            {
                var removedIds = string.Empty;
                var removedChildren = new List<KeyValuePair<int, int>>();
                foreach (var child in item.relatedList)
                {
                    // Only the first join matching the child's category is used; its baseId names
                    // the pattern that stores the link to the parent item.
                    var itemJoins = joins.Where(t => t.v_categoryId == child.categoryId).ToList();
                    if (itemJoins.Count > 0)
                    {
                        ItemValuePair link = new ItemValuePair()
                        {
                            ptyeId = 23,
                            patternId = itemJoins[0].baseId.Value,
                            value = item.server_identity
                        };
                        // Any existing value under that pattern is dropped before the new link is
                        // added, so the child holds one parent link.
                        child.list = child.list.Where(t => t.patternId != itemJoins[0].baseId.Value).ToList();
                        child.list.Add(link);
                    }
                    // The absolute id is wrapped so negative ids still resolve; childWrap, or the
                    // createItem result, gives the identity that grandchildren link to.
                    var childWrap = wrapId(new IdWrap(Math.Abs(child.itemId), child.server_identity ?? Guid.Empty), child.categoryId, gd);
                    // The sign of itemId selects the action: 0 creates, positive updates, negative
                    // queues removal.
                    if (child.itemId == 0)
                    {
                        childWrap = createItem(child, gd);
                    }
                    else if (child.itemId > 0) UpdateCooItem(child, gd);
                    else
                    {
                        removedIds += "," + Regex.Replace(child.itemId.ToString(), @"\D", "");
                        // The id is kept negative here and made absolute when the SQL is built,
                        // e.g. a child in category 7 with itemId -15 is queued as (7, -15).
                        removedChildren.Add(new KeyValuePair<int, int>(child.categoryId, child.itemId));
                    }
                    removedIds = removedIds.Trim(',');



                    if (child.relatedList != null)
                    {
                        var removedGrandchildren = new List<KeyValuePair<int, int>>();
                        foreach (var grandchild in child.relatedList)
                        {

                            // A grandchild gets up to two links: to the child, under the pattern
                            // joined to the parent item's category, and to the top item, under the
                            // pattern joined to the child's category; if both joins share a
                            // baseId, the second replaces the first.
                            var parentJoins = joins.Where(t => t.v_categoryId == item.categoryId).ToList();
                            if (parentJoins.Count > 0)
                            {
                                ItemValuePair link = new ItemValuePair()
                                {
                                    ptyeId = 23,
                                    patternId = parentJoins[0].baseId.Value,
                                    value = childWrap.SERVER_IDENTITY
                                };
                                grandchild.list = grandchild.list.Where(t => t.patternId != parentJoins[0].baseId.Value).ToList();
                                grandchild.list.Add(link);
                            }

                            var topJoins = joins.Where(t => t.v_categoryId == child.categoryId).ToList();
                            if (topJoins.Count > 0)
                            {
                                ItemValuePair link = new ItemValuePair()
                                {
                                    ptyeId = 23,
                                    patternId = topJoins[0].baseId.Value,
                                    value = item.server_identity
                                };
                                grandchild.list = grandchild.list.Where(t => t.patternId != topJoins[0].baseId.Value).ToList();
                                grandchild.list.Add(link);
                            }

                            var grandchildWrap = wrapId(new IdWrap(grandchild.itemId, grandchild.server_identity ?? Guid.Empty), grandchild.categoryId, gd);
                            // Here creation is chosen by the wrapped ID being 0, not by itemId as
                            // for children.
                            if (grandchildWrap.ID == 0)
                            {
                                grandchildWrap = createItem(grandchild, gd);
                            }
                            else if (grandchild.itemId > 0) UpdateCooItem(grandchild, gd);
                            else
                            {
                                // The id is stored as its absolute value, ready for the IN list.
                                removedGrandchildren.Add(new KeyValuePair<int, int>(grandchild.categoryId, Math.Abs(grandchild.itemId)));
                            }
                        }
                        if (removedGrandchildren.Count > 0)
                        {
                            // Grandchildren may belong to different categories, so the ids are
                            // updated in the table of each one's own category.
                            foreach (var categoryGroup in removedGrandchildren.GroupBy(t => t.Key))
                                DataProvider.ExecuteSql(@"update  [dbo].[CyvaVel_" + categoryGroup.Key + @"]  set [status]=0   where ID in (" + string.Join(",", categoryGroup.Select(t => t.Value)) + ") ", gd.getConfig("db_conn"));
                        }
                    }

                }

                // Children are marked removed only after every child and grandchild has been
                // processed.
                if (removedChildren.Count > 0)
                {
                    var sql = string.Empty;
                    foreach (var removedChild in removedChildren)
                    {
                        // One UPDATE is appended per removed child, e.g. (7, -15) becomes an
                        // update of [dbo].[CyvaVel_7] setting status 0 where ID in (15).
                        sql += @"
                       update  [dbo].[CyvaVel_" + removedChild.Key + @"] set [status]=0    where ID in (" + Math.Abs(removedChild.Value) + @")
                        ";
                    }
                    // All queued child updates run in one ExecuteSql call on the db_conn
                    // connection.
                    DataProvider.ExecuteSql(sql, gd.getConfig("db_conn"));


                }

            }

        }


    }
}
