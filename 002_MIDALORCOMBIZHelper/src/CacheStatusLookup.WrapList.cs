/*
 * Runs a paged, filtered query against a category table and returns one page of items along with
 * their attachments. wrap_list reads configuration, paging, patterns and search conditions from
 * positional args. It splices the condition fragments into the caller's partial select and emits a
 * single SQL batch that uses table variables. The batch returns, in order, the total count, the
 * page rows, the attachments and the attachment maps. Identities of joined rows are also added to
 * @ids, so attachments for joined categories come back in the same round trip. get_users reads
 * users of one company from an NCache cache, and get_atts loads attachment rows by company and
 * GUID list with a separate database call.
 */
using MIDALOR.COM.SQLWrap;
using CyvaVel.Core;
using CyvaVel.Distributed.CacheDTO;
using CyvaVel.WcfCommon.DTO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace MIDALOR.COM.BIZHelper
{
    public partial class CacheStatusLookup
    {
        /// <summary>
        /// Reads only args slots 1, 3, 4, 5, 6, 7 and 9; the rest are ignored. partial_sql has to
        /// start with "select *" and select from the CyvaVel_&lt;main category&gt; table, because
        /// the column list built below is qualified with that table name.
        /// </summary>
        public static DynamicPage3 wrap_list(object[] args,string partial_sql)
        {
            DynamicPage3 page = new DynamicPage3();
            // Each "as" cast yields null when the slot holds another type; only the two paging
            // values get a fallback below.
            List<SearchCondition> search_condition_list = args[1] as List<SearchCondition>;
            int? retail_id = args[3] as int?;
            List<CooConfigurationDTO> configurations = args[4] as List<CooConfigurationDTO>;
            List<CooItemPatternDTO> itemPattern = args[5] as List<CooItemPatternDTO>;
            int? pageIndex = args[6] as int?;
            int? pageSize = args[7] as int?;
            List<CooViewJoinDTO> view_join_list = args[9] as List<CooViewJoinDTO>;
            // Keys are lowercased before comparing, so "DB_CONN" matches too, and with duplicates
            // the first entry wins. A missing key returns the page with only the message in
            // StatisticsSTR and runs no query.
            var dbConnConfigs = configurations.Where(x => x.configuration_key.ToLower() == "db_conn").ToList();
            if (dbConnConfigs.Count == 0)
            {
                page.StatisticsSTR = "数据库链接未初始化！";
                return page;
            }
            var cacheNameConfigs = configurations.Where(x => x.configuration_key.ToLower() == "cache_name").ToList();
            if (cacheNameConfigs.Count == 0)
            {
                page.StatisticsSTR = "缓存未初始化!";
                return page;
            }
            string db_conn = dbConnConfigs[0].configuration_value;
            string cache_name = cacheNameConfigs[0].configuration_value;
            // A null compared with 1 gives false, so the "== null" half is what catches a missing
            // value; both cases fall back to 1.
            if (pageIndex < 1 || pageIndex == null)
            {
                pageIndex = 1;
            }

            if (pageSize < 1 || pageSize == null)
            {
                pageSize = 1;
            }

            // Example: pageIndex 3 and pageSize 20 give itemIndex 40 and end 60, so rows 41 to 60
            // are kept by the RowNum filter below.
            var itemIndex = (pageIndex.Value - 1) * pageSize.Value;

            var end = pageIndex.Value * pageSize.Value;

            // The category with the most pattern entries is taken as the main category, and its
            // table and columns drive the query. An empty itemPattern throws here, because
            // categoryPatCounts[0] is read.
            var categoryPatCounts = itemPattern.GroupBy(c => c.categoryId).Select(g => new { key = g.Key, count = g.Count() }).OrderByDescending(x => x.count).ToList();

            // On a tie in pattern counts the sort keeps group order, so the category met first in
            // itemPattern wins.
            var mainCategoryPats = itemPattern.Where(x => x.categoryId == categoryPatCounts[0].key).ToList();

            // Only categoryId of this pattern is used from here on.
            var mainPat = mainCategoryPats[0];

            // Guarantees that a "where 1 = 1" exists, so the regex below has a placeholder to
            // replace with the search conditions. A where clause without it gets it in front,
            // with the clause's own condition kept in parentheses after it.
            if (!partial_sql.ToLower().Contains("where"))
            {
                partial_sql += " where 1 = 1 ";
            }
            else if (!Regex.IsMatch(partial_sql, @"where\s*?1\s*?=\s*?1", RegexOptions.IgnoreCase))
            {
                partial_sql = new Regex(@"\bwhere\b", RegexOptions.IgnoreCase).Replace(partial_sql, "where 1 = 1 and (", 1) + ")";
            }

            

            string query = string.Empty;

            int paramIndex = 0;

            // propertyIndex and formatEnable stay 0 and false for every sqlReplace3 call in this
            // loop.
            int propertyIndex = 0;

            bool formatEnable = false;

            // Collects the parameters that sqlReplace3 adds, and these are sent along with the
            // batch at the end.
            List<SqlParameter> sqlParamList = new List<SqlParameter>();

            foreach (var searchOne in search_condition_list) {
                // paramIndex is passed by ref, so sqlReplace3 can move it further than this increment.
                paramIndex++;
                // A fresh pattern carrying only the condition's categoryId is handed to
                // sqlReplace3 for each condition.
                CooItemPatternDTO conditionPattern = new CooItemPatternDTO();
                conditionPattern.categoryId = searchOne.categoryId;
                // Each pTypeId has its own test of val1; a condition that fails its test adds no
                // fragment and no parameter.
                switch (searchOne.pTypeId) {
                    case 1:
                        if (searchOne.val1 != null && !string.IsNullOrWhiteSpace(searchOne.val1.ToString())) {
                            query = common.sqlReplace3(query, searchOne, conditionPattern, propertyIndex, formatEnable, ref sqlParamList, ref paramIndex);
                        }
                        break;
                    case 21:
                        if (searchOne.val1 != null && !string.IsNullOrWhiteSpace(searchOne.val1.ToString())) {
                            query = common.sqlReplace3(query, searchOne, conditionPattern, propertyIndex, formatEnable, ref sqlParamList, ref paramIndex);
                        }
                        break;
                    case 13:
                    case 17:
                    case 20:
                        // A value of "0" counts as no filter for these types, even though it would
                        // pass IsSplitInt.
                        if (searchOne.val1 != null && searchOne.val1.ToString() != "0" && searchOne.val1.ToString().IsSplitInt()) {
                            query = common.sqlReplace3(query, searchOne, conditionPattern, propertyIndex, formatEnable, ref sqlParamList, ref paramIndex);
                        }
                        break;
                    case 12:
                        if (searchOne.val1 != null && searchOne.val1.ToString().IsSplitGuid()) {
                            query = common.sqlReplace3(query, searchOne, conditionPattern, propertyIndex, formatEnable, ref sqlParamList, ref paramIndex);
                        }
                        break;
                    case 5:
                    case 7:
                        if (searchOne.val1 != null && !string.IsNullOrWhiteSpace(searchOne.val1.ToString())) {
                            query = common.sqlReplace3(query, searchOne, conditionPattern, propertyIndex, formatEnable, ref sqlParamList, ref paramIndex);
                        }
                        break;
                    case 2:
                    case 3:
                        if (searchOne.val1 != null && searchOne.val1.ToString().IsSplitInt()) {
                            query = common.sqlReplace3(query, searchOne, conditionPattern, propertyIndex, formatEnable, ref sqlParamList, ref paramIndex);
                        }
                        break;
                    case 19:
                        if (searchOne.val1 != null && !string.IsNullOrWhiteSpace(searchOne.val1.ToString()) && searchOne.val1.ToString().IsSplitGuid()) {
                            query = common.sqlReplace3(query, searchOne, conditionPattern, propertyIndex, formatEnable, ref sqlParamList, ref paramIndex);
                        }
                        break;
                    case 4:
                        if (searchOne.val1 != null && !string.IsNullOrWhiteSpace(searchOne.val1.ToString()) && searchOne.val1.ToString().IsDouble()) {
                            query = common.sqlReplace3(query, searchOne, conditionPattern, propertyIndex, formatEnable, ref sqlParamList, ref paramIndex);
                        }
                        break;
                    case 6:
                        if (searchOne.val1 != null && !string.IsNullOrWhiteSpace(searchOne.val1.ToString())) {
                            // The date is accepted if either IsDateTIme or DateTime.TryParse
                            // succeeds; otherwise the inner break leaves the switch and the
                            // condition is dropped.
                            if (!searchOne.val1.ToString().IsDateTIme()) {
                                DateTime parsedDate;
                                if (!DateTime.TryParse(searchOne.val1.ToString(), out parsedDate)) {
                                    break;
                                }

                            }
                            query = common.sqlReplace3(query, searchOne, conditionPattern, propertyIndex, formatEnable, ref sqlParamList, ref paramIndex);
                        }
                        break;
                    case 16:
                        // With val1 null the condition adds nothing whether or not orderBy is set,
                        // so this early exit gives the same result as the check below.
                        if (searchOne.val1 == null && searchOne.orderBy == null) {
                            break;
                        }

                        if (searchOne.val1 != null) {
                            query = common.sqlReplace3(query, searchOne, conditionPattern, propertyIndex, formatEnable, ref sqlParamList, ref paramIndex);
                        }
                        break;
                    // Any other type, including 10 and 11, adds no condition.
                    default:
                        break;
                }
            }

            if (search_condition_list.Count>0)
            {
                // Even when every condition was skipped, a non-empty list still turns the
                // placeholder into "( 1=1 )".
                query = "( 1=1 " + query + ")  ";
                // The lookbehind matches "1=1" after "where" in any letter case, with any spacing.
                // It is replaced by "( 1=1 <conditions> )", so each condition fragment must start
                // with its own connective.
                partial_sql = Regex.Replace(partial_sql, @"(?<=where\s*?)1\s*?=\s*?1", query, RegexOptions.IgnoreCase);
            }

            // Also used as the prefix of the fixed columns and of the ROW_NUMBER ordering in
            // ex_main.
            string tabName = "CyvaVel_" + mainPat.categoryId;
            StringBuilder query_main = new StringBuilder();
            StringBuilder tempTableColumns = new StringBuilder();
            StringBuilder insertColumns = new StringBuilder();
            StringBuilder selectColumns = new StringBuilder();
            // The column order here is the order of the insert below, which has no column list:
            // RowNum first, then the fixed columns, then one column per pattern.
            tempTableColumns.Append(" RowNum int,ID int,[status] int, joinId uniqueidentifier,[server_identity] uniqueidentifier,ga nchar(4),gb nchar(4),gc nchar(4),g nchar(255)");
            insertColumns.Append("ID,[status],joinId,[server_identity],ga,gb,gc,g");
            selectColumns.AppendFormat(@"{0}.ID,{0}.[status],CAST(CAST(0 as BINARY) AS UNIQUEIDENTIFIER) as joinId,{0}.[server_identity],{0}.ga,{0}.gb,{0}.gc,{0}.g", tabName);

            foreach (var pat_key in itemPattern)
            {
                // Adds c<pattern ID> for every pattern of every category in itemPattern, not only
                // the main one, so partial_sql must expose those columns. Type 16 patterns get no
                // column.
                if (pat_key.pTypeId!=16)
                {
                    // The SQL type of each pattern column comes from columnMapping for its
                    // pTypeId.
                    tempTableColumns.AppendFormat(@",c{0} {1}", pat_key.ID, columnMapping(pat_key.pTypeId.Value));
                    insertColumns.AppendFormat(@",c{0} ", pat_key.ID);
                    selectColumns.AppendFormat(@",c{0} ", pat_key.ID);
                }
            }

            string ex_main = string.Empty;
            string count_main = string.Empty;

            // partial_sql must start with "select *". That prefix is swapped for a row number,
            // ordered by ID descending, plus the fixed and pattern columns. The column order
            // matches insertColumns so that the insert lines up.
            ex_main = Regex.Replace(partial_sql, @"^\s*?select\s*?\*", @"select ROW_NUMBER() OVER ( ORDER BY  "+ tabName + @".ID desc ) AS RowNum ,   " + selectColumns, RegexOptions.IgnoreCase);

            // The count runs over the whole filtered set, not just the page, and gives the item
            // total.
            count_main = Regex.Replace(partial_sql, @"^\s*?select\s*?\*", @"select  count(*)  ", RegexOptions.IgnoreCase);

            // @ids collects every server_identity whose attachments are wanted, and @tempItem
            // holds the page rows.
            query_main.AppendFormat(@"
                            declare @ids table 
                            ( zid uniqueidentifier) 
                             declare @tempItem table
                             (
                                {0}
                             )            
                      ", tempTableColumns);


            // Keeps only the rows of the current page. With itemIndex 40 and end 60 this is
            // "RowNum > 40 and RowNum<= 60".
            query_main.AppendFormat(@" insert into @tempItem select RowNum,{0} from  ({1}) zz where RowNum > {2} and RowNum<= {3} ",  insertColumns, ex_main, itemIndex, end);

            // The count is the first result set of the batch; the declares and inserts return
            // none, which is why the Tables indexes below start with it.
            query_main.Append(count_main);

            // The page rows are the second result set.
            query_main.Append(@"select * from @tempItem
                            ");
            // Seeds @ids with the page rows' own identities.
            query_main.Append(@"insert into @ids select server_identity as zid from @tempItem
                        ");

            // Link patterns (types 10 and 11) that belong to categories other than the main one.
            var joinItem = itemPattern.Where(x => x.categoryId != mainPat.categoryId && (x.pTypeId == 10 || x.pTypeId == 11)).ToList();

            List<int?> joinCategory = new List<int?>();

            foreach (var joinOne in joinItem)
            {
                // Each joined category is handled once, however many link patterns it has.
                if (!joinCategory.Contains(joinOne.categoryId.Value))
                {
                    joinCategory.Add(joinOne.categoryId.Value);

                    // With a view join from the main category to the joined one, that category's
                    // rows are matched on their server_identity against the page rows' c<baseId>
                    // column. Only the first matching entry's baseId is used.
                    if (view_join_list.Any(x => x.categoryId == mainPat.categoryId && x.joinCategoryId == joinOne.categoryId))
                    {
                        var joinItemOut = view_join_list.Where(x => x.categoryId == mainPat.categoryId && x.joinCategoryId == joinOne.categoryId).ToList();

                        query_main.AppendFormat(@"insert into  @ids select  aa.server_identity as zid from  CyvaVel_{0} aa inner join @tempItem bb on aa.server_identity = bb.c{1} ", joinOne.categoryId, joinItemOut[0].baseId);
                    }
                    else
                    {
                        // Otherwise, with the join defined the other way, the page rows' c<baseId>
                        // values go into @ids directly. With neither entry the category adds
                        // nothing.
                        if (view_join_list.Any(x => x.categoryId == joinOne.categoryId && x.joinCategoryId == mainPat.categoryId))
                        {
                            var joinItemOut = view_join_list.Where(x => x.categoryId == joinOne.categoryId && x.joinCategoryId == mainPat.categoryId).ToList();

                            query_main.AppendFormat(@"insert into  @ids select  c{0}  from @tempItem  ", joinItemOut[0].baseId);
                        }
                    }
                }

            }

            // Third and fourth result sets: the attachments mapped to any identity in @ids, then
            // the map rows themselves.
            query_main.Append(@"select * from [dbo].[Attachment] where att_identity in ( select aa.att_identity  from [dbo].[AttachmentMap] aa inner join @ids bb on aa.server_identity=bb.zid    )
                      select aa.*  from [dbo].[AttachmentMap] aa inner join @ids bb on aa.server_identity=bb.zid  ");

            
            // sqlParamList supplies the parameters named in the condition fragments; the page
            // bounds and category ids are formatted into the text.
            var ds_out = DataProvider.GetDataSet(query_main.ToString(), db_conn, sqlParamList.ToArray());


            // The single cell of the count result set.
            page.itemCount = Convert.ToInt32(ds_out.Tables[0].Rows[0][0]);

            List<CooDataTableList> items = new List<CooDataTableList>();

            // An empty page leaves items as an empty list and skips dataTable3List.
            if (ds_out.Tables[1].Rows.Count > 0)
            {
                items = dataTable3List(ds_out.Tables[1],(int)mainPat.categoryId, false, itemPattern);

            }

            List<AttachmentDTO> listAtt = new List<AttachmentDTO>();
            if (ds_out.Tables[2].Rows.Count > 0)
            {
                // ID is read as a non-null int, while every other field is read as nullable.
                listAtt = ds_out.Tables[2].AsEnumerable().Select(p => new AttachmentDTO() {
                    ID = p.Field<int>("ID"),
                    itemId = p.Field<int?>("itemId"),
                    companyId = p.Field<int?>("companyId"),
                    ContentSize = p.Field<int?>("ContentSize"),
                    ContentType = p.Field<string>("ContentType"),
                    Ext = p.Field<string>("Ext"),
                    Filedesc = p.Field<string>("Filedesc"),
                    Filename = p.Field<string>("Filename"),
                    FilePath = p.Field<string>("FilePath"),
                    UploadDate = p.Field<DateTime?>("UploadDate"),
                    UserId = p.Field<Guid?>("UserId"),
                    att_identity = p.Field<Guid?>("att_identity"),
                }).ToList();
            }

            List<AttachmentMapDTO> listAttMap = new List<AttachmentMapDTO>();
            if (ds_out.Tables[3].Rows.Count > 0)
            {
                listAttMap = ds_out.Tables[3].AsEnumerable().Select(p => new AttachmentMapDTO() {
                    ID = p.Field<int>("ID"),
                    itemId = p.Field<int?>("itemId"),
                    companyId = p.Field<int?>("companyId"),
                    attachmentId = p.Field<int?>("attachmentId"),
                    categoryId = p.Field<int?>("categoryId"),
                    att_identity = p.Field<Guid?>("att_identity"),
                    server_identity = p.Field<Guid?>("server_identity"),
                }).ToList();
            }
            // Items, attachments, maps and view joins are merged here; an empty list is passed as
            // the second item list.
            page.listItems = makeIntelligenceFull(itemPattern, items, new List<CooDataTableList>(), listAtt, listAttMap, view_join_list, cache_name, retail_id);
            return page;
        }



        /// <summary>
        /// Returns the cached users of one company whose UserId_NG is in users_str_list, each
        /// copied into a new cUser.
        /// </summary>
        private static List<cUser> get_users(string cache_name, int companyId, List<string> users_str_list)
        {

            List<cUser> users = new List<cUser>();
            var cache = Alachisoft.NCache.Web.Caching.NCache.InitializeCache(cache_name);
            Hashtable attributeValues = new Hashtable();

            // companyId is formatted into the query text, while user ids are passed as values.
            string query_user = string.Format(@"SELECT CyvaVel.Distributed.CacheDTO.UserCacheDTO WHERE (this.companyId= {0})    ", companyId);
            string userConditions = string.Empty;
            ArrayList user_values = new ArrayList();

            // One "?" placeholder is added per user, and all the values are stored as one
            // ArrayList under the single key UserId_NG.
            foreach (var user in users_str_list)
            {
                userConditions = userConditions + @" or this.UserId_NG = ?";
                user_values.Add(user);
            }
            attributeValues.Add("UserId_NG", user_values);

            // Example: two users give "... and ( this.UserId_NG = ? or this.UserId_NG = ? )" after
            // the leading "or" is stripped.
            query_user += " and (" + Regex.Replace(userConditions, @"^\s*?or", @"") + " )";
            // With no users the query ends in "and ( )", but it is never run, and an empty list is
            // returned.
            if (users_str_list.Count > 0)
            {
                var entries = cache.SearchEntries(query_user, attributeValues);
                if (entries.Count > 0)
                {
                    var enumerator = entries.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        UserCacheDTO cachedUser = (UserCacheDTO)enumerator.Value;
                        cUser userDto = new cUser();
                        CompareDiff.CopyCacheDTOToClass(cachedUser, userDto);
                        users.Add(userDto);
                    }
                }

            }
            // The cache handle is disposed once the entries have been copied, whether or not a
            // search ran.
            cache.Dispose();




            return users;
        }


        /// <summary>
        /// Loads the attachments of one company whose att_identity is in att_gids. An empty list
        /// returns at once without calling the database.
        /// </summary>
        public static List<AttachmentDTO> get_atts(string db_conn,int companyId, List<Guid> att_gids) {
            List<AttachmentDTO> listAtt = new List<AttachmentDTO>();
            if (att_gids.Count == 0) {
                return listAtt;
            }
            // Example: two GUIDs give "g1','g2", which the quotes around it turn into "in
            // ('g1','g2')".
            var att_gids_str = string.Join("','", att_gids);
            string get_att_sql = @"select * from attachment where companyId = "+ companyId + @" and att_identity in ('" + att_gids_str+@"')";
            var att_dt=DataProvider.GetDataTable(get_att_sql, db_conn);

            listAtt = att_dt.AsEnumerable().Select(p => new AttachmentDTO()
            {
                ID = p.Field<int>("ID"),
                itemId = p.Field<int?>("itemId"),
                companyId = p.Field<int?>("companyId"),
                ContentSize = p.Field<int?>("ContentSize"),
                ContentType = p.Field<string>("ContentType"),
                Ext = p.Field<string>("Ext"),
                Filedesc = p.Field<string>("Filedesc"),
                Filename = p.Field<string>("Filename"),
                FilePath = p.Field<string>("FilePath"),
                UploadDate = p.Field<DateTime?>("UploadDate"),
                UserId = p.Field<Guid?>("UserId"),
                att_identity = p.Field<Guid?>("att_identity"),
            }).ToList();
            return listAtt;
        }
    }

}
