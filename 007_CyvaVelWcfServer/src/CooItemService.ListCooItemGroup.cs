/*
 * Builds one SQL Server query that groups one category of a company's items, and returns each
 * grouped row as JSON text. First it reads the company's pattern definitions and index-column map,
 * moves conditions on other categories into a join list, and works out row-level access. Then it
 * builds three string fragments in step: inner select columns, outer aggregate columns and
 * group-by columns. The WHERE text comes from the search conditions, optionally shaped by a page
 * template, and values go into a shared parameter list whose names are numbered by one counter.
 * After execution each row is copied by position into a loaded type with properties v0, v1 and so
 * on, then serialized.
 */
using CyvaVel.Core;
using CyvaVel.WcfCommon;
using CyvaVel.WcfCommon.DTO;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using MIDALOR.COM.SQLWrap;
using Service = CyvaVel.WcfServer.ServerCore.Service;

namespace CyvaVel.WcfServer
{
    public partial class CooItemService : BaseService, ICooItemService
    {

        #region group condition get list  
        /// <summary>
        /// lgc drives the columns. Each entry's pTypeId picks whether its pattern is counted,
        /// summed, grouped or bucketed by date. After sorting by orderType, an entry's position
        /// gives both its SQL column order and the vN property it fills. listSC filters the rows,
        /// and a positive formatPageId can supply a WHERE template. companyId, Grole and Guser are
        /// read from the enclosing service rather than passed in.
        /// </summary>
        public List<string> ListCooItemGroup(List<SearchCondition> listSC, int categoryId,
            List<CooViewJoinDTO> listviewjoins,
            int pageId, int formatPageId, int maxSize, List<GroupCondition> lgc)
        {

            // All pattern definitions of the company across categories. Later steps compare each
            // pattern's categoryId with categoryId to tell base-table patterns from ones that need
            // a join.
            List<CooItemPatternDTO> companyPatterns = ServerCore.SCS.ListCompanyPatterns(companyId);
      
            // Clamps the row limit used by the final select top: 5000 becomes 1000, 3 becomes 10,
            // and 250 stays 250.
            maxSize = (maxSize > 1000) ? 1000 : maxSize;
            maxSize = (maxSize < 10) ? 10 : maxSize;

            // Maps a pattern id to its index column name. Every grouped pattern in indexedPatternIds
            // must be present here, or the indexer throws KeyNotFoundException.
            var indexMap = ServerCore.SCS.IndexColumnMapping(companyId);

            // Patterns with their own index column, looked up in indexMap, are read directly. Every
            // other pattern's value is cut out of a packed text column such as intSET with a regex.
            // Only patterns in this list can be bucketed by date.
            List<int> indexedPatternIds = indexMap.Keys.ToList();
            List<SqlParameter> parameters = new List<SqlParameter>();

            // Pairs every search condition with its pattern and keeps those whose pattern belongs
            // to another category, tagging each with that category as joinId. Conditions whose
            // patternId matches no pattern drop out here and stay in listSC.
            var joinSCs = listSC.SelectMany(s => companyPatterns.Where(a => a.ID == s.patternId), (s, pat) => new { Sc = s, Pattern = pat }).Where(d => d.Pattern.categoryId != categoryId).Select(d => new { joinId = (int?)d.Pattern.categoryId, sc = d.Sc }).ToList();

            if (joinSCs.Count > 0)
            {
                // Removes the join conditions from listSC so the base-table loop below never sees
                // them; the join section handles them instead.
                List<int> otherIds = joinSCs.Select(d => d.sc.patternId).ToList();
                listSC = listSC.Where(p => !otherIds.Contains(p.patternId)).ToList();
            }  

            // When true, the user sees every item of the category and no per-row user filter is
            // appended.
            bool hasAuth = false;

            var auths = ServerCore.SCS.ListCompanyItemAuth(companyId, categoryId);
            // Looks for a non-local auth entry whose groupId is, case-insensitively, one of the
            // ids in Grole. The first hit stops the loop.
            foreach (var grole in auths.Where(p => p.isLocal == false && p.groupId != null).Select(p => p.groupId).ToList())
            {
                var userGrole = Grole.ToLower();
                if (grole.HasValue && userGrole.Split(',').Contains(grole.ToString().ToLower()))
                {
                    hasAuth = true;
                    break;
                }
            }

            // Without group access, type 2 auth entries name patterns whose stored user must match
            // Guser. The null filter means the ?? 0 fallback never applies.
            List<int> userPatternIds = new List<int>();
            if (!hasAuth)
                userPatternIds = auths.Where(p => p.authType == 2 && p.guserId != null).Select(p => p.guserId ?? 0).ToList();

            // Top-level patterns named by local auth entries. Rows are later admitted when Guser
            // appears in the user group text for one of them.
            List<int> groupPatternIds = new List<int>();

            if (!hasAuth)
            {
                // parentPId of every local auth entry, used as the set of allowed top-level
                // patterns.
                var rootPats = auths.Where(p => p.isLocal).Select(p => p.parentPId).ToList();
                var topPats = companyPatterns.Where(p => p.parentPId == 0).ToList();

                foreach (var pattern in topPats)
                {
                    if (!listSC.Any(s => s.patternId == pattern.ID))
                    {
                        // Adds a placeholder condition for each top-level pattern no condition
                        // covers. Its val1 is blank, so it fails the case 19 test below and adds
                        // no filter by itself.
                        listSC.Add(new SearchCondition() { pTypeId = 19, val1 = "", patternId = pattern.ID });
                    }
                }
                                
                foreach (var pattern in topPats)
                {
                    if (rootPats.Contains(pattern.ID))
                    {
                        groupPatternIds.Add(pattern.ID);
                    }
                }

            }

            
            string sqlStr = string.Empty;
            string strWhere = string.Empty;

            // Maps each grouped pattern id to the id as text, which becomes the suffix of its
            // column alias. A pattern listed twice in lgc makes ToDictionary throw
            // ArgumentException, so each pattern can be grouped only once. An entry whose pattern
            // is not in companyPatterns gets no key, so later lookups for it throw.
            var asTableDict = lgc.SelectMany(p => companyPatterns, (p, d) => new { Group = p, Pattern = d }).Where(x => x.Pattern.ID == x.Group.patternId).Select(x => new KeyValuePair<int, string>(x.Group.patternId, x.Pattern.ID.ToString())).ToList().ToDictionary(k => k.Key, e => e.Value);
            
            // For each grouped pattern, builds the tail of its table alias: "a" for the base
            // category, giving table alias aa, or the category id for another one, giving
            // a7 for category 7. Combined with asTableDict, pattern 42 becomes column alias aa_42
            // or a7_42.
            var groupedPatterns = companyPatterns.SelectMany(p => lgc, (p, d) => new { Pattern = p, Group = d }).Where(x => x.Group.patternId == x.Pattern.ID).Select(x => new { patternId = x.Group.patternId, patternCategoryId = x.Pattern.categoryId, alias = x.Pattern.categoryId == categoryId ? "a" : x.Pattern.categoryId.ToString() }).ToList();
            var tableAliases = groupedPatterns.ToDictionary(k => k.patternId, e => e.alias);
            if (groupedPatterns.Any(s => s.patternCategoryId != categoryId)) //判断所有指标 是否和item在同一 分类
            {
     
                // Queues each grouped pattern from another category as a bare condition holding
                // only patternId. This makes sure its category is joined even when no search
                // condition names it.
                var otherSC = groupedPatterns.SelectMany(p => companyPatterns.Where(d => d.ID == p.patternId), (p, d) => new { ac = p, Pattern = d }).Where(p => p.ac.patternCategoryId != categoryId).Select(p => new { joinId = (int?)p.ac.patternCategoryId, sc = new SearchCondition() { patternId = p.Pattern.ID } }).ToList();
                joinSCs.AddRange(otherSC);

            }

            string partjoin = string.Empty;
            string selName = string.Empty;
            string sumName = string.Empty;
            // Default status filter for the base table. A pTypeId 15 condition replaces it with an
            // exact parameterized status.
            string statusCondition = " aa.status>0 ";

            // Sorting here fixes the column order in all three fragments and the vN index each
            // value is written to after the query.
            lgc = lgc.OrderBy(p => p.orderType).ToList();
            for (int i = 0; i < lgc.Count; i++)
            {

                // Each case appends to up to three fragments: sqlStr holds the inner select
                // columns, sumName the outer select list, and selName the group-by list. Columns
                // added to selName become group keys; those only in sumName must be aggregates.
                switch (lgc[i].pTypeId)
                {
                    // A count needs no inner column; the outer query counts the rows in each group
                    // as _count.
                    case 0:
                        sumName += ",count(*) as _count";
                        break;
                    case 2:
                        // Grouped integer: read from the index column when the pattern has one,
                        // otherwise extracted as a number from intSET.
                        if (indexedPatternIds.Contains(lgc[i].patternId))
                        {
                            sqlStr += ",a" + tableAliases[lgc[i].patternId] + "." + indexMap[lgc[i].patternId] + " as a" + tableAliases[lgc[i].patternId] + "_" + asTableDict[lgc[i].patternId];
                        }
                        else
                        {
                            // The regex takes the text between "<id:" and "/>". For pattern 42 it
                            // captures what follows <42: up to the next slash or closing bracket,
                            // and the result is converted to INT.
                            sqlStr += ", Convert(INT,[dbo].[ufn_RegexMatchNumberic](a" + tableAliases[lgc[i].patternId] + ".intSET,'(?<=<" + lgc[i].patternId.ToString() + ":)[^\\/>]+(?=\\/>)')) as a" + tableAliases[lgc[i].patternId] + "_" + asTableDict[lgc[i].patternId];
                        }
                        // The outer select turns nulls into 0, while the raw value stays the group
                        // key.
                        sumName += ",isnull(a" + tableAliases[lgc[i].patternId] + "_" + asTableDict[lgc[i].patternId] + ",0) as a" + tableAliases[lgc[i].patternId] + "_" + asTableDict[lgc[i].patternId];
                        selName += ",a" + tableAliases[lgc[i].patternId] + "_" + asTableDict[lgc[i].patternId];
                        break;
                    // Same extraction as case 2, but the value is summed per group instead of
                    // grouped, so it is not added to selName.
                    case 3:

                        if (indexedPatternIds.Contains(lgc[i].patternId))
                        {
                            sqlStr += ",a" + tableAliases[lgc[i].patternId] + "." + indexMap[lgc[i].patternId] + " as a" + tableAliases[lgc[i].patternId] + "_" + asTableDict[lgc[i].patternId];
                        }
                        else
                        {
                            sqlStr += ", Convert(INT,[dbo].[ufn_RegexMatchNumberic](a" + tableAliases[lgc[i].patternId] + ".intSET,'(?<=<" + lgc[i].patternId.ToString() + ":)[^\\/>]+(?=\\/>)')) as a" + tableAliases[lgc[i].patternId] + "_" + asTableDict[lgc[i].patternId];
                        }
                        sumName += ", isnull(sum(a" + tableAliases[lgc[i].patternId] + "_" + asTableDict[lgc[i].patternId] + "),0) as  a" + tableAliases[lgc[i].patternId] + "_" + asTableDict[lgc[i].patternId];
                        break;
                    // Groups by the workflowId column of the item's table; a null workflow shows
                    // as 0.
                    case 13:
                        sqlStr += ",a" + tableAliases[lgc[i].patternId] + ".workflowId as a" + tableAliases[lgc[i].patternId] + "_" + asTableDict[lgc[i].patternId];
                        sumName += ",isnull(a" + tableAliases[lgc[i].patternId] + "_" + asTableDict[lgc[i].patternId] + ",0) as a" + tableAliases[lgc[i].patternId] + "_" + asTableDict[lgc[i].patternId];
                        selName += ",a" + tableAliases[lgc[i].patternId] + "_" + asTableDict[lgc[i].patternId];

                        break;
                    // Groups by a user id. Without an index column, the text from userSET is
                    // converted to uniqueidentifier, which the row mapping below casts to Guid.
                    case 12:
                        if (indexedPatternIds.Contains(lgc[i].patternId))
                        {
                            sqlStr += ",a" + tableAliases[lgc[i].patternId] + "." + indexMap[lgc[i].patternId] + " as a" + tableAliases[lgc[i].patternId] + "_" + asTableDict[lgc[i].patternId];
                        }
                        else
                        {
                            sqlStr += ", Convert(uniqueidentifier,[dbo].[ufn_RegexMatch](a" + tableAliases[lgc[i].patternId] + ".userSET,'(?<=<" + lgc[i].patternId.ToString() + ":)[^\\/>]+(?=\\/>)')) as a" + tableAliases[lgc[i].patternId] + "_" + asTableDict[lgc[i].patternId];
                        }
                        sumName += ",a" + tableAliases[lgc[i].patternId] + "_" + asTableDict[lgc[i].patternId];
                        selName += ",a" + tableAliases[lgc[i].patternId] + "_" + asTableDict[lgc[i].patternId];
                        break;
                    // A decimal value summed per group, read from floatSET as decimal(18,4) when
                    // the pattern has no index column.
                    case 4:
                        if (indexedPatternIds.Contains(lgc[i].patternId))
                        {
                            sqlStr += ",a" + tableAliases[lgc[i].patternId] + "." + indexMap[lgc[i].patternId] + " as a" + tableAliases[lgc[i].patternId] + "_" + asTableDict[lgc[i].patternId];
                        }
                        else
                        {
                            sqlStr += ", Convert(decimal(18,4),[dbo].[ufn_RegexMatchNumberic](a" + tableAliases[lgc[i].patternId] + ".floatSET,'(?<=<" + lgc[i].patternId.ToString() + ":)[^\\/>]+(?=\\/>)')) as a" + tableAliases[lgc[i].patternId] + "_" + asTableDict[lgc[i].patternId];
                        }
                        sumName += ", isnull(sum(a" + tableAliases[lgc[i].patternId] + "_" + asTableDict[lgc[i].patternId] + "),0) as  a" + tableAliases[lgc[i].patternId] + "_" + asTableDict[lgc[i].patternId];
                        break;
                    // Groups by a text value from stringSET; the outer select turns nulls into an
                    // empty string.
                    case 5:
                        sqlStr += ",[dbo].[ufn_RegexMatch](a" + tableAliases[lgc[i].patternId] + ".stringSET,'(?<=<" + lgc[i].patternId.ToString() + ":)[^\\/>]+(?=\\/>)') as a" + tableAliases[lgc[i].patternId] + "_" + asTableDict[lgc[i].patternId];
                        sumName += ", isnull(a" + tableAliases[lgc[i].patternId] + "_" + asTableDict[lgc[i].patternId] + ",'') as a" + tableAliases[lgc[i].patternId] + "_" + asTableDict[lgc[i].patternId];
                        selName += ",a" + tableAliases[lgc[i].patternId] + "_" + asTableDict[lgc[i].patternId];
                        break;
                    // Date bucket: only patterns in indexedPatternIds produce a column, and Format picks
                    // year, quarter, month, week or day. Any other Format, or a pattern outside
                    // indexedPatternIds, adds nothing.
                    case 6:
                        switch (lgc[i].Format)
                        {
                            case (int)Format.Year:
                                if (indexedPatternIds.Contains(lgc[i].patternId))
                                {
                                    // datediff from 0 counts whole periods since the SQL Server
                                    // base date, so every date in the same year gets the same
                                    // _year number. The outer dateAdd turns that number back into
                                    // the first day of the period. A date 115 years past the base
                                    // gives _year 115 and maps to the start of that year.
                                    sqlStr += ", datediff (year, 0,a" + tableAliases[lgc[i].patternId] + "." + indexMap[lgc[i].patternId] + ")  as _year";
                                    sumName += ",  dateAdd (year, _year,0) as a" + tableAliases[lgc[i].patternId] + "_" + asTableDict[lgc[i].patternId];
                                    // Groups on the bucket number, not on the rebuilt date.
                                    selName += " ,_year";
                                }
                                break;
                            case (int)Format.Season:

                                if (indexedPatternIds.Contains(lgc[i].patternId) && indexedPatternIds.Contains(lgc[i].patternId))
                                {
                                    sqlStr += ", datediff (quarter, 0,a" + tableAliases[lgc[i].patternId] + "." + indexMap[lgc[i].patternId] + ")  as _season";
                                    sumName += ",  dateAdd (quarter, _season,0) as a" + tableAliases[lgc[i].patternId] + "_" + asTableDict[lgc[i].patternId];
                                    selName += " ,_season";
                                }
                                break;
                            case (int)Format.Month:
                                if (indexedPatternIds.Contains(lgc[i].patternId) && indexedPatternIds.Contains(lgc[i].patternId))
                                {
                                    sqlStr += ", datediff (month, 0,a" + tableAliases[lgc[i].patternId] + "." + indexMap[lgc[i].patternId] + ")  as _month";
                                    sumName += ",  dateAdd (month, _month,0) as a" + tableAliases[lgc[i].patternId] + "_" + asTableDict[lgc[i].patternId];
                                    selName += " ,_month";
                                }
                                break;
                            case (int)Format.Week:
                                if (indexedPatternIds.Contains(lgc[i].patternId) && indexedPatternIds.Contains(lgc[i].patternId))
                                {
                                    sqlStr += ", datediff (week, 0,a" + tableAliases[lgc[i].patternId] + "." + indexMap[lgc[i].patternId] + ")  as _week";
                                    sumName += ",  dateAdd (week, _week,0) as a" + tableAliases[lgc[i].patternId] + "_" + asTableDict[lgc[i].patternId];
                                    selName += " ,_week";
                                }
                                break;
                            case (int)Format.Day:
                                if (indexedPatternIds.Contains(lgc[i].patternId) && indexedPatternIds.Contains(lgc[i].patternId))
                                {
                                    sqlStr += ", datediff (day, 0,a" + tableAliases[lgc[i].patternId] + "." + indexMap[lgc[i].patternId] + ")  as _day";
                                    sumName += ",  dateAdd (day, _day,0) as a" + tableAliases[lgc[i].patternId] + "_" + asTableDict[lgc[i].patternId];
                                    selName += " ,_day";
                                }
                                break;


                        }
                        break;
                }
            }


            // Says whether the WHERE text starts from a page template in formatTemplate instead of from an
            // empty string.
            bool formatQuery = false;

            string formatTemplate = string.Empty;

            if (formatPageId > 0)
            {
                // The company's page events. The one with ID formatPageId supplies eventSource as
                // the template when CheckForValid accepts it.
                var pageEvents = ServerCore.SCS.ListCompanyPageEvent(companyId);

                if (formatPageId > 0)
                {
                    var formatEvents = pageEvents.Where(p => p.ID == formatPageId).ToList();
                    if (formatEvents.Count > 0 && !string.IsNullOrWhiteSpace(formatEvents[0].eventSource) && Service.common.CheckForValid(formatEvents[0].eventSource))
                    {
                        formatTemplate = formatEvents[0].eventSource;
                        formatQuery = true;
                    }
                }
            }

            if (formatQuery)
            {
                // Finds template pieces like "[12] = {3}": group 1 is a pattern id, group 2 an
                // optional operator, and group 3 the placeholder number.
                var placeholderRegex = new System.Text.RegularExpressions.Regex(@"\[(\d+)\]\s+(=|<|>|in|like)?\s*?\{(\d+)\}");

                var placeholders = placeholderRegex.Matches(formatTemplate);
                var placeholderPatterns = new Dictionary<int, int>();
                for (int j = 0; j < placeholders.Count; j++)
                {

                    // Keyed by placeholder number, with the pattern id as value. A placeholder
                    // number used again in the template keeps one entry.
                    placeholderPatterns[Convert.ToInt32(placeholders[j].Groups[3].Value)] = Convert.ToInt32(placeholders[j].Groups[1].Value);

                }
                var searchedPatternIds = listSC.Select(p => p.patternId).Distinct().ToList();

                // For every template pattern that no search condition uses, its piece of the form
                // "[digits] {placeholder}" is replaced with 1=1, so that clause always holds.
                foreach (var placeholder in placeholderPatterns.Where(f => !searchedPatternIds.Contains(f.Value)).Select(k => k.Key).ToList())
                {
                    formatTemplate = Regex.Replace(formatTemplate, "\\[\\d+\\]\\s+\\{" + placeholder + "\\}", "1=1");
                }

                // The edited template becomes the starting WHERE text handed to the sqlReplace
                // calls below.
                strWhere = formatTemplate;
            }

            // 0 marks base-table conditions; the join section passes the joined category id
            // instead.
            int joinCategoryId = 0;
            // Counter for the parameter names @_p1, @_p2 and so on. It rises once per condition
            // here and is passed by ref, so helpers can raise it further and later names stay
            // unique. The join and access sections keep counting from where this loop ends.
            int paramIndex = 0;
            foreach (var condition in listSC)
            {
                paramIndex++;

                // Each case checks that val1 has the shape its type needs before calling
                // sqlReplace. A condition that fails the check, or a pTypeId with no case, adds no
                // filter.
                switch (condition.pTypeId)
                {
                    case 1:
                        //textbox search type
                        if (condition.val1 != null && !string.IsNullOrWhiteSpace(condition.val1.ToString()))
                        {
                            strWhere = Service.common.sqlReplace(indexedPatternIds, indexMap, strWhere, condition, joinCategoryId, formatQuery, ref parameters, ref paramIndex);
                        }
                        break;
                    case 13:
                    case 17:
                    case 20:

                        // Lists of integers, where a value of exactly "0" means no filter.
                        if (condition.val1 != null && !(condition.val1.ToString() == "0") && condition.val1.ToString().IsSplitInt())
                        {
                            strWhere = Service.common.sqlReplace(indexedPatternIds, indexMap, strWhere, condition, joinCategoryId, formatQuery, ref parameters, ref paramIndex);
                        }
                        break;
                    case 12:

                        if (condition.val1 != null && condition.val1.ToString().IsSplitGuid())
                        {
                            strWhere = Service.common.sqlReplace(indexedPatternIds, indexMap, strWhere, condition, joinCategoryId, formatQuery, ref parameters, ref paramIndex);
                        }
                        break;
                    // Status condition: the value is bound as an integer parameter and replaces
                    // the default status>0 filter. If several appear, the last one wins.
                    case 15:
                        parameters.Add(Service.common.MakeParaInt("@_p" + paramIndex, condition.val1));
                        statusCondition = " aa.status= @_p" + paramIndex;
                        break;
                    case 5:
                    case 7:
                        {
                            if (condition.val1 != null && !string.IsNullOrWhiteSpace(condition.val1.ToString()))
                            {
                                strWhere = Service.common.sqlReplace(indexedPatternIds, indexMap, strWhere, condition, joinCategoryId, formatQuery, ref parameters, ref paramIndex);
                            }

                            break;

                        }
                    case 2:
                    case 3:
                        {

                            if (condition.val1 != null && condition.val1.ToString().IsSplitInt())
                            {
                                strWhere = Service.common.sqlReplace(indexedPatternIds, indexMap, strWhere, condition, joinCategoryId, formatQuery, ref parameters, ref paramIndex);
                            }
                            break;
                        }
                    case 19:
                        {

                            // Needs a non-blank list of Guids. The placeholders added for
                            // top-level patterns have a blank val1 and stop here.
                            if (condition.val1 != null && !string.IsNullOrWhiteSpace(condition.val1.ToString()) && condition.val1.ToString().IsSplitGuid())
                            {
                                strWhere = Service.common.sqlReplace(indexedPatternIds, indexMap, strWhere, condition, joinCategoryId, formatQuery, ref parameters, ref paramIndex);
                            }
                            break;

                        }
                    case 4:
                        {

                            if (condition.val1 != null && !string.IsNullOrWhiteSpace(condition.val1.ToString()) && condition.val1.ToString().IsDouble())
                            {
                                strWhere = Service.common.sqlReplace(indexedPatternIds, indexMap, strWhere, condition, joinCategoryId, formatQuery, ref parameters, ref paramIndex);
                            }
                            break;

                        }
                    case 6:
                        {
                            if (condition.val1 != null && !string.IsNullOrWhiteSpace(condition.val1.ToString()))
                            {
                                DateTime dt;
                                // Accepts the value when IsDateTIme approves it or
                                // DateTime.TryParse can parse it; dt itself is never used.
                                if (condition.val1.ToString().IsDateTIme() || (DateTime.TryParse(condition.val1.ToString(), out dt)))
                                {
                                    strWhere = Service.common.sqlReplace(indexedPatternIds, indexMap, strWhere, condition, joinCategoryId, formatQuery, ref parameters, ref paramIndex);
                                }
                            }

                            break;
                        }
                    // An orderBy without val1 passes the outer test but adds nothing here.
                    case 16:
                        {

                            if (condition.val1 != null || condition.orderBy != null)
                            {
                                if (condition.val1 != null)
                                {
                                    strWhere = Service.common.sqlReplace(indexedPatternIds, indexMap, strWhere, condition, joinCategoryId, formatQuery, ref parameters, ref paramIndex);
                                }
                            }

                            break;

                        }
                    // Tree filter: val1 is a parent id and val2 holds "root,depth". With val1 8
                    // and val2 "15,2", it adds aa.parentId = MappingId(8, categoryId), aa.rootId =
                    // MappingId(15, categoryId) and isnull(aa.depth,0) <=2.
                    case 18:
                        if (condition.val1 != null || condition.val2 != null)
                        {
                            if (condition.val1 != null && condition.val1.ToString().IsInt())
                            {
                                strWhere = Service.common.sqlReplace(strWhere, condition, " aa.parentId = " + MappingId(Convert.ToInt32(condition.val1), categoryId), formatQuery);
                            }

                            if (condition.val2 != null)
                            {
                                var treeParts = condition.val2.ToString().Split(',');
                                // A root of 0 or less is ignored. The depth text is checked with
                                // IsInt before it is written into the SQL.
                                if (treeParts.Length > 0 && treeParts[0].IsInt() && Convert.ToInt32(treeParts[0]) > 0)
                                {
                                    strWhere = Service.common.sqlReplace(strWhere, condition, " aa.rootId = " + MappingId(Convert.ToInt32(treeParts[0]), categoryId), formatQuery);
                                }

                                if (treeParts.Length > 1 && treeParts[1].IsInt() )
                                {
                                    strWhere = Service.common.sqlReplace(strWhere, condition, " isnull(aa.depth,0) <=" + treeParts[1].ToString(), formatQuery);
                                }
                            }



                        }

                        break;

                }
            }



            #region join
            //item join  ===============
            if (joinSCs.Count > 0)
            {
                // Each joined category is handled once, however many conditions point to it.
                foreach (var otherCategoryId in joinSCs.Where(p => p.joinId.HasValue).Select(p => p.joinId.Value).Distinct().ToList())
                {
                    // Takes the patterns with an index column, as indexedPatternIds does, and their map,
                    // but for the joined category, so sqlReplace2 gets that category's index
                    // columns.
                    var joinIndexMap = ServerCore.SCS.IndexColumnMapping(companyId, otherCategoryId);
                    var joinIndexedPatternIds = joinIndexMap.Keys.ToList();

                    // The link table CooItemJoin is joined once as jjj, mapping a base item
                    // (baseId) to a joined item (joinId). The Contains test stops a second copy
                    // being added for the next category.
                    if (!partjoin.Contains("jjj"))
                        partjoin += " inner join  [dbo].[CooItemJoin] jjj on aa.ID= jjj.baseId ";

                    var otherSCs = joinSCs.Where(p => p.joinId == otherCategoryId).Select(p => p.sc).ToList();

                    // The joined item gets alias a plus its category id, such as a7. This
                    // matches the "a" plus tableAliases prefix used for its columns in the select.
                    partjoin = partjoin + "inner join   [dbo].[CooItem] a" + otherCategoryId.ToString() + " on jjj.joinId =  a" + otherCategoryId.ToString() + ".ID ";

                    // Handles the conditions for this category only. paramIndex keeps rising, so their
                    // parameter names follow the base-table ones.
                    foreach (var condition in otherSCs)
                    {
                        paramIndex++;
                        switch (condition.pTypeId)
                        {
                            case 1:
                                //textbox search type
                                if (condition.val1 != null && !string.IsNullOrWhiteSpace(condition.val1.ToString()))
                                {
                                    strWhere = Service.common.sqlReplace2(joinIndexedPatternIds, joinIndexMap, strWhere, condition, otherCategoryId, formatQuery, ref parameters, ref paramIndex);
                                }
                                break;
                            case 13:
                            case 17:
                            case 20:

                                if (condition.val1 != null && !(condition.val1.ToString() == "0") && condition.val1.ToString().IsSplitInt())
                                {
                                    strWhere = Service.common.sqlReplace2(joinIndexedPatternIds, joinIndexMap, strWhere, condition, otherCategoryId, formatQuery, ref parameters, ref paramIndex);
                                }
                                break;
                            case 12:

                                if (condition.val1 != null && condition.val1.ToString().IsGuid())
                                {
                                    strWhere = Service.common.sqlReplace2(joinIndexedPatternIds, joinIndexMap, strWhere, condition, otherCategoryId, formatQuery, ref parameters, ref paramIndex);
                                }
                                break;
                            case 15:
                                // For joined items, the status check is appended as plain text
                                // without a parameter.
                                strWhere = strWhere + " and a" + otherCategoryId + ".status >0 ";
                                break;
                            case 5:
                            case 7:
                                {
                                    if (condition.val1 != null && !string.IsNullOrWhiteSpace(condition.val1.ToString()))
                                    {
                                        strWhere = Service.common.sqlReplace2(joinIndexedPatternIds, joinIndexMap, strWhere, condition, otherCategoryId, formatQuery, ref parameters, ref paramIndex);
                                    }

                                    break;

                                }
                            case 2:
                            case 3:
                                {

                                    if (condition.val1 != null && condition.val1.ToString().IsInt())
                                    {
                                        strWhere = Service.common.sqlReplace2(joinIndexedPatternIds, joinIndexMap, strWhere, condition, otherCategoryId, formatQuery, ref parameters, ref paramIndex);
                                    }
                                    break;
                                }
                            case 19:
                                {

                                    if (condition.val1 != null && !string.IsNullOrWhiteSpace(condition.val1.ToString()) && condition.val1.ToString().IsSplitGuid())
                                    {
                                        strWhere = Service.common.sqlReplace2(joinIndexedPatternIds, joinIndexMap, strWhere, condition, otherCategoryId, formatQuery, ref parameters, ref paramIndex);
                                    }
                                    break;

                                }
                            case 4:
                                {

                                    if (condition.val1 != null && !string.IsNullOrWhiteSpace(condition.val1.ToString()) && condition.val1.ToString().IsDouble())
                                    {
                                        strWhere = Service.common.sqlReplace2(joinIndexedPatternIds, joinIndexMap, strWhere, condition, otherCategoryId, formatQuery, ref parameters, ref paramIndex);
                                    }
                                    break;

                                }
                            case 6:
                                {
                                    if (condition.val1 != null && !string.IsNullOrWhiteSpace(condition.val1.ToString()) && condition.val1.ToString().IsDateTIme())
                                    {
                                        strWhere = Service.common.sqlReplace2(joinIndexedPatternIds, joinIndexMap, strWhere, condition, otherCategoryId, formatQuery, ref parameters, ref paramIndex);
                                    }

                                    break;
                                }
                        }
                    }
                }
            }

    
            #endregion
            
           


            // With group access, the query is limited only by company, category, status and the
            // search conditions.
            if (hasAuth)
            {
                // Trim removes the leading commas left by the column fragments, so the list starts
                // with a column.
                sqlStr = "select  " + sqlStr.Trim(',') + "  from  [dbo].[CooItem] aa " + partjoin + "  where aa.companyId=" + companyId + " and aa.categoryId=" + categoryId + " and " + statusCondition + strWhere;
            }
            else
            {
                // Without group access, an extra parenthesized block is opened and then filled
                // from userPatternIds and groupPatternIds. It is closed after both loops.
                sqlStr = "select    " + sqlStr.Trim(',') + " from  [dbo].[CooItem] aa  " + partjoin + "  where aa.companyId=" + companyId + " and aa.categoryId=" + categoryId + " and  " + statusCondition + strWhere+ " and ( 2=2  ";

                var strAuth = string.Empty;
                foreach (var userPatternId in userPatternIds)
                {
                    // A user pattern with an index column is compared to a Guid parameter.
                    // Otherwise userSET text is matched with LIKE against the pattern's <id:
                    // marker. Each branch adds one parameter under the next paramIndex number.
                    if (indexMap.Keys.Contains(userPatternId))
                    {
                        paramIndex++;
                        parameters.Add(Service.common.MakeParaGuid("@_p" + paramIndex, Guser));
                        strAuth += string.IsNullOrWhiteSpace(strAuth) ? " aa." + indexMap[userPatternId] + " = @_p" + paramIndex : " or  aa." + indexMap[userPatternId] + " = @_p" + paramIndex;
                    }
                    else
                    {
                        paramIndex++;
                        parameters.Add(Service.common.MakePara2("@_p" + paramIndex, Guser.ToString()));
                        strAuth += string.IsNullOrWhiteSpace(strAuth) ? " aa.userSET like '%<" + userPatternId + ":' + @_p" + paramIndex + " + '%' " : " or   aa.userSET like '%<" + userPatternId + ":' + @_p" + paramIndex + " + '%' ";
                    }
                }

                // Admits rows by top-level pattern through the user group text, each adding
                // another parameter.
                foreach (var groupPatternId in groupPatternIds)
                {
                    paramIndex++;
                    parameters.Add(Service.common.MakePara2("@_p" + paramIndex, Guser.ToString()));
                    strAuth += string.IsNullOrWhiteSpace(strAuth) ? " aa.userGroupSET like '%<" + groupPatternId+":%' + @_p" + paramIndex + " + '%' " : " or   aa.userGroupSET like '%<" + groupPatternId + ":%' + @_p" + paramIndex + " + '%' ";
                
                }

                // Closes the block opened with 2=2; the entries, when there are any, are joined
                // to it as one or-group.
                sqlStr = sqlStr + (string.IsNullOrWhiteSpace(strAuth) ? "" : " and (" + strAuth + " )") + " )";
            }


            // Drops leading separators so each list starts with a name. ",count(*) as
            // _count,isnull(...)" becomes "count(*) as _count,isnull(...)", and ", isnull(sum("
            // becomes "isnull(sum(".
            sumName = Regex.Replace(sumName, @"^[^_a-zA-Z\d]+", "");
            selName = Regex.Replace(selName, @"^[^_a-zA-Z\d]+", "");
            // The filtered rows become subquery zz. The outer query groups them by selName and
            // returns at most maxSize groups.
            sqlStr = "select top " + maxSize + " " + sumName + " from (" + sqlStr + " ) as zz  group by   " + selName;



            //order by
            var orderGroup = lgc.Find(p => p.orderType == 1);
            // orderPatternId is the pattern of the first lgc entry with orderType 1. A value of 0 means there
            // is no such entry, or it has patternId 0, and the query falls back to ordering by
            // group size.
            int orderPatternId = 0;
            if (orderGroup != null)
                orderPatternId = orderGroup.patternId;
            if (orderPatternId > 0)
            {
                // A date bucket orders by its period number ascending, oldest first. Other columns
                // order by their alias descending.
                if (orderGroup.Format > 0)
                {
                    switch (orderGroup.Format)
                    {
                        case (int)Format.Year:
                            sqlStr += "  order by _year asc";
                            break;
                        case (int)Format.Season:
                            sqlStr += "  order by _season asc";
                            break;
                        case (int)Format.Month:
                            sqlStr += "  order by _month asc";
                            break;
                        case (int)Format.Week:
                            sqlStr += "  order by _week asc";
                            break;
                        case (int)Format.Day:
                            sqlStr += "  order by _day asc";
                            break;
                    }
                }
                else
                {
                    sqlStr = sqlStr + "  order by a" + tableAliases[orderPatternId] + "_" + asTableDict[orderPatternId] + " desc";
                }

            }
            else
            {
                // Largest groups first when no column is chosen.
                sqlStr += "  order by count(*) desc ";
            }

            //execute summary sql


            var tables = DataProvider.GetDataSet(sqlStr, dbString(), parameters.ToArray());

            // Company users, used to turn a grouped user id into a cUser object.
            var companyUsers = ServerCore.SCS.ListCompanyUsers(companyId);
            var colLen = lgc.Count;

            // Loads a type named after the number of lgc entries, for example StupidDynamic_3 for
            // three entries. Passing true makes GetType throw when no such type exists. Properties
            // v0 up to one less than that count are set by name below.
            Type type = Type.GetType("CyvaVel.Core.StupidDynamic_" + colLen.ToString() + ",CyvaVel.Core", true);

            var result = new List<String>();

            // Each row becomes one new instance, filled in lgc order and serialized to one string.
            for (int j = 0; j < tables.Tables[0].Rows.Count; j++)
            {
                object instance = Activator.CreateInstance(type);
                var row = tables.Tables[0].Rows[j];

                string columnName = string.Empty;
                int columnCount = 0;
                foreach (var groupCondition in lgc)
                {
                    // columnName is rebuilt only for entries with a pattern; case 0 reads _count
                    // and needs none.
                    if(groupCondition.patternId>0)
                    columnName = "a" + tableAliases[groupCondition.patternId] + "_" + asTableDict[groupCondition.patternId];

                    switch (groupCondition.pTypeId)
                    {
                        case 0:
                            // columnCount, not the pattern, picks the property: the first entry
                            // fills v0, the second v1, and so on.
                            instance.GetType().GetProperty("v" + columnCount.ToString()).SetValue(instance, Convert.ToInt32(row["_count"]), null);
                            break;
                        case 2:
                            instance.GetType().GetProperty("v" + columnCount.ToString()).SetValue(instance, Convert.ToInt32(row[columnName]), null);
                            break;
                        case 3:
                            instance.GetType().GetProperty("v" + columnCount.ToString()).SetValue(instance, Convert.ToInt32(row[columnName]), null);
                            break;
                        case 4:
                            instance.GetType().GetProperty("v" + columnCount.ToString()).SetValue(instance, Convert.ToDecimal(row[columnName]), null);
                            break;
                        case 5:
                            instance.GetType().GetProperty("v" + columnCount.ToString()).SetValue(instance, row[columnName].ToString(), null);
                            break;
                        case 6:
                            // The date bucket value is stored as the query returns it, without
                            // conversion.
                            instance.GetType().GetProperty("v" + columnCount.ToString()).SetValue(instance, row[columnName], null);
                            break;
                        case 12:
                            var user = new cUser();

                            // A null user id, or one not found in companyUsers, leaves an empty
                            // cUser in the property.
                            if (row[columnName] != DBNull.Value)
                            {
                                // The cast to Guid needs the column value to be a
                                // uniqueidentifier.
                                var initiators = companyUsers.Where(d => d.UserId == ((Guid)row[columnName])).ToList();
                                if (initiators.Count > 0)
                                {
                                    user = initiators[0];
                                }
                            }

                            instance.GetType().GetProperty("v" + columnCount.ToString()).SetValue(instance, user, null);
                            break;
                        case 13:

                            instance.GetType().GetProperty("v" + columnCount.ToString()).SetValue(instance, Convert.ToInt32(row[columnName]), null);
                            break;
                    }
                    // Advances for every entry, including ones no case handles, so positions stay
                    // aligned with lgc.
                    columnCount++;
                }
                // The instance is serialized with Json.NET and passed through FilterNull before
                // being added.
                result.Add(FilterNull(JsonConvert.SerializeObject(instance)));
            }

            // One JSON string per group row, in the order the query returned them.
            return result;
        }

        #endregion
    }
}
