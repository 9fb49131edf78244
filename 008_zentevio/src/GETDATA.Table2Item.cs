/*
 * Loads rows from per-category CyvaVel_ tables and turns them into ListItemValuePair objects with
 * one typed ItemValuePair for each column definition in pats whose categoryId matches. mergeColumn
 * copies one column from another category's query into an existing DataTable, pairing rows by
 * server_identity. EntireSubList fills an item's relatedList with child rows that reference the
 * item through a c-column. Table2Item maps the first row of a given table, and Row2Item first
 * queries the row by ID and then applies the same mapping. The sign of an item id carries meaning:
 * in EntireSubList a negative parent id keeps only children with a positive status, and children
 * get the parent's sign.
 */
using CyvaVel.WcfCommon.DTO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using MIDALOR.COM.SQLWrap;
namespace zentevio
{
    /// <summary>
    /// Helpers that load records of dynamically defined CyvaVel_ tables and map their "c" columns
    /// to typed field values.
    /// </summary>
    public partial class GETDATA : ZENTEVIOBase
    {
        /// <summary>
        /// Joins every source server_identity into a comma-separated list and appends a NOT_IN
        /// condition on identityColumn to lsc, so the caller's list is changed. It then calls
        /// GetTable2 and copies "c" + extColumn from the matching result row into a new "__c" +
        /// extColumn column. For example, extColumn 7 fills "__c7" from "c7". Rows with no match
        /// keep DBNull in the new column.
        /// </summary>
        public DataTable mergeColumn(GETDATA gd, DataTable sourceDt, int? extCategoryId, List<SearchCondition> lsc, int? extColumn, int? identityColumn)
        {

            var identities = new List<string>();
            foreach (DataRow dr in sourceDt.Rows)
            {
                identities.Add(dr["server_identity"].ToString());
            }
            lsc.Add(new SearchCondition(identityColumn.Value, string.Join(",", identities), (int)CreateTableTypeEnum.CYVAVEL_TABLE_MAJOR,
                    (int)WhereConditionTypeEnum.CYVAVEL_NOT_IN, null, extCategoryId));
            // Distinct category ids of all conditions, including the one just added;
            // categoryId.Value throws if any condition has none.
            var subIds = string.Join(",", (from sc in lsc select sc.categoryId.Value).Distinct());
            var result = new ZENTEVIOTable();
            // This result replaces the empty table created on the line above.
            result = gd.GetTable2(subIds, extCategoryId, lsc, 1, 1000);
            // The column is added after the query, as a string column; adding it when it already
            // exists throws DuplicateNameException.
            sourceDt.Columns.Add("__c" + extColumn);
            foreach (DataRow dr in sourceDt.Rows)
            {
                if (result.dt != null)
                {
                    // Linear scan of the result for each source row.
                    var match = result.dt.AsEnumerable().FirstOrDefault(x => (string)dr["server_identity"] == (string)x["server_identity"]);
                    if (match != null)
                    {
                        dr["__c" + extColumn] = match["c" + extColumn].ToString();
                    }
                }
            }
            return sourceDt;
        }
        /// <summary>
        /// Does nothing unless item belongs to categoryId. The query selects child rows of
        /// CyvaVel_{subCategoryId} whose c{baseId} holds the server_identity of the parent row
        /// whose ID is |item.itemId|. Children not yet in relatedList are added with the parent's
        /// sign, so -5 with child 12 gives -12. Entries that already exist only get their
        /// server_identity refreshed.
        /// </summary>
        public void EntireSubList(int? categoryId, int? subCategoryId, int? baseId, ref ListItemValuePair item)
        {
            if (item.categoryId != categoryId) return;
            var dt = DataProvider.GetDataTable(string.Format(@"
		select  aa.ID ,aa.server_identity, aa.status as astatus, bb.status as bstatus from CyvaVel_{0}  aa
								left join CyvaVel_{1}  bb on aa.c{2} = bb.server_identity
								where bb.ID = {3}   	", subCategoryId, categoryId, baseId, Math.Abs(item.itemId)), getConfig("db_conn"));
            // Both status columns are read as non-nullable int, so both must hold a value.
            List<al<int?, Guid?, int, int>> list = dt.AsEnumerable().Select(c => new al<int?, Guid?, int,int>(c.Field<int?>("ID"), c.Field<Guid?>("server_identity"), c.Field<int>("astatus"),c.Field<int>("bstatus"))).ToList();
            // A negative parent id always keeps only active children (astatus > 0).
            if (item.itemId < 0)
            {
                list = list.Where(x => x.astatus > 0).ToList(); 
            }
            else
            {
                if (list.Count > 0 )
                {
                    // Every row is filtered by the same bb.ID, so the first row's bstatus is the
                    // parent's status; children are filtered only when it is positive.
                    var status = list[0].bstatus;
                    if ( status > 0)
                    {
                        list = list.Where(x => x.astatus > 0).ToList(); 
                    }
                }
            }
            foreach (var child in list)
            {
                // Compared by absolute id, so an existing entry matches whatever its sign.
                if (!item.relatedList.Any(x => Math.Abs(x.itemId) == child.ID))
                {
                    var meta = new ListItemValuePair();
                    meta.categoryId = subCategoryId.Value;
                    meta.list = new List<ItemValuePair>();
                    meta.itemId = item.itemId >= 0 ? child.ID.Value : -child.ID.Value;
                    meta.server_identity = child.server_identity;
                    item.relatedList.Add(meta);
                }
                else
                {
                    var meta = item.relatedList.FirstOrDefault(x => Math.Abs(x.itemId) == child.ID);
                    meta.server_identity = child.server_identity;
                }
            }

        }
        /// <summary>
        /// Returns an empty list with default ids when either id is null. Otherwise only the first
        /// row is read. pat ID 42 with pTypeId 4 reads "c42" as decimal?.
        /// </summary>
        public ListItemValuePair Table2Item(DataTable dt, int? categoryId, int? itemId)
        {
            var listMeta = new ListItemValuePair();
            listMeta.list = new List<ItemValuePair>();
            if (!categoryId.HasValue || !itemId.HasValue) return listMeta;
            listMeta.categoryId = categoryId.Value;
            listMeta.itemId = itemId.Value;
            if (dt.Rows.Count > 0)
            {
                // Pairs are added in the order pats holds them.
                var categoryPats = pats.Where(x => x.categoryId == categoryId).ToList();
                var row = dt.Rows[0];
                foreach (var pat in categoryPats)
                {
                    // A pTypeId not listed below leaves value null, but the pair is still added.
                    dynamic value = null;
                    switch (pat.pTypeId)
                    {
                        case 1: value = row.Field<bool?>("c" + pat.ID); break;
                        case 2:
                        case 3:
                        case 13:
                        case 26: value = row.Field<int?>("c" + pat.ID); break;
                        case 4: value = row.Field<decimal?>("c" + pat.ID); break;
                        case 5:
                        case 17:
                        case 7:
                        case 10:
                        case 24:
                        case 19:
                        case 20:
                        case 22: value = row.Field<string>("c" + pat.ID); break;
                        case 6: value = row.Field<DateTime?>("c" + pat.ID); break;
                        case 11:
                        case 12:
                        case 18:
                        case 23: value = row.Field<Guid?>("c" + pat.ID); break;
                    }

                    listMeta.list.Add(new ItemValuePair(pat.ID, pat.pTypeId.Value, value));

                }
                // Set only when a row exists; otherwise server_identity stays at its default.
                listMeta.server_identity = row.Field<Guid?>("server_identity");
            }
            return listMeta;
        }
        public ListItemValuePair Row2Item(int? categoryId, int? itemId)
        {
            // A negative id is made positive before use, so -8 queries ID 8 and the result's
            // itemId is 8.
            if(itemId.HasValue && itemId.Value < 0){
                itemId = -itemId;
            }
            var listMeta = new ListItemValuePair();
            listMeta.list = new List<ItemValuePair>();
            if (!categoryId.HasValue || !itemId.HasValue) return listMeta;
            listMeta.categoryId = categoryId.Value;
            listMeta.itemId = itemId.Value;
            // Both integers are formatted directly into the table name and the WHERE clause.
            var dt = DataProvider.GetDataTable(string.Format("select * from CyvaVel_{0} where ID = {1}", categoryId, itemId), getConfig("db_conn"));
            if (dt.Rows.Count > 0)
            {
                // From here the mapping matches Table2Item, including null values for unlisted
                // type ids.
                var categoryPats = pats.Where(x => x.categoryId == categoryId).ToList();
                var row = dt.Rows[0];
                foreach (var pat in categoryPats)
                {
                    dynamic value = null;
                    switch (pat.pTypeId)
                    {
                        case 1: value = row.Field<bool?>("c" + pat.ID); break;
                        case 2:
                        case 3:
                        case 13:
                        case 26: value = row.Field<int?>("c" + pat.ID); break;
                        case 4: value = row.Field<decimal?>("c" + pat.ID); break;
                        case 5:
                        case 17:
                        case 7:
                        case 10:
                        case 24:
                        case 19:
                        case 20:
                        case 22: value = row.Field<string>("c" + pat.ID); break;
                        case 6: value = row.Field<DateTime?>("c" + pat.ID); break;
                        case 11:
                        case 12:
                        case 18:
                        case 23: value = row.Field<Guid?>("c" + pat.ID); break;
                    }

                    listMeta.list.Add(new ItemValuePair(pat.ID,pat.pTypeId.Value, value));

                }
                listMeta.server_identity = row.Field<Guid?>("server_identity");
            }
            return listMeta;
        }

    }
}
