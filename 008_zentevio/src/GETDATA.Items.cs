/*
 * GETDATA's item members: square brackets protected in text, a list row from a data row, an item
 * row inserted into its category's table, the mappingResource form without departments, and DetailCooItemFull.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using CyvaVel.WcfCommon.DTO;
using MIDALOR.COM.BIZHelper;
using MIDALOR.COM.SQLWrap;

namespace zentevio
{
    public partial class GETDATA : ZENTEVIOBase
    {
        /// <summary>Square brackets in text become their full-width forms, so the text never reads as a "[..]" column reference.</summary>
        protected string protect_square(string s)
        {
            // A null stays null, and "a[1]" becomes "a［1］".
            return s == null ? null : s.Replace("[", "［").Replace("]", "］");
        }

        /// <summary>
        /// One CooDataTableList from a CyvaVel_&lt;cat&gt; row: its own columns, Label from the
        /// column named by the category's display item, Notes from the parent's.
        /// </summary>
        protected CooDataTableList dr2dataTableList3(DataRow r, string parentDisplay, string display)
        {
            // cell gives null for a null name, a missing column or a NULL value, so each field
            // falls back: ID 0, nullable fields null, and Label or Notes the empty string from
            // Convert.ToString.
            Func<string, object> cell = c => c != null && r.Table.Columns.Contains(c) && r[c] != DBNull.Value ? r[c] : null;
            var record = new CooDataTableList();
            record.row = r;
            record.ID = Convert.ToInt32(cell("ID") ?? 0);
            // The as Guid? cast yields null when the cell holds anything but a Guid, such as GUID
            // text.
            record.server_identity = cell("server_identity") as Guid?;
            record.categoryId = Convert.ToInt32(cell("categoryId") ?? 0);
            record.status = cell("status") == null ? (int?)null : Convert.ToInt32(cell("status"));
            record.parentId = cell("parentId") as Guid?;
            record.rootId = cell("rootId") as Guid?;
            record.treeIndex = cell("treeIndex") == null ? (double?)null : Convert.ToDouble(cell("treeIndex"));
            record.depth = cell("depth") == null ? (int?)null : Convert.ToInt32(cell("depth"));
            record.joinId = cell("joinId") as Guid?;
            record.Label = Convert.ToString(cell(display));
            record.Notes = Convert.ToString(cell(parentDisplay));
            return record;
        }

        /// <summary>
        /// Inserts the item as a new row of CyvaVel_&lt;categoryId&gt; (status 1, its values in
        /// c&lt;patternId&gt;, its server_identity or a new one) and answers the row's ID and identity.
        /// </summary>
        protected IdWrap createItem(ListItemValuePair item, GETDATA gd)
        {
            // A non-empty identity on the item is reused; otherwise a new one is made.
            var identity = item.server_identity.HasValue && item.server_identity.Value != Guid.Empty ? item.server_identity.Value : Guid.NewGuid();
            // The SQL names @server_identity and @c<patternId>, so the parameters MakeParameter
            // returns have to carry those names.
            var parameters = new List<SqlParameter> { MakeParameter(0, 0, identity) };
            var cols = string.Empty;
            var vals = string.Empty;
            // Id-type values are skipped and only the first value per pattern counts, e.g. two
            // entries for pattern 8 give one c8 column; a null list inserts just the identity and
            // status 1.
            foreach (var field in (item.list ?? new List<ItemValuePair>()).Where(x => x.ptyeId != (int)PropertyType.Id).GroupBy(x => x.patternId).Select(g => g.First()))
            {
                cols += ",c" + field.patternId;
                vals += ",@c" + field.patternId;
                parameters.Add(MakeParameter(field.ptyeId, field.patternId, field.value));
            }
            // The select runs in the same batch, so SCOPE_IDENTITY points at the row this insert
            // made, and row 0 of the result carries its ID and identity.
            var sql = string.Format(@"insert into [dbo].[CyvaVel_{0}] (server_identity,status{1}) values (@server_identity,1{2})
select ID, server_identity from [dbo].[CyvaVel_{0}] where ID = SCOPE_IDENTITY()", item.categoryId, cols, vals);
            var dt = DataProvider.GetDataTable(sql, gd.getConfig("db_conn"), parameters.ToArray());
            return new IdWrap(Convert.ToInt32(dt.Rows[0]["ID"]), (Guid)dt.Rows[0]["server_identity"]);
        }

        /// <summary>
        /// Same mapping with an empty department dictionary, for callers that have no departments.
        /// </summary>
        public DataTable mappingResource(List<CooItemPatternDTO> viewPats, DataTable sourceTable, ref Dictionary<string, string> attDic, ref Dictionary<string, string> userDic, ref Dictionary<int, string> statusDic)
        {
            var departmentDic = new Dictionary<int, string>();
            return mappingResource(viewPats, sourceTable, ref attDic, ref userDic, ref statusDic, ref departmentDic);
        }

        /// <summary>
        /// The record itemId of the page's category (or categoryId) in "__c&lt;patternId&gt;" columns as
        /// GetTable maps them (statuses, users, attachments as JSON), its CooItemJoin rows, and per
        /// child page the live rows of the child category linked to it (the view join's baseId
        /// column holds the record's server_identity), mapped the same way.
        /// </summary>
        public DataTable DetailCooItemFull(List<SearchCondition> lsc, int itemId, int? categoryId, int pageId, out List<CooItemJoinDTO> joinList, out Dictionary<int, DataTable> subFullDic)
        {
            var pages = argsDic["pages"] as List<CooPageDTO>;
            // An explicit categoryId wins; otherwise the page's category is used, and First throws
            // when no page has pageId.
            int? mainCategoryId = categoryId ?? pages.First(x => x.ID == pageId).categoryId;
            var parameters = new List<SqlParameter>();
            int parameterIndex = 0;
            string orderby = string.Empty;
            // With conditions the filter's where clause continues with "and"; with none the item
            // test starts the where, e.g. category 7 gives "select * from CyvaVel_7  where
            // CyvaVel_7.ID = @_itemId".
            var filter = lsc.Count > 0 ? filterBuilding(lsc, mainCategoryId, ref parameters, ref parameterIndex, ref orderby) + " and " : " where ";
            parameters.Add(new SqlParameter("@_itemId", itemId));
            var atts = new List<string>();
            var users = new List<string>();
            var statuses = new List<int?>();
            var mainPats = pats.Where(x => x.categoryId == mainCategoryId).ToList();
            // The record query carries filterBuilding's parameters plus @_itemId, so a record that
            // fails the conditions yields no row.
            var mainRows = DataProvider.GetDataTable(string.Format("select * from CyvaVel_{0} {1} CyvaVel_{0}.ID = @_itemId", mainCategoryId, filter), db_conn, parameters.ToArray());
            var mainTable = makeIntelligenceFullThin(mainCategoryId, mainPats, mainRows, ref atts, ref users, ref statuses);
            // DBNull when the record is missing or filtered out; child pages are then skipped.
            var identity = mainTable.Rows.Count > 0 ? mainTable.Rows[0]["server_identity"] : DBNull.Value;

            // Joins are found by the record's integer ID, not by its identity.
            var joins = DataProvider.GetDataTable("select * from CooItemJoin where baseId = @id and companyId = @c", db_conn,
                new[] { new SqlParameter("@id", itemId), new SqlParameter("@c", (object)companyId ?? DBNull.Value) });
            joinList = joins.AsEnumerable().Select(r => new CooItemJoinDTO { ID = r.Field<int>("ID"), baseId = r.Field<int?>("baseId"), joinId = r.Field<int?>("joinId"),
                companyId = r.Field<int?>("companyId"), joinCategoryId = r.Field<int?>("joinCategoryId"), baseCategoryId = r.Field<int?>("baseCategoryId") }).ToList();

            var subTables = new Dictionary<int, KeyValuePair<List<CooItemPatternDTO>, DataTable>>();
            // Child pages are those whose parentId is pageId and that have a category; each uses
            // the first view join whose v_categoryId is that category.
            foreach (var subPage in pages.Where(x => x.parentId == pageId && x.categoryId.HasValue))
            {
                var subJoin = (viewJoins ?? new List<CooViewJoinDTO>()).FirstOrDefault(t => t.v_categoryId == subPage.categoryId);
                if (subJoin == null || identity == DBNull.Value) continue;
                var subPats = pats.Where(x => x.categoryId == subPage.categoryId).ToList();
                // For example, child category 9 with baseId 4 reads the live rows of CyvaVel_9
                // whose c4 equals the record's identity.
                var subRows = DataProvider.GetDataTable(string.Format("select * from CyvaVel_{0} where status > 0 and c{1} = @sid order by ID", subPage.categoryId, subJoin.baseId), db_conn,
                    new[] { new SqlParameter("@sid", identity) });
                // The three id lists keep growing over the record and every child table, so one
                // lookup batch serves them all; entries are keyed by child page ID.
                subTables[subPage.ID] = new KeyValuePair<List<CooItemPatternDTO>, DataTable>(subPats, makeIntelligenceFullThin(subPage.categoryId, subPats, subRows, ref atts, ref users, ref statuses));
            }

            users = users.Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
            atts = atts.Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
            // Each list gets a placeholder so the in() lists are not empty; null statuses are left
            // out of the query text.
            if (users.Count == 0) users.Add(Guid.Empty.ToString());
            if (atts.Count == 0) atts.Add(Guid.Empty.ToString());
            if (statuses.Count == 0) statuses.Add(0);
            var ds = DataProvider.GetDataSet(string.Format(@"select * from attachment where att_identity in ('{0}')
select * from aspnet_users where UserId in ('{1}')
select * from cooStatus where ID in ({2})", string.Join("','", safeGuids(atts)), string.Join("','", safeGuids(users)), string.Join(",", statuses.Where(x => x.HasValue))), db_conn);
            // GroupBy keeps the first row per key, so repeated ids do not make ToDictionary throw.
            var attDic = ds.Tables[0].AsEnumerable().GroupBy(c => c.Field<Guid?>("att_identity").ToString().ToLower()).ToDictionary(g => g.Key, g => g.First().Field<string>("FilePath"));
            var userDic = ds.Tables[1].AsEnumerable().GroupBy(c => c.Field<Guid?>("UserId").ToString().ToLower()).ToDictionary(g => g.Key, g => g.First().Field<string>("XingMing"));
            var statusDic = ds.Tables[2].AsEnumerable().GroupBy(c => c.Field<int>("ID")).ToDictionary(g => g.Key, g => g.First().Field<string>("statusName"));

            // Each child table is mapped with its own category's patterns but with the shared
            // dictionaries.
            subFullDic = subTables.ToDictionary(x => x.Key, x => mappingResource(x.Value.Key, x.Value.Value, ref attDic, ref userDic, ref statusDic));
            // The record's table is mapped last, with the same dictionaries.
            return mappingResource(mainPats, mainTable, ref attDic, ref userDic, ref statusDic);
        }
    }
}
