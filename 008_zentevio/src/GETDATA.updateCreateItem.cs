/*
 * Applies a batch of client edits to the CyvaVel_{categoryId} item tables and returns the ID of
 * the last top-level record it handled. The sign of each record's itemId picks the action: zero
 * creates the item, a positive value updates it, and a negative value marks it for a soft delete
 * that sets status to 0. For created or updated records, up to two levels of relatedList children
 * are routed the same way, and each child gets a type-23 link entry pointing at its parent's
 * server identity. The join definitions in gd.viewJoins decide which parent each child is linked
 * to. Every action is also recorded in changes and logs with a code string ("1,3,5" create,
 * "2,3,5" update, "4,5" removal) and, for updates and removals, the row as it was before the
 * change.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace zentevio
{
    using MIDALOR.COM.SQLWrap;
    public partial class GETDATA : ZENTEVIOBase
    {
            /// <summary>
            /// Walks the records in order and mutates them in place: it rewrites list,
            /// server_identity and itemId on records and children. An empty list returns 0, and any
            /// exception is logged and also returns 0. Children are only visited under records with
            /// itemId of zero or above. A negative record's own relatedList is not walked here;
            /// that record is handed to related instead.
            /// </summary>
            public int updateCreateItem(List<CyvaVel.WcfCommon.DTO.ListItemValuePair> list, GETDATA gd)
            {
                // Join rows that link a category to a parent. A child matched on viewId is linked
                // to the top-level record, and a sub-child matched on productId is linked to its
                // related item.
                List<CyvaVel.WcfCommon.DTO.CooViewJoinDTO> viewJoins = gd.viewJoins;
                // Collects the digits of each removed top-level ID. Afterwards it is only tested
                // for being non-empty, to decide whether the removal batch runs.
                string removedIds = string.Empty;
                List<CyvaVel.WcfCommon.DTO.CooItemPatternDTO> pats = gd.pats;
                // Overwritten for every record, so the return value reflects only the last record
                // in the list. For example, records with itemId 0 (created as 101), then 5, then
                // -9 return 9.
                int lastItemId = 0;
                // Each removed top-level record is stored by reference together with that record's
                // parent-block patterns. The later sign flip on itemId is therefore visible when
                // the removal SQL is built.
                List<KeyValuePair<CyvaVel.WcfCommon.DTO.ListItemValuePair, List<CyvaVel.WcfCommon.DTO.CooItemPatternDTO>>> removedItems = new List<KeyValuePair<CyvaVel.WcfCommon.DTO.ListItemValuePair, List<CyvaVel.WcfCommon.DTO.CooItemPatternDTO>>>();
                List<KeyValuePair<string, CyvaVel.WcfCommon.DTO.ListItemValuePair>> changes = new List<KeyValuePair<string, CyvaVel.WcfCommon.DTO.ListItemValuePair>>();

                // Seed array whose single entry is constructed with "0" as its first argument.
                en<string, CyvaVel.WcfCommon.DTO.ListItemValuePair, System.Data.DataTable>[] logSeed = new en<string, CyvaVel.WcfCommon.DTO.ListItemValuePair, DataTable>[] {
                     new en<string,CyvaVel.WcfCommon.DTO.ListItemValuePair, DataTable>("0",new  CyvaVel.WcfCommon.DTO.ListItemValuePair(),new DataTable())
                };
                // Filtering out types equal to "0" drops the seed entry, so logs starts empty and
                // with the same element type used by every later Add.
                List<en<string, CyvaVel.WcfCommon.DTO.ListItemValuePair, DataTable>> logs = logSeed.Where(x => x.types != "0").ToList();
                try
                {
                    // Records are handled one at a time. A create or update issued for an earlier
                    // record is not undone if a later record throws.
                    foreach (var record in list)
                    {
                        // Strips any Id-type property entries before the record is written, so its
                        // identity comes only from itemId and server_identity.
                        record.list = record.list.Where(x => x.ptyeId != (int)PropertyType.Id).ToList();
                        // Recomputed for every record from the same pats. It is only kept when the
                        // record is a removal.
                        List<CyvaVel.WcfCommon.DTO.CooItemPatternDTO> parentBlockPats = pats.Where(x => x.parentblook).ToList();

                        // Set before branching. The update path later uses this value as the
                        // parent identity written into children's type-23 links.
                        record.server_identity = wrapItemIdentity(record, gd);

                        // Create path. The children below are written after the parent exists, so
                        // the link value can use the parent's new SERVER_IDENTITY.
                        if (record.itemId == 0)
                        {
                            //这是创建的
                            CyvaVel.WcfCommon.DTO.IdWrap createdId = createItem(record, gd);
                            // Stored back so that later steps and callers holding this record see
                            // the database ID instead of 0.
                            record.itemId = createdId.ID;
                            changes.Add(new KeyValuePair<string, CyvaVel.WcfCommon.DTO.ListItemValuePair>("1,3,5", record));
                            logs.Add(new en<string, CyvaVel.WcfCommon.DTO.ListItemValuePair, DataTable>("1,3,5", record, new DataTable()));
                            // A created record's new ID becomes the candidate return value.
                            lastItemId = createdId.ID;

                            // Children are handled only when the list is present and non-empty.
                            // Removal of children is deferred to one batch after the loop.
                            if (record.relatedList != null && record.relatedList.Count > 0)
                            {
                                // Pairs of (categoryId, positive ID) for related items to soft
                                // delete, kept in the same order as removedRelated.
                                List<KeyValuePair<int, int>> removedKeys = new List<KeyValuePair<int, int>>();
                                List<CyvaVel.WcfCommon.DTO.ListItemValuePair> removedRelated = new List<CyvaVel.WcfCommon.DTO.ListItemValuePair>();
                                foreach (var relatedItem in record.relatedList)
                                {
                                    // A related item whose category appears as a join's viewId is
                                    // linked to the created top-level record. Only the first
                                    // matching join's baseId is used.
                                    var viewLinks = viewJoins.Where(x => x.viewId == relatedItem.categoryId).ToList();
                                    if (viewLinks.Count > 0)
                                    {
                                        CyvaVel.WcfCommon.DTO.ItemValuePair parentLink = new CyvaVel.WcfCommon.DTO.ItemValuePair();
                                        // Property type 23 marks the parent-link entry. baseId
                                        // must have a value here, or the Value read throws and the
                                        // whole batch falls into the catch.
                                        parentLink.ptyeId = 23;
                                        parentLink.patternId = viewLinks[0].baseId.Value;
                                        parentLink.value = createdId.SERVER_IDENTITY;
                                        // Any existing type-23 entries are removed first, so the
                                        // item carries exactly one parent link after the Add.
                                        relatedItem.list = relatedItem.list.Where(p => p.ptyeId != 23).ToList();
                                        relatedItem.list.Add(parentLink);
                                    }

                                    // Resolves the related item's IDs through wrapId. A missing
                                    // server_identity is passed as Guid.Empty. For items that are
                                    // then created, this result is replaced by createItem's.
                                    CyvaVel.WcfCommon.DTO.IdWrap idWrap = wrapId(new CyvaVel.WcfCommon.DTO.IdWrap(relatedItem.itemId, relatedItem.server_identity ?? Guid.Empty), relatedItem.categoryId, gd);
                                    // The related item's own itemId sign picks the action, the
                                    // same way it does for top-level records.
                                    if (relatedItem.itemId == 0) {

                                        // idWrap now holds the new item's identity, which the
                                        // sub-items below use for their product link.
                                        idWrap = createItem(relatedItem, gd);
                                        relatedItem.itemId = idWrap.ID;

                                        changes.Add(new KeyValuePair<string, CyvaVel.WcfCommon.DTO.ListItemValuePair>("1,3,5", relatedItem));
                                        logs.Add(new en<string, CyvaVel.WcfCommon.DTO.ListItemValuePair, DataTable>("1,3,5", relatedItem, new DataTable()));
                                    }
                                    else if (relatedItem.itemId > 0) {

                                        // The row is read before UpdateCooItem runs, so the log
                                        // entry holds the values from before the update.
                                        DataTable row = getRow(relatedItem.categoryId, relatedItem.itemId, gd);
                                        logs.Add(new en<string, CyvaVel.WcfCommon.DTO.ListItemValuePair, DataTable>("2,3,5", relatedItem, row));

                                        UpdateCooItem(relatedItem, gd);
                                        changes.Add(new KeyValuePair<string, CyvaVel.WcfCommon.DTO.ListItemValuePair>("2,3,5", relatedItem));
                                    }
                                    else
                                    {
                                        // A negative itemId is negated to get the real row ID. For
                                        // example, itemId -7 in category 12 is stored as (12, 7).
                                        removedKeys.Add(new KeyValuePair<int, int>(relatedItem.categoryId, -relatedItem.itemId));
                                        removedRelated.Add(relatedItem);
                                    }

                                    // Sub-items are visited even when their related item was just
                                    // queued for removal, because this test ignores which branch
                                    // ran above.
                                    if (relatedItem.relatedList != null)
                                    {
                                        List<KeyValuePair<int, int>> removedSubKeys = new List<KeyValuePair<int, int>>();
                                        List<CyvaVel.WcfCommon.DTO.ListItemValuePair> removedSub = new List<CyvaVel.WcfCommon.DTO.ListItemValuePair>();
                                        foreach (var subRelatedItem in relatedItem.relatedList)
                                        {
                                            // A sub-item matched by productId is linked to its
                                            // related item's identity, which is idWrap from this
                                            // iteration.
                                            var subProductLinks = viewJoins.Where(x => x.productId == subRelatedItem.categoryId).ToList();
                                            if (subProductLinks.Count > 0)
                                            {
                                                CyvaVel.WcfCommon.DTO.ItemValuePair parentLink = new CyvaVel.WcfCommon.DTO.ItemValuePair();
                                                parentLink.ptyeId = 23;
                                                parentLink.patternId = subProductLinks[0].baseId.Value;
                                                parentLink.value = idWrap.SERVER_IDENTITY;
                                                subRelatedItem.list = subRelatedItem.list.Where(p => p.ptyeId != 23).ToList();
                                                subRelatedItem.list.Add(parentLink);
                                            }
                                            // A sub-item matched by viewId is linked to the
                                            // top-level record. When both joins match, this block
                                            // runs second, removes the product link and leaves
                                            // only the view link.
                                            var subViewLinks = viewJoins.Where(x => x.viewId == subRelatedItem.categoryId).ToList();
                                            if (subViewLinks.Count > 0)
                                            {
                                                CyvaVel.WcfCommon.DTO.ItemValuePair parentLink = new CyvaVel.WcfCommon.DTO.ItemValuePair();
                                                parentLink.ptyeId = 23;
                                                parentLink.patternId = subViewLinks[0].baseId.Value;
                                                parentLink.value = createdId.SERVER_IDENTITY;
                                                subRelatedItem.list = subRelatedItem.list.Where(p => p.ptyeId != 23).ToList();
                                                subRelatedItem.list.Add(parentLink);
                                            }
                                            // Unlike the related-item branch, the decision to
                                            // create a sub-item comes from the ID that wrapId
                                            // returns, not from the sub-item's own itemId.
                                            CyvaVel.WcfCommon.DTO.IdWrap subIdWrap = wrapId(new CyvaVel.WcfCommon.DTO.IdWrap(subRelatedItem.itemId, subRelatedItem.server_identity ?? Guid.Empty), subRelatedItem.categoryId, gd);
                                            // A sub-item is created whenever wrapId reports ID 0,
                                            // which can include a sub-item whose itemId was
                                            // negative.
                                            if (subIdWrap.ID == 0) {
                                                subIdWrap = createItem(subRelatedItem, gd);
                                                subRelatedItem.itemId = subIdWrap.ID;
                                                changes.Add(new KeyValuePair<string, CyvaVel.WcfCommon.DTO.ListItemValuePair>("1,3,5", subRelatedItem));
                                                logs.Add(new en<string, CyvaVel.WcfCommon.DTO.ListItemValuePair, DataTable>("1,3,5", subRelatedItem, new DataTable()));
                                            }
                                            else if (subRelatedItem.itemId > 0) {
                                                DataTable subRow = getRow(subRelatedItem.categoryId, subRelatedItem.itemId, gd);
                                                logs.Add(new en<string, CyvaVel.WcfCommon.DTO.ListItemValuePair, DataTable>("2,3,5", subRelatedItem, subRow));

                                                UpdateCooItem(subRelatedItem, gd);
                                                changes.Add(new KeyValuePair<string, CyvaVel.WcfCommon.DTO.ListItemValuePair>("2,3,5", subRelatedItem));
                                            }
                                            else
                                            {
                                                // Sub-item removals are collected here and executed
                                                // once per related item, right after its sub-items
                                                // have been walked.
                                                removedSubKeys.Add(new KeyValuePair<int, int>(subRelatedItem.categoryId, -subRelatedItem.itemId));
                                                removedSub.Add(subRelatedItem);
                                            }
                                        }
                                        // The SQL batch is only sent when at least one sub-item
                                        // was marked for removal.
                                        if (removedSubKeys.Count > 0)
                                        {
                                            string removeSql = "";
                                            foreach (var key in removedSubKeys)
                                            {
                                                // Each key adds a select of the row followed by an
                                                // update setting status to 0. The category number
                                                // becomes part of the table name and the ID goes
                                                // into the IN list.
                                                removeSql += string.Format(@"
                                            select * from [dbo].[CyvaVel_{0}]   where ID in ({1}) 
                                            update   [dbo].[CyvaVel_{0}] set [status]=0   where ID in ({1}) ", key.Key, key.Value);
                                            }
                                            // The batch runs on the connection string from gd's
                                            // db_conn setting. The selects are meant to capture
                                            // the rows before their status changes.
                                            DataSet removedRows = DataProvider.GetDataSet(removeSql, gd.getConfig("db_conn"));
                                            // Tables[i] is taken as the snapshot for
                                            // removedSub[i]. This relies on one result table per
                                            // select, returned in the same order the keys were
                                            // added.
                                            for (int i = 0; i < removedSub.Count; i++)
                                            {
                                                changes.Add(new KeyValuePair<string, CyvaVel.WcfCommon.DTO.ListItemValuePair>("4,5", removedSub[i]));
                                                logs.Add(new en<string, CyvaVel.WcfCommon.DTO.ListItemValuePair, DataTable>("4,5", removedSub[i], removedRows.Tables[i]));
                                            }
                                        }
                                    }
                                }
                                // Related-item removals run only after every related item and its
                                // sub-items have been processed.
                                if (removedKeys.Count > 0)
                                {
                                    string removeSql = string.Empty;
                                    foreach (var key in removedKeys)
                                    {
                                        removeSql += string.Format(@"
                                     select * from  [dbo].[CyvaVel_{0}]    where ID in ({1})    
                                     update [dbo].[CyvaVel_{0}] set [status]=0   where ID in ({1})", key.Key, key.Value);
                                    }
                                    // The same select-then-update batch as above, using
                                    // removedRelated's order to pair rows with result tables.
                                    DataSet removedRows = DataProvider.GetDataSet(removeSql, gd.getConfig("db_conn"));
                                    for (int i = 0; i < removedRelated.Count; i++)
                                    {
                                        changes.Add(new KeyValuePair<string, CyvaVel.WcfCommon.DTO.ListItemValuePair>("4,5", removedRelated[i]));
                                        logs.Add(new en<string, CyvaVel.WcfCommon.DTO.ListItemValuePair, DataTable>("4,5", removedRelated[i], removedRows.Tables[i]));
                                    }
                                }
                            }
                        }
                        else if (record.itemId > 0)
                        {
                            //这是修改的
                            lastItemId = record.itemId;
                            // Update path: the current row is fetched before the update so the log
                            // keeps its previous values.
                            System.Data.DataTable row = getRow(record.categoryId, record.itemId, gd);
                            logs.Add(new en<string, CyvaVel.WcfCommon.DTO.ListItemValuePair, DataTable>("2,3,5", record, row));
                            // The record itself is updated before its children, whose links use
                            // the record's server_identity set earlier.
                            UpdateCooItem(record, gd);
                            changes.Add(new KeyValuePair<string, CyvaVel.WcfCommon.DTO.ListItemValuePair>("2,3,5", record));

                            // The children are handled the same way as on the create path, except
                            // that view links take their value from record.server_identity instead
                            // of a new creation result.
                            if (record.relatedList != null && record.relatedList.Count > 0)
                            {
                                List<KeyValuePair<int, int>> removedKeys = new List<KeyValuePair<int, int>>();
                                List<CyvaVel.WcfCommon.DTO.ListItemValuePair> removedRelated = new List<CyvaVel.WcfCommon.DTO.ListItemValuePair>();
                                foreach (var relatedItem in record.relatedList)
                                {
                                    var viewLinks = viewJoins.Where(x => x.viewId == relatedItem.categoryId).ToList();
                                    if (viewLinks.Count > 0)
                                    {
                                        CyvaVel.WcfCommon.DTO.ItemValuePair parentLink = new CyvaVel.WcfCommon.DTO.ItemValuePair();
                                        parentLink.ptyeId = 23;
                                        parentLink.patternId = viewLinks[0].baseId.Value;
                                        // The parent link value is the identity resolved by
                                        // wrapItemIdentity for this existing record.
                                        parentLink.value = record.server_identity;
                                        relatedItem.list = relatedItem.list.Where(p => p.ptyeId != 23).ToList();
                                        relatedItem.list.Add(parentLink);
                                    }
                                    // idWrap is taken from wrapId for existing items, or from
                                    // createItem when the related item is new. Its SERVER_IDENTITY
                                    // becomes the product link value for the sub-items.
                                    CyvaVel.WcfCommon.DTO.IdWrap idWrap = wrapId(new CyvaVel.WcfCommon.DTO.IdWrap(relatedItem.itemId, relatedItem.server_identity ?? Guid.Empty), relatedItem.categoryId, gd);
                                    if (relatedItem.itemId == 0)
                                    {

                                        idWrap = createItem(relatedItem, gd);
                                        relatedItem.itemId = idWrap.ID;

                                        changes.Add(new KeyValuePair<string, CyvaVel.WcfCommon.DTO.ListItemValuePair>("1,3,5", relatedItem));
                                        logs.Add(new en<string, CyvaVel.WcfCommon.DTO.ListItemValuePair, DataTable>("1,3,5", relatedItem, new DataTable()));
                                    }
                                    else if (relatedItem.itemId > 0) {

                                        System.Data.DataTable relatedRow = getRow(relatedItem.categoryId, relatedItem.itemId, gd);
                                        logs.Add(new en<string, CyvaVel.WcfCommon.DTO.ListItemValuePair, DataTable>("2,3,5", relatedItem, relatedRow));

                                        UpdateCooItem(relatedItem, gd);
                                        changes.Add(new KeyValuePair<string, CyvaVel.WcfCommon.DTO.ListItemValuePair>("2,3,5", relatedItem));
                                    }
                                    else
                                    {
                                        removedKeys.Add(new KeyValuePair<int, int>(relatedItem.categoryId, -relatedItem.itemId));
                                        removedRelated.Add(relatedItem);
                                    }
                                    if (relatedItem.relatedList != null)
                                    {
                                        List<KeyValuePair<int, int>> removedSubKeys = new List<KeyValuePair<int, int>>();
                                        List<CyvaVel.WcfCommon.DTO.ListItemValuePair> removedSub = new List<CyvaVel.WcfCommon.DTO.ListItemValuePair>();
                                        foreach (var subRelatedItem in relatedItem.relatedList)
                                        {
                                            // Product joins link a sub-item to its related item.
                                            // View joins, checked next, override that link with
                                            // one to the top-level record.
                                            var subProductLinks = viewJoins.Where(x => x.productId == subRelatedItem.categoryId).ToList();
                                            if (subProductLinks.Count > 0)
                                            {
                                                CyvaVel.WcfCommon.DTO.ItemValuePair parentLink = new CyvaVel.WcfCommon.DTO.ItemValuePair();
                                                parentLink.ptyeId = 23;
                                                parentLink.patternId = subProductLinks[0].baseId.Value;
                                                parentLink.value = idWrap.SERVER_IDENTITY;
                                                subRelatedItem.list = subRelatedItem.list.Where(p => p.ptyeId != 23).ToList();
                                                subRelatedItem.list.Add(parentLink);
                                            }
                                            var subViewLinks = viewJoins.Where(x => x.viewId == subRelatedItem.categoryId).ToList();
                                            if (subViewLinks.Count > 0)
                                            {
                                                CyvaVel.WcfCommon.DTO.ItemValuePair parentLink = new CyvaVel.WcfCommon.DTO.ItemValuePair();
                                                parentLink.ptyeId = 23;
                                                parentLink.patternId = subViewLinks[0].baseId.Value;
                                                parentLink.value = record.server_identity;
                                                subRelatedItem.list = subRelatedItem.list.Where(p => p.ptyeId != 23).ToList();
                                                subRelatedItem.list.Add(parentLink);
                                            }
                                            // As on the create path, sub-item creation is decided
                                            // by the ID wrapId returns.
                                            CyvaVel.WcfCommon.DTO.IdWrap subIdWrap = wrapId(new CyvaVel.WcfCommon.DTO.IdWrap(subRelatedItem.itemId, subRelatedItem.server_identity ?? Guid.Empty), subRelatedItem.categoryId, gd);
                                            if (subIdWrap.ID == 0) {
                                                subIdWrap = createItem(subRelatedItem, gd);
                                                subRelatedItem.itemId = subIdWrap.ID;
                                                changes.Add(new KeyValuePair<string, CyvaVel.WcfCommon.DTO.ListItemValuePair>("1,3,5", subRelatedItem));
                                                logs.Add(new en<string, CyvaVel.WcfCommon.DTO.ListItemValuePair, DataTable>("1,3,5", subRelatedItem, new DataTable()));
                                            }
                                            else if (subRelatedItem.itemId > 0) {
                                                DataTable subRow = getRow(subRelatedItem.categoryId, subRelatedItem.itemId, gd);
                                                logs.Add(new en<string, CyvaVel.WcfCommon.DTO.ListItemValuePair, DataTable>("2,3,5", subRelatedItem, subRow));

                                                UpdateCooItem(subRelatedItem, gd);
                                                changes.Add(new KeyValuePair<string, CyvaVel.WcfCommon.DTO.ListItemValuePair>("2,3,5", subRelatedItem));
                                            }
                                            else
                                            {
                                                removedSubKeys.Add(new KeyValuePair<int, int>(subRelatedItem.categoryId, -subRelatedItem.itemId));
                                                removedSub.Add(subRelatedItem);
                                            }
                                        }
                                        // Runs once per related item, so a record with several
                                        // related items can issue several removal batches.
                                        if (removedSubKeys.Count > 0)
                                        {
                                            string removeSql = "";
                                            foreach (var key in removedSubKeys)
                                            {
                                                removeSql += string.Format(@" 
                                            select *  from  [dbo].[CyvaVel_{0}]    where ID in ({1}) 
                                            update  [dbo].[CyvaVel_{0}] set [status]=0   where ID in ({1}) ", key.Key, key.Value);
                                            }
                                            // Result tables are read by position, so the order of
                                            // removedSubKeys and removedSub must match.
                                            DataSet removedRows = DataProvider.GetDataSet(removeSql, gd.getConfig("db_conn"));
                                            for (int i = 0; i < removedSub.Count; i++)
                                            {
                                                changes.Add(new KeyValuePair<string, CyvaVel.WcfCommon.DTO.ListItemValuePair>("4,5", removedSub[i]));
                                                logs.Add(new en<string, CyvaVel.WcfCommon.DTO.ListItemValuePair, DataTable>("4,5", removedSub[i], removedRows.Tables[i]));
                                            }
                                        }
                                    }
                                }
                                // Removes the related items queued during this record's loop, one
                                // select and update pair per key.
                                if (removedKeys.Count > 0)
                                {
                                    string removeSql = "";
                                    foreach (var key in removedKeys)
                                    {
                                        removeSql += string.Format(@" 
                                         select  *  from  [dbo].[CyvaVel_{0}]    where ID in ({1})  
                                         update [dbo].[CyvaVel_{0}] set [status]=0   where ID in ({1}) ", key.Key, key.Value);
                                    }
                                    DataSet removedRows = DataProvider.GetDataSet(removeSql, gd.getConfig("db_conn"));
                                    for (int i = 0; i < removedRelated.Count; i++)
                                    {
                                        changes.Add(new KeyValuePair<string, CyvaVel.WcfCommon.DTO.ListItemValuePair>("4,5", removedRelated[i]));
                                        logs.Add(new en<string, CyvaVel.WcfCommon.DTO.ListItemValuePair, DataTable>("4,5", removedRelated[i], removedRows.Tables[i]));
                                    }
                                }
                            }
                        }
                        else if (record.itemId < 0)
                        {
                            // The record is queued together with the parent-block patterns
                            // computed for it. The actual status update happens after the loop
                            // over all records.
                            removedItems.Add(new KeyValuePair<CyvaVel.WcfCommon.DTO.ListItemValuePair, List<CyvaVel.WcfCommon.DTO.CooItemPatternDTO>>(record, parentBlockPats));
                            // The candidate return value for a removal is the positive row ID. For
                            // example, itemId -42 returns 42 when it is the last record.
                            lastItemId = -record.itemId;
                            // Removing every non-digit from the negative number drops the minus
                            // sign, so -42 appends ",42".
                            removedIds = removedIds + "," + Regex.Replace((record.itemId).ToString(), @"\D", "");
                            // The sign is flipped in place so the removal SQL and related both see
                            // the real positive ID.
                            record.itemId = -record.itemId;
                            // Called after the flip, so it receives the record with its positive
                            // itemId.
                            related(record, gd);
                        }
                    }
                    // True whenever at least one top-level record had a negative itemId, since
                    // each one appended a comma and digits.
                    if (!string.IsNullOrWhiteSpace(removedIds))
                    {
                        string removeSql = string.Empty;
                        foreach (var item in removedItems) {
                            // Each removed record adds a select and then an update by exact ID on
                            // its category's table, all sent in one batch.
                            removeSql += string.Format(@"
                        select  *  from  [dbo].[CyvaVel_{0}]  where ID = {1} 
                        update  [dbo].[CyvaVel_{0}] set status=0  where ID = {1} 
                        ", item.Key.categoryId, item.Key.itemId);
                        }
                        // The batch's result tables are expected in the same order as
                        // removedItems, one table for each select.
                        DataSet removedRows = DataProvider.GetDataSet(removeSql, gd.getConfig("db_conn"));
                        List<KeyValuePair<int, int>> removedKeys = new List<KeyValuePair<int, int>>();
                        foreach (var removed in removedItems)
                        {
                            removedKeys.Add(new KeyValuePair<int, int>(removed.Key.categoryId, removed.Key.itemId));
                        }
                        int tableIndex = 0;
                        // tableIndex moves in step with i, so each removed record is paired with
                        // the table from its own select.
                        for (int i = 0; i < removedItems.Count; i++)
                        {
                            changes.Add(new KeyValuePair<string, CyvaVel.WcfCommon.DTO.ListItemValuePair>("4,5", removedItems[i].Key));
                            logs.Add(new en<string, CyvaVel.WcfCommon.DTO.ListItemValuePair, DataTable>("4,5", removedItems[i].Key, removedRows.Tables[tableIndex]));
                            tableIndex++;
                        }
                    }
                    // Reached only when every record succeeded. An empty list returns the initial
                    // 0.
                    return lastItemId;
                }
                catch (Exception ex)
                {
                    // The exception's message and source are logged. The method then returns 0,
                    // the same value as for an empty list.
                    tool.LOG(ex.Message + ex.Source);
                }
                return 0;
            }

    }
}
