/*
 * Builds pieces of dynamic T-SQL over per-category tables named CyvaVel_ plus a category id, whose
 * columns are named c plus a pattern id, and turns result rows back into typed list items. The
 * join helpers look up a join record between two categories in either direction. They emit an
 * equality between one table's c-column and the other's server_identity, or the always-false
 * predicate 2=1 when no record exists. JoinCategoryFilter combines these with the filter text from
 * searchConditon2parameters, which adds SqlParameters through a ref list and counter shared with
 * its caller. MakeCaculateStr rewrites bracketed pattern ids inside @(...) expressions into
 * null-safe column references, and columnMapping maps column type ids to SQL type names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using CyvaVel.Core;
using CyvaVel.WcfCommon.DTO;


namespace MIDALOR.COM.BIZHelper
{
    public partial class CacheStatusLookup
    {
        /// <summary>
        /// Projects each DataTable row into a CooDataTableList, keeping the source row in row; an
        /// empty table yields an empty list.
        /// </summary>
        protected static List<CooDataTableList> dataTable3List(DataTable dt, int categoryId, bool inherit, List<CooItemPatternDTO> cPats)
        {
            List<CooDataTableList> items = new List<CooDataTableList>();
            // A pattern of pTypeId 24 for this category decides whether city, latitude and
            // longitude are read; without it those columns are not touched, so the table need not
            // contain them.
            CooItemPatternDTO locationPat = cPats.Find(x => x.pTypeId == 24 && x.categoryId == categoryId);
            if (dt.Rows.Count > 0)
            {
                if (inherit)
                {
                    // In inherit mode the parent id is read from the column named c plus the ID of
                    // the category's pTypeId 18 pattern, so the table must carry that column along
                    // with treeIndex, rootId and depth.
                    CooItemPatternDTO parentPat = cPats.Find(x => x.pTypeId == 18 && x.categoryId == categoryId);
                    if (locationPat != null)
                    {
                        items = dt.AsEnumerable().Select(p => new CooDataTableList()
                        {
                            ID = p.Field<int>("ID"),
                            categoryId = categoryId,
                            status = p.Field<int?>("status"),
                            joinId = p.Field<Guid?>("joinId"),
                            parentId = p.Field<Guid?>("c" + parentPat.ID),
                            city = p.Field<string>("city"),
                            latitude = p.Field<decimal?>("latitude"),
                            longitude = p.Field<decimal?>("longitude"),
                            treeIndex = p.Field<double?>("treeIndex"),
                            rootId = p.Field<Guid?>("rootId"),
                            depth = p.Field<int?>("depth"),
                            server_identity = p.Field<Guid?>("server_identity"),
                            row = p
                        }).ToList();
                    }
                    else
                    {
                        items = dt.AsEnumerable().Select(p => new CooDataTableList()
                        {
                            ID = p.Field<int>("ID"),
                            categoryId = categoryId,
                            status = p.Field<int?>("status"),
                            joinId = p.Field<Guid?>("joinId"),
                            parentId = p.Field<Guid?>("c" + parentPat.ID),
                            treeIndex = p.Field<double?>("treeIndex"),
                            rootId = p.Field<Guid?>("rootId"),
                            depth = p.Field<int?>("depth"),
                            server_identity = p.Field<Guid?>("server_identity"),
                            row = p
                        }).ToList();
                    }
                }
                else
                {
                    if (locationPat != null)
                    {
                        items = dt.AsEnumerable().Select(p => new CooDataTableList()
                        {
                            ID = p.Field<int>("ID"),
                            categoryId = categoryId,
                            status = p.Field<int?>("status"),
                            joinId = p.Field<Guid?>("joinId"),
                            city = p.Field<string>("city"),
                            latitude = p.Field<decimal?>("latitude"),
                            longitude = p.Field<decimal?>("longitude"),
                            server_identity = p.Field<Guid?>("server_identity"),
                            row = p
                        }).ToList();
                    }
                    else
                    {
                        // Only this projection reads ID as nullable, mapping a null ID to 0; the
                        // other three read it as a non-null int.
                        items = dt.AsEnumerable().Select(p => new CooDataTableList()
                        {
                            ID = p.Field<int?>("ID") == null ? 0 : p.Field<int?>("ID").Value,
                            categoryId = categoryId,
                            joinId = p.Field<Guid?>("joinId"),
                            status = p.Field<int?>("status"),
                            server_identity = p.Field<Guid?>("server_identity"),
                            row = p
                        }).ToList();
                    }
                }

            }
            return items;
        }
        /// <summary>
        /// Maps a column type id to the SQL type used for that column; a null or unlisted id falls
        /// through every case and returns an empty string.
        /// </summary>
        protected static string columnMapping(int? cTypeId)
        {
            string sqlType = string.Empty;
            switch (cTypeId)
            {
                case 1:
                case 21:
                    sqlType = "bit";
                    break;
                case 2:
                case 3:
                case 13:
                case 16:
                    sqlType = "int";
                    break;
                case 18:
                    sqlType = "int";
                    break;
                case 4:
                    sqlType = "decimal(18,4)";
                    break;
                case 5:
                case 7:
                case 10:
                case 11:
                    sqlType = "nvarchar(max)";
                    break;
                case 17:
                case 19:
                case 20:
                case 24:
                    sqlType = "nvarchar(max)";
                    break;
                case 6:
                    sqlType = "datetime";
                    break;
                case 12:
                case 22:
                case 23:
                    sqlType = "uniqueidentifier";
                    break;
            }
            return sqlType;
        }
        /// <summary>
        /// Finds the join record linking c1 and c2 in either direction. Whichever category owns the
        /// record supplies its c-column named by baseId, and the other supplies server_identity.
        /// </summary>
        protected static string BuildJoinCondition(List<CooViewJoinDTO> lvjs, int c1, int c2)
        {
            // When records exist in both directions, Find returns the first one in list order, and
            // that record alone decides which side holds the foreign column.
            CooViewJoinDTO viewJoin = lvjs.Find(x => x.categoryId == c1 && x.joinCategoryId == c2 || x.categoryId == c2 && x.joinCategoryId == c1);
            if (viewJoin == null)
                return "  2=1";
            // Example: c1 = 3, c2 = 7 and a record with categoryId 3 and baseId 12 give "
            // CyvaVel_3.c12 = CyvaVel_7.server_identity".
            if (viewJoin.categoryId == c1)
                return " CyvaVel_" + c1 + "." + ColumnName(viewJoin.baseId) + " = CyvaVel_" + c2 + ".server_identity";
            return " CyvaVel_" + c2 + "." + ColumnName(viewJoin.baseId) + " = CyvaVel_" + c1 + ".server_identity";
        }
        /// <summary>
        /// A null id gives just "c".
        /// </summary>
        protected static string ColumnName(int? columnId)
        {
            return "c" + columnId;
        }
        protected static string MakeCaculateStr(string eventString, List<CooItemPatternDTO> pats)
        {
            // Matches "@(" up to the parenthesis that closes it, using .NET balancing groups (Open
            // is pushed on each "(" and popped on each ")"), so nested parentheses stay inside one
            // match.
            Regex expressionRegex = new Regex(@"@\((?>\((?<Open>)|\)(?<-Open>)|(?:(?![\(\)]).)*)*(?(Open)(?!))\)", RegexOptions.IgnoreCase);
            MatchCollection matches = expressionRegex.Matches(eventString);
            string caculateStr = string.Empty;
            for (int i = 0; i < matches.Count; i++)
            {
                // Drops the leading "@", keeping the outer parentheses.
                string exeString = matches[i].Value.Substring(1);
                // Each "[id]" becomes a null-safe column reference, for example "[57]" on a
                // pattern of category 3 gives "isnull(CyvaVel_3.c57,0)"; an id with no matching
                // pattern is replaced by nothing.
                exeString = Regex.Replace(exeString, @"\[(\d+)\]", match =>
                {
                    CooItemPatternDTO pat = pats.Find(x => x.ID.ToString() == match.Groups[1].Value);
                    if (pat == null)
                        return string.Empty;
                    return "isnull(CyvaVel_" + pat.categoryId + ".c" + pat.ID + ",0)";
                }, RegexOptions.IgnoreCase);
                // Example: "@([5]+[6])" with both patterns in category 2 gives
                // "(isnull(CyvaVel_2.c5,0)+isnull(CyvaVel_2.c6,0))"; several matches are joined by
                // commas.
                caculateStr += exeString + ",";
            }
            // Removes the trailing comma; with no matches the result is an empty string.
            return caculateStr.Trim(new char[] { ',' });
        }
        /// <summary>
        /// Calls the full overload with an empty join list, so its direct-join branch never runs
        /// and the search conditions are not turned into a where clause.
        /// </summary>
        protected static string JoinCategoryFilter(int categoryId, int? joinCategoryId, List<SearchCondition> listSC, List<CooItemPatternDTO> pats11, ref List<SqlParameter> parameters, ref int u)
        {
            List<CooViewJoinDTO> lvjs = new List<CooViewJoinDTO>();
            return JoinCategoryFilter(categoryId, joinCategoryId, listSC, lvjs, pats11, ref parameters, ref u);
        }
        /// <summary>
        /// Builds an SQL filter fragment from the search conditions by appending through
        /// sqlReplace3 once per condition whose value passes the check for its pattern type.
        /// Conditions of any unlisted pTypeId are ignored.
        /// </summary>
        protected static string searchConditon2parameters(List<SearchCondition> lsc, List<CooItemPatternDTO> allPats, ref List<SqlParameter> parameters, ref int u)
        {
            string andString2 = string.Empty;
            bool isSearchView = false;
            int top = 0;
            Dictionary<int, CooItemPatternDTO> lpats = new Dictionary<int, CooItemPatternDTO>();
            // Indexes by ID the patterns that some condition references. A condition that reaches
            // sqlReplace3 must reference a pattern present in allPats, or the dictionary lookup
            // throws.
            lpats = (from bb in lsc.SelectMany(c => allPats, (c, d) => new { c, d }).Where(a => a.c.patternId == a.d.ID) select bb.d).Distinct().ToList().ToDictionary(y => y.ID, y => y);
            // Sorting by operation fixes the order in which fragments are appended and parameters
            // are numbered.
            lsc = lsc.OrderBy(x => x.operation).ToList();

            foreach (SearchCondition sc in lsc)
            {

                // The shared counter advances once for every condition, including those skipped
                // below, before sqlReplace3 receives it by ref.
                u = u + 1;
                switch (sc.pTypeId)
                {
                    default:
                        break;
                    case 1:
                        if (sc.val1 != null && !string.IsNullOrWhiteSpace(sc.val1.ToString()))
                            andString2 = andString2.sqlReplace3(sc, lpats[sc.patternId], top, isSearchView, ref parameters, ref u);
                        break;
                    case 21:// 单选
                        if (sc.val1 != null && !string.IsNullOrWhiteSpace(sc.val1.ToString()))
                            andString2 = andString2.sqlReplace3(sc, lpats[sc.patternId], top, isSearchView, ref parameters, ref u);
                        break;
                    case 13:
                    case 17:
                    case 20:
                        // For these types, "0" is treated as no selection and skipped.
                        if (sc.val1 != null && sc.val1.ToString() != "0" && sc.val1.ToString().IsSplitInt())
                            andString2 = andString2.sqlReplace3(sc, lpats[sc.patternId], top, isSearchView, ref parameters, ref u);
                        break;
                    case 12:
                        if (sc.val1 != null && sc.val1.ToString().IsSplitGuid())
                            andString2 = andString2.sqlReplace3(sc, lpats[sc.patternId], top, isSearchView, ref parameters, ref u);
                        break;
                    case 5:
                    case 7:
                        if (sc.val1 != null && !string.IsNullOrWhiteSpace(sc.val1.ToString()))
                            andString2 = andString2.sqlReplace3(sc, lpats[sc.patternId], top, isSearchView, ref parameters, ref u);
                        break;
                    case 2:
                    case 3:
                        if (sc.val1 != null && sc.val1.ToString().IsSplitInt())
                            andString2 = andString2.sqlReplace3(sc, lpats[sc.patternId], top, isSearchView, ref parameters, ref u);
                        break;
                    case 19:
                        if (sc.val1 != null && !string.IsNullOrWhiteSpace(sc.val1.ToString()) && sc.val1.ToString().IsSplitGuid())
                            andString2 = andString2.sqlReplace3(sc, lpats[sc.patternId], top, isSearchView, ref parameters, ref u);
                        break;
                    case 4:
                        if (sc.val1 != null && !string.IsNullOrWhiteSpace(sc.val1.ToString()) && sc.val1.ToString().IsDouble())
                            andString2 = andString2.sqlReplace3(sc, lpats[sc.patternId], top, isSearchView, ref parameters, ref u);
                        break;
                    case 6:
                        if (sc.val1 != null && !string.IsNullOrWhiteSpace(sc.val1.ToString()))
                        {
                            // A value is accepted if IsDateTIme or DateTime.TryParse accepts it;
                            // the break inside the if leaves the switch without appending
                            // anything.
                            if (!sc.val1.ToString().IsDateTIme())
                            {
                                DateTime t;
                                if (!DateTime.TryParse(sc.val1.ToString(), out t))
                                    break;
                            }
                            andString2 = andString2.sqlReplace3(sc, lpats[sc.patternId], top, isSearchView, ref parameters, ref u);
                        }
                        break;
                    case 16://排序规则
                        // A sort condition with only orderBy set adds nothing here; only a
                        // non-null val1 produces a fragment.
                        if (sc.val1 == null && !sc.orderBy.HasValue)
                            break;
                        if (sc.val1 != null)
                            andString2 = andString2.sqlReplace3(sc, lpats[sc.patternId], top, isSearchView, ref parameters, ref u);
                        break;
                }
            }
            // top stays 0 and isSearchView stays false for every call made here.
            return andString2;
        }
        /// <summary>
        ///在指定的两个分类间建立join额外绑定准则。
        /// </summary>
        protected static string JoinCategoryFilter(int categoryId, int? joinCategoryId, List<SearchCondition> listSC, List<CooViewJoinDTO> lvjs, List<CooItemPatternDTO> pats11, ref List<SqlParameter> parameters, ref int u)
        {
            // Emits SQL that selects rows of the joined category linked to the items in @tempItem
            // (aliased bb) and records their ids in @ids. The batch that runs it must declare both
            // table variables. A null joinCategoryId yields no SQL.
            if (joinCategoryId == null)
                return string.Empty;

            string directJoinSql = string.Empty;
            string bridgeJoinSql = string.Empty;
            // The direct branch applies only when a join record links the two categories in either
            // direction.
            if (lvjs.Any(x => (x.categoryId == categoryId && x.joinCategoryId == joinCategoryId) || (x.categoryId == joinCategoryId && x.joinCategoryId == categoryId)))
            {
                // The where clause is built once and reused by both statements below, so its
                // parameters are added to the list and counted only once.
                string whereClause = " where 1=1 " + CacheStatusLookup.searchConditon2parameters(listSC, pats11, ref parameters, ref u);
                // Selects every column of the joined category plus the matched bb.server_identity
                // as joinId, then inserts the same rows' ids with their category into @ids.
                directJoinSql = " select  CyvaVel_" + joinCategoryId + ".* ,bb.server_identity as joinId from " + "CyvaVel_" + joinCategoryId + " CyvaVel_" + joinCategoryId + " inner join @tempItem bb on " + BuildJoinConditionWithAlias(lvjs, categoryId, joinCategoryId.Value, "bb") + " " + whereClause;
                directJoinSql += " insert into @ids(zid,categoryId) select CyvaVel_" + joinCategoryId + ".server_identity, " + joinCategoryId + "  from " + "CyvaVel_" + joinCategoryId + " CyvaVel_" + joinCategoryId + " inner join @tempItem bb on " + BuildJoinConditionWithAlias(lvjs, categoryId, joinCategoryId.Value, "bb") + " " + whereClause;
            }
            // A positive id from get3join is used as a bridge category between the two. This
            // branch can run alongside the direct one, and it applies no search filter.
            int bridgeId = get3join(categoryId, joinCategoryId.Value, lvjs);
            if (bridgeId > 0)
            {
                // Reaches the joined category through the bridge: its rows are returned with the
                // bridge row's server_identity as joinId, and their ids are added to @ids.
                bridgeJoinSql += " select  CyvaVel_" + joinCategoryId + ".* ,CyvaVel_" + bridgeId + ".server_identity as joinId" + " from " + "CyvaVel_" + bridgeId + " CyvaVel_" + bridgeId + " inner join " + "  CyvaVel_" + joinCategoryId + "   CyvaVel_" + joinCategoryId + " \r\n\r\n                 on " + BuildJoinCondition(lvjs, joinCategoryId.Value, bridgeId) + "  inner join   @tempItem bb on " + BuildJoinConditionWithAlias(lvjs, categoryId, bridgeId, "bb");
                bridgeJoinSql += " insert into @ids(zid,categoryId) select CyvaVel_" + joinCategoryId + ".server_identity, " + joinCategoryId + " from " + "CyvaVel_" + bridgeId + " CyvaVel_" + bridgeId + " inner join " + "  CyvaVel_" + joinCategoryId + "   CyvaVel_" + joinCategoryId + " \r\n\r\n                 on " + BuildJoinCondition(lvjs, joinCategoryId.Value, bridgeId) + "  inner join   @tempItem bb on " + BuildJoinConditionWithAlias(lvjs, categoryId, bridgeId, "bb");
                // Also returns the bridge rows themselves, with the bb item's server_identity as
                // joinId, and adds the bridge ids to @ids under the bridge's category id.
                bridgeJoinSql += " select  CyvaVel_" + bridgeId + ".* ,bb.server_identity as joinId" + " from " + "CyvaVel_" + bridgeId + " CyvaVel_" + bridgeId + " inner join " + "  CyvaVel_" + joinCategoryId + "   CyvaVel_" + joinCategoryId + " \r\n\r\n                 on " + BuildJoinCondition(lvjs, joinCategoryId.Value, bridgeId) + "  inner join   @tempItem bb on " + BuildJoinConditionWithAlias(lvjs, categoryId, bridgeId, "bb");
                bridgeJoinSql += " insert into @ids(zid,categoryId) select CyvaVel_" + bridgeId + ".server_identity, " + bridgeId + " from " + "CyvaVel_" + bridgeId + " CyvaVel_" + bridgeId + " inner join " + "  CyvaVel_" + joinCategoryId + "   CyvaVel_" + joinCategoryId + " \r\n\r\n                 on " + BuildJoinCondition(lvjs, joinCategoryId.Value, bridgeId) + "  inner join   @tempItem bb on " + BuildJoinConditionWithAlias(lvjs, categoryId, bridgeId, "bb");
            }

            // Either part may be empty; with neither branch applying the result is an empty
            // string.
            return directJoinSql + bridgeJoinSql;
        }
        /// <summary>
        /// Same lookup as BuildJoinCondition, but the c1 side is written with the alias cc instead
        /// of its table name.
        /// </summary>
        protected static string BuildJoinConditionWithAlias(List<CooViewJoinDTO> lvjs, int c1, int c2, string cc)
        {
            CooViewJoinDTO viewJoin = lvjs.Find(x => x.categoryId == c1 && x.joinCategoryId == c2 || x.categoryId == c2 && x.joinCategoryId == c1);
            if (viewJoin == null)
                return "  2=1";
            // Example: c1 = 3, c2 = 7, cc = "bb" and a record with categoryId 3 and baseId 12 give
            // "  bb.c12 = CyvaVel_7.server_identity". With the record owned by 7 instead, the
            // result is " CyvaVel_7.c12 =  bb.server_identity".
            if (viewJoin.categoryId == c1)
                return "  " + cc + "." + ColumnName(viewJoin.baseId) + " = CyvaVel_" + c2 + ".server_identity";
            return " CyvaVel_" + c2 + "." + ColumnName(viewJoin.baseId) + " =  " + cc + ".server_identity";
        }
    }
}
