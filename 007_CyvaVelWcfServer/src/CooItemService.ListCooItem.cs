/*
 * Answers a paged, filtered item query for one category of the current company by building one SQL
 * batch as text and reading its five result sets. Each search condition becomes where-clause text,
 * order-by text and SqlParameters according to its pTypeId. Conditions aimed at another category
 * become inner joins through CooItemJoin instead. Unless one of the caller's roles grants the
 * special item right, a row-level access clause is added. An optional page event adds a statistics
 * expression to the count query, and an optional format page supplies a where template. The
 * results become JSON rows for the page and, through ret2, keyed rows of linked categories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CyvaVel.WcfCommon;
using CyvaVel.Data;

using CyvaVel.WcfServer.ServerCore;
using CyvaVel.Core;
using System.Data;
using System.Data.SqlClient;
using CyvaVel.WcfCommon.DTO;
using Newtonsoft.Json;
using MIDALOR.COM.SQLWrap;


namespace CyvaVel.WcfServer
{
    /// <summary>
    /// 云查询服务
    /// </summary>
    public partial class CooItemService : BaseService, ICooItemService
    {
       
      
        /// <summary>
        /// 集合查询元素
        /// </summary>
        /// <param name="listSC"></param> 搜索条件
        /// <param name="categoryId"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="listPatterns"></param>
        /// <returns></returns>
        public DynamicPage ListCooItem(List<SearchCondition> listSC, int categoryId, int pageIndex, int pageSize, List<CooItemPatternDTO> listPatterns,List<CooViewJoinDTO> listviewjoins, out Dictionary<string, string> ret2,int pageId,int formatPageId)
        {

            // Every pattern of the category. It is used to find group patterns for the access
            // clause and to resolve the bracketed names in a statistics expression.
            var allPatterns = SCS.ListCompanyCategoryPatterns(companyId, categoryId);
            //自身映射组列
            var indexMap = SCS.IndexColumnMapping(companyId, categoryId);
            //指数列
            var indexedPatternIds = indexMap.Keys.ToList();
            // T 搜索参数
            var sqlPara = new List<SqlParameter>();
            // Pairs every condition with every view join and keeps those that name another
            // category, so a condition appears once per view join. With no view joins the result
            // is empty, and such conditions then stay in listSC for the main switch.
            var otherCategoryPatterns = listSC.SelectMany(an => listviewjoins, (n, m) => new { sc = n, jid = m }).Where(z => z.sc.otherCategoryId != null).Select(an => new { otherCategoryId = an.sc.otherCategoryId, sc = an.sc }).ToList();

            if (otherCategoryPatterns.Count > 0)
            {
                var otherIds = otherCategoryPatterns.Select(an => an.sc.patternId).ToList();
                // Removes those conditions from the main list by patternId. They are then applied
                // only against the joined category's alias further down, never against aa.
                listSC = listSC.Where(an => !otherIds.Contains(an.patternId)).ToList();
            }

            //待返回数据
            Dictionary<string, string> relatedRows = new Dictionary<string, string>();
            // Switches sorting to the root-item join, both in the switch and in the default
            // ordering after it.
            bool otherCategorySearch = false;

            // Conditions with an otherCategoryId are already removed whenever a view join exists,
            // so this flag can only become true when listviewjoins is empty.
            if (listSC.Any(an => an.otherCategoryId > 0))
            {
                otherCategorySearch = true;
            }


            // Clamps paging: a pageIndex below 1 becomes 1, and a pageSize below 6 becomes 6.
            if (pageIndex < 1)
            {
                pageIndex = 1;
            }

            if (pageSize < 6)
            {
                pageSize = 6;
            }

            // These are the bounds of the row window over ROW_NUMBER. Example: pageIndex 3 with
            // pageSize 10 gives 20 and 30, so rows with RowNum 21 to 30 are returned.
            var beginIndex = (pageIndex - 1) * pageSize;
            var endIndex = pageIndex * pageSize;


            // Set when any of the caller's roles holds the special item right; the access clause
            // is then left out entirely.
            var hasItemSpecialRole = false;

            // The item-level rights of this category decide both the role bypass and which
            // patterns must hold the current user.
            var itemAuths = SCS.ListCompanyItemAuth(companyId,categoryId);


            foreach (var entityId in itemAuths.Where(an => an.itemSpecial == true).Select(an=>an.entityId).ToList())
            {
                var roles = Grole.ToLower();
                // Grole is split on commas and compared as lowercase text with the entityId of
                // each itemSpecial right; the first match ends the search.
                if (entityId != null && roles.Split(',').Contains(entityId.ToString().ToLower()))
                {
                    hasItemSpecialRole = true;
                    break;
                }
            }
            // Without the bypass, the patterns named by authModify rights (their parentItemAttrid)
            // must hold Guser for a row to be visible.
            var pAuthUserId = new List<int>();
            if (!hasItemSpecialRole)
            {
                pAuthUserId = itemAuths.Where(an => an.authModify == true).Select(an => an.parentItemAttrid).ToList();
            }
          
            List<int> pAuthUserGrupId = new List<int>();

            if (!hasItemSpecialRole)
            {
                var userGroupItemAuthIds = itemAuths.Where(an => an.authModify == true).Select(an => an.parentItemAttrid).ToList();
                // Patterns of types 13, 17, 12 and 20 are the candidates for group-based access.
                var groupPatterns = allPatterns.Where(an => an.pTypeId == 13 || an.pTypeId == 17 || an.pTypeId == 12 || an.pTypeId == 20).ToList();
                foreach (var pattern in groupPatterns)
                {

                    // Adds an empty pTypeId 19 condition for each candidate pattern that is not
                    // already searched. The blank val1 stops case 19 from adding a filter, but
                    // these entries still count as searched patterns in the format-template step.
                    if (!listSC.Any(an=>an.patternId==pattern.ID ))
                    {
                        SearchCondition sc = new SearchCondition();
                        sc.pTypeId = 19;
                        sc.val1 = "";
                        sc.patternId = pattern.ID;
                        listSC.Add(sc);
                    }
                }

                // Group patterns that also carry an authModify right are later tested against
                // userGroupSET in the access clause.
                foreach (var pattern in groupPatterns)
                {
                    if (userGroupItemAuthIds.Contains(pattern.ID))
                        pAuthUserGrupId.Add(pattern.ID);
                }
            }

            // Parts of the final query: strJoins holds the inner joins to other categories,
            // strRootJoin the optional join to the root item used for sorting, and strWhere the
            // accumulated conditions.
            var strSql = string.Empty;
            var strJoins = string.Empty;
            var strRootJoin = string.Empty;
            var strWhere = string.Empty;
            // aa.indexId also marks that no explicit sort was chosen; the check after the loop
            // replaces it with a default.
            var strOrderby = "aa.indexId";
            var strColumns = string.Empty;
            // Default row test, which keeps only items with a positive status; case 15 can replace
            // it.
            var strJoinCol = " aa.status>0 ";
            // strAdd fills @ids with the IDs whose joins and attachments are loaded. These are the
            // page items themselves plus, added below, their parents, roots and linked items.
            var strAdd = " \r\n                              select ID as zid from @tempItem ";
            // strDetail loads the related item rows. The leading select 0 keeps the IN subquery a
            // valid union even when nothing else is appended.
            var strDetail = "\r\n                                      select * from  [dbo].[CooItem] where ID in (select 0 as zid ";
            // A view join with nRelation 1 pulls in the parent (when positive) and the root of
            // each page item, both for the ID set and for the detail rows.
            if (listviewjoins.Any(an => an.nRelation == 1))
            {
                strAdd += " \r\n                             union select parentId as zid from @tempItem where parentId>0 union select rootId as zid from @tempItem ";
                strDetail += "\r\n                                 union select parentId as zid from @tempItem where parentId>0 union select rootId as zid from @tempItem ";
            }
           
          
            if (listviewjoins.Count > 0)
            {
           
                // For each distinct joined category, JoinCategoryFilter adds the joinIds that
                // CooItemJoin rows of that category link from the page items held in @tempItem.
                var joincategoryids = listviewjoins.Select(an => an.joinCategoryId).Distinct().ToList();
                foreach (var joinCategoryId in joincategoryids) 
                {
                    strAdd += " union " + JoinCategoryFilter(joinCategoryId, new List<SearchCondition>());
                    strDetail += " union " + JoinCategoryFilter(joinCategoryId, new List<SearchCondition>());
                }


            }
            // Turns the collected unions into an insert into @ids, so later statements can filter
            // with select zid from @ids.
            strAdd = " \r\n                         insert into @ids\r\n                                          " + strAdd;
            // Closes the IN subquery opened in strDetail.
            strDetail += " )";
            // Set when the statistics expression was decrypted; such an expression skips the
            // IllegalExpression check below.
            bool encryptedStatistics = false;


            bool formatQuery=false;

            string strStatistics = string.Empty;
            string formatTemplate = string.Empty;

            // Patterns named in the statistics expression. Among them, only types 2, 3 and 4 get
            // their [name] replaced with column SQL in the switch.
            var usedPatterns = new List<CooItemPatternDTO>();

            // Page events are read only when a statistics page or a format page is requested.
            if (pageId > 0 || formatPageId > 0)
            {
                var pageSQL = SCS.ListCompanyPageEvent(companyId);

                var cooPages = SCS.ListCompanyPage(companyId);

                if (pageId > 0)
                {
                    // Events of the requested page. The cross join with the company's pages gives
                    // an empty list when the company has no pages, and only the first match is
                    // used.
                    var pageEvents = pageSQL.SelectMany(an => cooPages, (n, m) => new { eventSr = n, eventPage = m }).Where(an => an.eventSr.pageId == pageId).Select(v => v.eventSr).ToList();
                    if (pageEvents.Count > 0)
                    {
                        strStatistics = pageEvents[0].eventSource;

                        // A source that starts with NK: is decrypted after the prefix using the
                        // company's salt. If there is no company row or the salt is blank, the
                        // expression becomes empty.
                        if (strStatistics.StartsWith("NK:"))
                        {
                            var companies = SCS.ListCompany().Where(an => an.ID == companyId).ToList();
                            if (companies.Count > 0 && !string.IsNullOrWhiteSpace(companies[0].salt))
                            {
                                encryptedStatistics = true;

                                strStatistics = StringCipher.Decrypt(strStatistics.Substring(3), companies[0].salt);
                            }
                            else
                            {
                                strStatistics = "";
                            }
                        }
                        // Collects each distinct name written in square brackets; for example,
                        // "sum([price])" yields price.
                        Regex nameRegex = new Regex(@"\[([^\[\]]+)\]", RegexOptions.IgnoreCase);
                        var nameMatches = nameRegex.Matches(strStatistics);
                        var usedNames = new List<string>();
                        for (int i2 = 0; i2 < nameMatches.Count; i2++)
                        {
                            usedNames.Add(nameMatches[i2].Groups[1].Value);
                        }
                        usedNames = usedNames.Distinct().ToList();

                        // Names must equal eName exactly, with case counted.
                        usedPatterns = allPatterns.Where(an => usedNames.Any(pp => pp == an.eName)).ToList();

                        // Each named pattern that is not yet searched gets a condition without a
                        // value, so the switch still reaches it and can substitute its column.
                        // Without val1 it adds no filter.
                        foreach (var a in usedPatterns)
                        {
                            if (!listSC.Any(an => an.patternId == a.ID))
                            {
                                SearchCondition sc = new SearchCondition();
                                sc.patternId = a.ID;
                                sc.pTypeId = (int)a.pTypeId;
                                sc.pName = a.eName;
                                listSC.Add(sc);
                            }
                        }

                    }


                }

                if (formatPageId > 0)
                {
                    // The format template is the event source of formatPageId, used only when it
                    // is not blank and CheckForValid accepts it.
                    var formatR = pageSQL.Where(an => an.pageId == formatPageId).ToList();
                    if (formatR.Count > 0 && !string.IsNullOrWhiteSpace(formatR[0].eventSource) && CyvaVel.WcfServer.ServerCore.Service.common.CheckForValid(formatR[0].eventSource))
                    {
                        formatTemplate = formatR[0].eventSource;
                        // formatQuery is passed to every sqlReplace and sqlReplace2 call below.
                        formatQuery = true;
                    }
                }


            }


            if (formatQuery)
            {
                var searchedPatternIds = listSC.Select(an => an.patternId).Distinct().ToList();


                // Placeholders have the form [patternId] op {n}, where op is optional and can be
                // =, <, >, in or like.
                var placeholders = System.Text.RegularExpressions.Regex.Matches(formatTemplate, @"\[(\d+)\]\s+(=|<|>|in|like)?\s*?\{(\d+)\}");


            
                var placeholderPatterns = new   Dictionary<int, int>();
                for (int i2 = 0; i2 < placeholders.Count; i2++)
                {
                    // Group 3 is the slot number and group 1 the pattern id; "[12] = {3}" maps
                    // slot 3 to pattern 12. When a slot repeats, the last occurrence wins.
                    placeholderPatterns[Convert.ToInt32(placeholders[i2].Groups[3].Value)] = Convert.ToInt32(placeholders[i2].Groups[1].Value);
                }


                // Slots whose pattern has no condition are replaced with 1=1. The replacement
                // pattern matches a bracketed id, whitespace and then the brace, so "[12] {3}"
                // becomes "1=1".
                var unusedPlaceholders = placeholderPatterns.Where(an => !searchedPatternIds.Contains(an.Value)).Select(an=>an.Key).ToList();
                foreach (var a in unusedPlaceholders)
                {
                   formatTemplate = System.Text.RegularExpressions.Regex.Replace(formatTemplate, @"\[\d+\]\s+\{" + a + @"\}", "1=1");
                }


                // In format mode, the where text starts from the template instead of being empty.
                strWhere = formatTemplate;
            }


            int aliasNo = 0;
            // paramIndex numbers the @_p parameters. It is increased once per condition and passed
            // by ref, so sqlReplace can advance it when it adds parameters, which keeps every name
            // unique.
            int paramIndex = 0;
           

            // Each own-category condition is handled by its pTypeId. A missing value, or one that
            // fails the type's check, adds no filter, and for sortable types a later orderBy
            // overrides an earlier one.
            foreach (var sc in listSC)
            {
                paramIndex++;
                switch (sc.pTypeId)
                {
                    case 1:
                        //单行文本

                        if (sc.val1 != null && !string.IsNullOrWhiteSpace(sc.val1.ToString()))
                        {
                          

                            // Text and the email types 5 and 7 are filtered whenever the value is
                            // not blank.
                            strWhere = ServerCore.Service.common.sqlReplace(indexedPatternIds, indexMap, strWhere, sc, aliasNo, formatQuery,  ref sqlPara, ref paramIndex);

                            
                        }
                        break;

                    // Replaces the default status test with equality on the given value, bound as
                    // an integer parameter.
                    case 15:
                        sqlPara.Add(ServerCore.Service.common.MakeParaInt("@_p" + paramIndex, sc.val1));
                        strJoinCol = " aa.status= @_p" + paramIndex;
                        break;

                    case 5:
                    case 7:
                        //邮箱
                        if (sc.val1 != null && !string.IsNullOrWhiteSpace(sc.val1.ToString()))
                        {
                            strWhere = ServerCore.Service.common.sqlReplace(indexedPatternIds, indexMap, strWhere, sc, aliasNo,formatQuery,  ref sqlPara, ref paramIndex);
                        }
                        break;
                    case 2:
                        //整数
                    case 3:
                        // With a statistics page, a type 2 or 3 pattern named in the expression
                        // has [name] replaced. The replacement is its indexed column, or else a
                        // number extracted from intSET after "<id:". For example, unindexed
                        // pattern 12 uses the lookbehind (?<=<12:).
                        if (pageId > 0)
                        {
                            if (usedPatterns.Any(an => an.pTypeId == sc.pTypeId && an.eName == sc.pName))
                            {
                                var ename = usedPatterns.Find(an => an.pTypeId == sc.pTypeId && an.eName == sc.pName).eName;


                              
                                    var columnSql = indexedPatternIds.Contains(sc.patternId) ? indexMap[sc.patternId] : @"Convert(int,[dbo].[ufn_RegexMatchNumberic](aa.intSET,'(?<=<" + sc.patternId + @":)[\d-]+'))";
                                    strStatistics = strStatistics.Replace("[" + ename + "]", columnSql);
                                
                               
                            }
                        }
                        // The value must pass IsSplitInt before it becomes a filter.
                        if (sc.val1 != null && CyvaVel.Core.StringExtensions.IsSplitInt(sc.val1.ToString()))
                        {
                            strWhere = ServerCore.Service.common.sqlReplace(indexedPatternIds, indexMap, strWhere, sc, aliasNo,formatQuery,  ref sqlPara, ref paramIndex);
                        }
                        // An orderBy of 1 or more sets the sort. On the own category it applies
                        // only to indexed patterns, with 2 adding desc. During an other-category
                        // search it joins the root item as bbb and sorts by root ID, then rootid
                        // and treeIndex descending; 2 makes the root ID descending.
                        if (sc.orderBy != null)
                        {
                            if (sc.orderBy > 0)
                            {
                                if (!otherCategorySearch)
                                {
                                    if (indexMap.Keys.Contains(sc.patternId))
                                    {

                                        strOrderby = indexMap[sc.patternId];

                                        if (sc.orderBy == 2)
                                        {
                                            strOrderby = indexMap[sc.patternId] + "  desc";
                                        }
                                    }
                                }
                                else
                                {
                                    strRootJoin = " left join   [dbo].[CooItem] bbb on aa.rootId=bbb.ID ";
                                    switch (sc.orderBy)
                                    {
                                        case 1:
                                            strOrderby = "bbb.ID ,aa.rootid desc,aa.treeIndex desc";
                                            break;
                                        case 2:
                                            strOrderby = "bbb.ID  desc  ,aa.rootid desc,aa.treeIndex desc";
                                            break;
                                        default:
                                            strOrderby = "bbb.ID  ,aa.rootid desc,aa.treeIndex desc ";
                                            break;
                                    }
                                }
                            }
                        }
                        break;
                    case 19:
                        // guid
                        if (sc.val1 != null && !string.IsNullOrWhiteSpace(sc.val1.ToString()) && CyvaVel.Core.StringExtensions.IsSplitGuid(sc.val1.ToString()))
                        {
                            // Type 19 values must pass IsSplitGuid; the empty entries added for
                            // access patterns stop here.
                            strWhere = ServerCore.Service.common.sqlReplace(indexedPatternIds, indexMap, strWhere, sc, aliasNo, formatQuery, ref sqlPara, ref paramIndex);
                        }
                        break;
                    case 13:
                    case 17:
                    case 20:
                        //用户组,内容组
                        if (sc.val1 != null && sc.val1.ToString() != "0" && CyvaVel.Core.StringExtensions.IsSplitInt(sc.val1.ToString()))
                        {
                            // Group types ignore the value "0" and accept only what IsSplitInt
                            // accepts.
                            strWhere = ServerCore.Service.common.sqlReplace(indexedPatternIds, indexMap, strWhere, sc, aliasNo,formatQuery, ref sqlPara, ref paramIndex);

                        }
                        break;
                    
                    case 12:
                        //用户
                        if (sc.val1 != null && CyvaVel.Core.StringExtensions.IsSplitGuid(sc.val1.ToString()))
                        {
                            // User values must pass IsSplitGuid.
                            strWhere = ServerCore.Service.common.sqlReplace(indexedPatternIds, indexMap, strWhere, sc, aliasNo,formatQuery, ref sqlPara, ref paramIndex);
                        }
                        break;
                    case 4:
                        //浮点数
                        if (pageId > 0)
                        {
                            // Uses the same statistics substitution as the integer types, but
                            // extracts from floatSET with a pattern that also allows a decimal
                            // point.
                            if (usedPatterns.Any(an => an.pTypeId == sc.pTypeId && an.eName == sc.pName))
                            {
                                var ename = usedPatterns.Find(an => an.pTypeId == sc.pTypeId && an.eName == sc.pName).eName;



                                var columnSql = indexedPatternIds.Contains(sc.patternId) ? indexMap[sc.patternId] : @"Convert(int,[dbo].[ufn_RegexMatchNumberic](aa.floatSET,'(?<=<" + sc.patternId + @":)[\d\.-]+'))";
                                      

                                strStatistics = strStatistics.Replace("[" + ename + "]", columnSql);
                            }
                        }
                        if (sc.val1 != null && !string.IsNullOrWhiteSpace(sc.val1.ToString()) && CyvaVel.Core.StringExtensions.IsDouble(sc.val1.ToString()))
                        {
                            strWhere = ServerCore.Service.common.sqlReplace(indexedPatternIds, indexMap, strWhere, sc, aliasNo,formatQuery,  ref sqlPara, ref paramIndex);
                        }
                        // Sorting follows the same rules as the integer types.
                        if (sc.orderBy != null)
                        {
                            if (sc.orderBy > 0)
                            {
                                if (!otherCategorySearch)
                                {
                                    if (indexMap.Keys.Contains(sc.patternId))
                                    {

                                        strOrderby = indexMap[sc.patternId];

                                        if (sc.orderBy == 2)
                                        {
                                            strOrderby = indexMap[sc.patternId] + "  desc";
                                        }
                                    }
                                }
                                else
                                {
                                    strRootJoin = " left join   [dbo].[CooItem] bbb on aa.rootId=bbb.ID ";
                                    switch (sc.orderBy)
                                    {
                                        case 1:
                                            strOrderby = "bbb.ID ,aa.rootid desc,aa.treeIndex desc";
                                            break;
                                        case 2:
                                            strOrderby = "bbb.ID  desc  ,aa.rootid desc,aa.treeIndex desc";
                                            break;
                                        default:
                                            strOrderby = "bbb.ID  ,aa.rootid desc,aa.treeIndex desc ";
                                            break;
                                    }
                                }
                            }
                        }
                        break;

                    case 6:
                        // 日期
                        if (sc.val1 != null && !string.IsNullOrWhiteSpace(sc.val1.ToString()))
                        {
                            // A value that neither IsDateTIme nor DateTime.TryParse accepts skips
                            // the whole condition through continue, including its orderBy.
                            if (!CyvaVel.Core.StringExtensions.IsDateTIme(sc.val1.ToString()))
                            {
                                DateTime parsed;
                                if (!DateTime.TryParse(sc.val1.ToString(), out parsed))
                                {
                                    continue;
                                }
                            }
                            strWhere = ServerCore.Service.common.sqlReplace(indexedPatternIds, indexMap, strWhere, sc, aliasNo,formatQuery,  ref sqlPara, ref paramIndex);
                        }
                        if (sc.orderBy != null)
                        {
                            if (sc.orderBy > 0)
                            {
                                if (!otherCategorySearch)
                                {
                                    if (indexMap.Keys.Contains(sc.patternId))
                                    {

                                        strOrderby = indexMap[sc.patternId];

                                        if (sc.orderBy == 2)
                                        {
                                            strOrderby = indexMap[sc.patternId] + "  desc";
                                        }
                                    }
                                }
                                else
                                {
                                    strRootJoin = " left join   [dbo].[CooItem] bbb on aa.rootId=bbb.ID ";
                                    switch (sc.orderBy)
                                    {
                                        case 1:
                                            strOrderby = "bbb.ID ,aa.rootid desc,aa.treeIndex desc";
                                            break;
                                        case 2:
                                            strOrderby = "bbb.ID  desc  ,aa.rootid desc,aa.treeIndex desc";
                                            break;
                                        default:
                                            strOrderby = "bbb.ID  ,aa.rootid desc,aa.treeIndex desc ";
                                            break;
                                    }
                                }
                            }
                        }
                        break;
                    case 16:
                        // 统计组
                        if (sc.val1 == null && sc.orderBy == null)
                        {
                            // A type 16 condition with neither a value nor an orderBy is skipped.
                            continue;
                        }
                        if (sc.val1 != null)
                        {
                            strWhere = ServerCore.Service.common.sqlReplace(indexedPatternIds, indexMap, strWhere, sc, aliasNo,formatQuery, ref sqlPara, ref paramIndex);
                        }
                        if (sc.orderBy != null)
                        {
                            if (otherCategorySearch)
                            {
                                strRootJoin = " left join   [dbo].[CooItem] bbb on aa.rootId=bbb.ID ";
                                switch (sc.orderBy)
                                {
                                    case 1:
                                        strOrderby = "bbb.ID ,aa.rootid desc,aa.treeIndex desc";
                                        break;
                                    case 2:
                                        strOrderby = "bbb.ID  desc  ,aa.rootid desc,aa.treeIndex desc";
                                        break;
                                    default:
                                        strOrderby = "bbb.ID  ,aa.rootid desc,aa.treeIndex desc ";
                                        break;
                                }
                            }
                            else
                            {
                                // On the own category, type 16 sorts by indexId: 1 ascending, 2
                                // descending. Other values keep the current order.
                                switch (sc.orderBy)
                                {
                                    case 1:
                                        strOrderby = " aa.indexId asc";
                                        break;
                                    case 2:
                                        strOrderby = " aa.indexId desc";
                                        break;
                                    default:
                                        break;
                                }
                            }

                        }

                        break;

                    case 18:
                        //目录分类

                        if (sc.val1 != null || sc.val2 != null)
                        {


                            // val1 is the indexId of the parent. MappingId turns it into that
                            // item's CooItem.ID in this category and returns 0 when there is none,
                            // so the filter becomes parentId = 0. The ID is written into the text
                            // rather than bound.
                            if (sc.val1 != null && CyvaVel.Core.StringExtensions.IsInt(sc.val1.ToString()))
                            {
                                strWhere = CyvaVel.WcfServer.ServerCore.Service.common.sqlReplace(strWhere, sc, " aa.parentId = " + MappingId(Convert.ToInt32(sc.val1), categoryId), formatQuery);
                            }

                            if (sc.val2 != null)
                            {
                                // val2 has the form "root,depth". For example, "42,3" keeps items
                                // whose rootId is the ID of indexId 42 and whose depth, with null
                                // counted as 0, is at most 3. A root of 0 or less is ignored.
                                string[] treeParts = sc.val2.ToString().Split(',');
                                if (treeParts.Length > 0 && CyvaVel.Core.StringExtensions.IsInt(treeParts[0]) && Convert.ToInt32(treeParts[0]) > 0)
                                {
                                    strWhere = CyvaVel.WcfServer.ServerCore.Service.common.sqlReplace(strWhere, sc, " aa.rootId = " + MappingId(Convert.ToInt32(treeParts[0]), categoryId), formatQuery);
                                }
                                if (treeParts.Length > 1 && CyvaVel.Core.StringExtensions.IsInt(treeParts[1]))
                                {
                                    strWhere = CyvaVel.WcfServer.ServerCore.Service.common.sqlReplace(strWhere, sc, " isnull(aa.depth,0) <=" + treeParts[1], formatQuery);
                                }
                            }

                        }

                        break;

                    default:
                        break;
                }

              
            }

            //构造sql语句
            if (string.IsNullOrWhiteSpace(strOrderby)||strOrderby == "aa.indexId")
            {
                // When no explicit sort remains, the highest indexId comes first. During an
                // other-category search, items are instead grouped under their root item by
                // descending root ID.
                if (!otherCategorySearch)
                {
                    strOrderby = "aa.indexId desc";
                }
                else
                {
                    strRootJoin = " left join   [dbo].[CooItem] bbb on aa.rootId=bbb.ID ";
                    strOrderby = "bbb.ID desc,aa.rootid desc,aa.treeIndex desc";

                }
            }
            // 强化查询
            if (otherCategoryPatterns.Count>0)
            {


                
                // Each distinct other category with a positive id is joined to this category's
                // items through CooItemJoin. That category's conditions are then applied to its
                // alias.
                var jids = otherCategoryPatterns.Where(an=>an.otherCategoryId>0 ).Select(an=> an.otherCategoryId.Value).Distinct().ToList();

                foreach (var joinedCategoryId in jids)
                {
                    // The other category's index map decides which of its patterns are read from
                    // indexed columns in sqlReplace2.
                    var otherIndexMap = SCS.IndexColumnMapping(companyId,joinedCategoryId);
                    var otherIndexedPatternIds = otherIndexMap.Keys.ToList();

                    // The jjj join to CooItemJoin is added only once, even when several categories
                    // are joined.
                    if (!strJoins.Contains("jjj")) strJoins += " inner join  [dbo].[CooItemJoin] jjj on aa.ID= jjj.baseId ";

               


                    // Copies the conditions for this category, keeping only the fields sqlReplace2
                    // receives.
                    var otherConditions = otherCategoryPatterns.Where(an => an.otherCategoryId == joinedCategoryId).Select(an => new SearchCondition() { pTypeId = an.sc.pTypeId, patternId = an.sc.patternId,val1 = an.sc.val1, val2 = an.sc.val2, operation = an.sc.operation }).ToList();



                    // Each joined category gets its own alias; category 9, for example, becomes a9
                    // on jjj.joinId = a9.ID.
                    strJoins = strJoins  + "inner join   [dbo].[CooItem] a" + joinedCategoryId.ToString() + " on jjj.joinId =  a" + joinedCategoryId.ToString() + ".ID ";

                    foreach (var sc in otherConditions)
                    {
                        paramIndex++;
                        // Only the types listed here filter the joined category. Integer values
                        // must pass IsInt and user values IsGuid, rather than the split checks
                        // used for the own category.
                        switch (sc.pTypeId)
                        {
                            case 1:
                                //单行文本

                                if (sc.val1 != null && !string.IsNullOrWhiteSpace(sc.val1.ToString()))
                                {
                                    strWhere = ServerCore.Service.common.sqlReplace2(otherIndexedPatternIds, otherIndexMap, strWhere, sc, joinedCategoryId, formatQuery, ref sqlPara, ref paramIndex);
                                }
                                break;

                            case 5:
                            case 7:
                                //邮箱
                                if (sc.val1 != null && !string.IsNullOrWhiteSpace(sc.val1.ToString()))
                                {
                                    strWhere = ServerCore.Service.common.sqlReplace2(otherIndexedPatternIds, otherIndexMap, strWhere, sc, joinedCategoryId, formatQuery, ref sqlPara, ref paramIndex);
                                }
                                break;
                            case 13:
                            case 17:
                            case 20:
                                //用户组,内容组
                                if (sc.val1 != null && sc.val1.ToString() != "0" && CyvaVel.Core.StringExtensions.IsSplitInt(sc.val1.ToString()))
                                {
                                    strWhere = ServerCore.Service.common.sqlReplace2(otherIndexedPatternIds, otherIndexMap, strWhere, sc, joinedCategoryId, formatQuery, ref sqlPara, ref paramIndex); ;
                                }
                                break;
                            case 12:
                                //用户
                                if (sc.val1 != null && CyvaVel.Core.StringExtensions.IsGuid(sc.val1.ToString()))
                                {
                                    strWhere = ServerCore.Service.common.sqlReplace2(otherIndexedPatternIds, otherIndexMap, strWhere, sc, joinedCategoryId, formatQuery, ref sqlPara, ref paramIndex);
                                }
                                break;
                            case 15:

                                    // Type 15 ignores its value here and requires a positive
                                    // status on the joined item.
                                    strWhere += " and a" + joinedCategoryId + ".status >0 ";
                                

                                break;

                            case 2:
                            case 3:
                                //整数
                                if (sc.val1 != null && CyvaVel.Core.StringExtensions.IsInt(sc.val1.ToString()))
                                {
                                    strWhere = ServerCore.Service.common.sqlReplace2(otherIndexedPatternIds, otherIndexMap, strWhere, sc, joinedCategoryId, formatQuery, ref sqlPara, ref paramIndex);
                                }
                                break;
                            case 19:
                                // guid
                                if (sc.val1 != null && !string.IsNullOrWhiteSpace(sc.val1.ToString()) && CyvaVel.Core.StringExtensions.IsSplitGuid(sc.val1.ToString()))
                                {
                                    strWhere = ServerCore.Service.common.sqlReplace2(otherIndexedPatternIds, otherIndexMap, strWhere, sc, joinedCategoryId, formatQuery, ref sqlPara, ref paramIndex);
                                }
                                break;
                            case 4:
                                //浮点数
                                if (sc.val1 != null && !string.IsNullOrWhiteSpace(sc.val1.ToString()) && CyvaVel.Core.StringExtensions.IsDouble(sc.val1.ToString()))
                                {
                                    strWhere = ServerCore.Service.common.sqlReplace2(otherIndexedPatternIds, otherIndexMap, strWhere, sc, joinedCategoryId, formatQuery , ref sqlPara, ref paramIndex);
                                }

                                break;

                            case 6:
                                // 日期
                                if (sc.val1 != null && !string.IsNullOrWhiteSpace(sc.val1.ToString()) && CyvaVel.Core.StringExtensions.IsDateTIme(sc.val1.ToString()))
                                {
                                    strWhere = ServerCore.Service.common.sqlReplace2(otherIndexedPatternIds, otherIndexMap, strWhere, sc, joinedCategoryId, formatQuery , ref sqlPara, ref paramIndex);
                                }

                                break;
                        }




                    }
                   
                }
           
            }

            // With the special role, only company, category, status, joins and conditions restrict
            // the rows.
            if (hasItemSpecialRole)
            {
                strSql = "select  ROW_NUMBER() OVER ( ORDER BY " + strOrderby + " ) AS RowNum, aa.*  from  [dbo].[CooItem] aa " + strJoins + strRootJoin + "  where aa.companyId=" + companyId + " and aa.categoryId=" + categoryId + " and " + strJoinCol + strWhere;
            }
            else
            {
                // Otherwise an access clause in parentheses is appended, and a row must match at
                // least one of the terms built below.
                strSql = "select  ROW_NUMBER() OVER ( ORDER BY " + strOrderby + " ) AS RowNum, aa.*   " + strColumns + " from  [dbo].[CooItem] aa  " + strJoins + strRootJoin + "  where aa.companyId=" + companyId + " and aa.categoryId=" + categoryId + " and  " + strJoinCol + strWhere + " and (  ";

                var strAuth = string.Empty;
                // For each authModify pattern, Guser is bound as a GUID parameter. An indexed
                // pattern compares its column directly, and an unindexed one searches userSET for
                // "<id:" followed by the GUID text.
                foreach (var uid in pAuthUserId)
                {
                    if (indexMap.Keys.Contains(uid))
                    {
                        paramIndex++;
                        sqlPara.Add(ServerCore.Service.common.MakeParaGuid("@_p" + paramIndex, Guser));
                        strAuth += string.IsNullOrWhiteSpace(strAuth) ? " aa." + indexMap[uid] + " = @_p" + paramIndex : " or  aa." + indexMap[uid] + " = @_p" + paramIndex;
                    }
                    else
                    {
                        paramIndex++;
                        sqlPara.Add(ServerCore.Service.common.MakeParaGuid("@_p" + paramIndex, Guser));
                        strAuth += string.IsNullOrWhiteSpace(strAuth) ? " aa.userSET like '%<" + uid + ":' + CONVERT(nvarchar(36), @_p" + paramIndex + ") + '%' " : " or   aa.userSET like '%<" + uid + ":' + CONVERT(nvarchar(36), @_p" + paramIndex + ") + '%' ";
                    }
                }

                // A group pattern matches when userGroupSET contains "<id:" followed later by the
                // Guser text.
                foreach (var gid in pAuthUserGrupId)
                {
                    paramIndex++;
                    sqlPara.Add(ServerCore.Service.common.MakePara2("@_p" + paramIndex, Guser.ToString()));
                    strAuth += string.IsNullOrWhiteSpace(strAuth) ? " aa.userGroupSET like '%<" + gid + ":%' + @_p" + paramIndex + " + '%' " : " or   aa.userGroupSET like '%<" + gid + ":%' + @_p" + paramIndex + " + '%' ";
                }

                // When there are no terms at all, the clause is 1=2 and no rows are returned.
                strSql = strSql + (string.IsNullOrWhiteSpace(strAuth) ? " 1=2 " : strAuth) + " )";
            }

            // An unencrypted statistics expression is kept only when cs.IllegalExpression returns
            // true for it; otherwise no statistics are added.
            if (!CyvaVel.Core.cs.IllegalExpression(strStatistics) && !encryptedStatistics)
            {
                strStatistics = string.Empty;
            }

            if (!string.IsNullOrEmpty(strStatistics))
            {
                // A kept expression gets a leading comma so it follows count(*) as extra columns.
                strStatistics = "," + strStatistics;
            }


            // The count query reuses the unpaged query and replaces everything from ROW_NUMBER up
            // to from with count(*) and the statistics, so the total ignores paging.
            var countSql = Regex.Replace(strSql, @"ROW_NUMBER[\s\S]+from", " count(*) " + strStatistics.sqlChar() + " from ", RegexOptions.IgnoreCase);


            // The window bounds use the two parameter numbers after the last one used, so they
            // cannot clash with condition parameters.
            var beginParam = paramIndex + 1;
            var endParam = paramIndex + 2;
            sqlPara.Add(new SqlParameter("@_p" + beginParam, beginIndex));
            sqlPara.Add(new SqlParameter("@_p" + endParam, endIndex));

            // Wraps the ranked query and keeps RowNum within the window: above beginIndex and at
            // most endIndex.
            strSql = "select * from (" + strSql + " ) as zz where RowNum>@_p" + beginParam + " and RowNum<=@_p" + endParam;

            // The count query follows the page query in the same batch. Because the page query
            // ends up inside an insert, the count becomes the first result set.
            strSql = strSql + " " + countSql;

            // @tempItem receives the paged rows by position through insert with select *, so its
            // column list must keep RowNum first, followed by the columns of CooItem in the same
            // order.
            strSql = @"
                        declare @ids table
                        (
                          zid int
                        )

                        declare @tempItem  table
                        (
                            RowNum int,
                            [ID] [int] ,
	                        [parentId] [int] ,
	                        [status] [int] ,
	                        [depth] [int] ,
	                        [companyId] [int] ,
	                        [intSET] [nvarchar](max) ,
	                        [datetimeSET] [nvarchar](max) ,
	                        [floatSET] [nvarchar](max) ,
	                        [userSET] [nvarchar](max) ,
	                        [stringSET] [nvarchar](max) ,
	                        [wikiSET] [nvarchar](max) ,
	                        [statGroupSET] [nvarchar](max) ,
	                        [categoryId] [int] ,
	                        [workflowId] [int] ,
	                        [userGroupSET] [nvarchar](max) ,
	                        [boolSET] [nvarchar](max) ,
	                        [attachmentSET] [nvarchar](max) ,
	                        [tagSET] [nvarchar](max) ,
	                        [indexId] [int] ,
	                        [rootId] [int] ,
	                        [treeIndex] [float] ,
	                        [t] [datetime] ,
	                        [bkSessionId] [int] ,
	                        [i0] [int] ,
	                        [i1] [int] ,
	                        [i2] [int] ,
	                        [i3] [int] ,
	                        [i4] [int] ,
	                        [i5] [int] ,
	                        [i6] [int] ,
	                        [i7] [int] ,
	                        [i8] [int] ,
	                        [i9] [int] ,
	                        [f0] [decimal](18, 4) ,
	                        [f1] [decimal](18, 4) ,
	                        [f2] [decimal](18, 4) ,
	                        [f3] [decimal](18, 4) ,
	                        [f4] [decimal](18, 4) ,
	                        [f5] [decimal](18, 4) ,
	                        [f6] [decimal](18, 4) ,
	                        [f7] [decimal](18, 4) ,
	                        [f8] [decimal](18, 4) ,
	                        [f9] [decimal](18, 4) ,
	                        [d0] [datetime] ,
	                        [d1] [datetime] ,
	                        [d2] [datetime] ,
	                        [d3] [datetime] ,
	                        [d4] [datetime] ,
	                        [d5] [datetime] ,
	                        [d6] [datetime] ,
	                        [d7] [datetime] ,
	                        [d8] [datetime] ,
	                        [d9] [datetime] ,
	                        [g0] [uniqueidentifier] ,
	                        [g1] [uniqueidentifier] ,
	                        [g2] [uniqueidentifier] ,
	                        [g3] [uniqueidentifier] ,
	                        [g4] [uniqueidentifier] ,
	                        [isPublic] [bit] ,
	                        [groupId] [uniqueidentifier] ,
	                        [family] [uniqueidentifier]
                        )  
                        insert into @tempItem
                        " + strSql;


            // Result sets in order: count with statistics, page rows, related item rows,
            // CooItemJoin rows for @ids, and Attachment rows for @ids. The Tables indexes below
            // depend on this order.
            strSql =  strSql + " \r\n                      select * from @tempItem";
            strSql = strSql + strAdd;
            strSql = strSql + strDetail;
            strSql = strSql + "select * from  [dbo].[CooItemJoin] where companyId=" + companyId + " and  baseId in (select zid from @ids) ";
            strSql = strSql + "select * from  [dbo].[Attachment] where companyId=" + companyId + " and  itemId in (select zid from @ids) ";

            
            // The whole batch runs in one call, so both table variables stay alive across all its
            // statements.
            DataSet tables = DataProvider.GetDataSet(strSql, dbString(), sqlPara.ToArray());

            var page = new DynamicPage();
            // Tables[0] has one row: column 0 is the total and the rest are statistics values. For
            // example, 57, 10.5 and 3 give itemCount 57 and StatisticsSTR "10.5,3".
            page.itemCount = Convert.ToInt32(tables.Tables[0].Rows[0][0]);
            page.StatisticsSTR = string.Empty;
            for (int i = 1; i < tables.Tables[0].Columns.Count; i++)
            {
                page.StatisticsSTR += tables.Tables[0].Rows[0][i].ToString() + ",";
            }

            // Trimming removes the trailing comma; without statistics the string stays empty.
            page.StatisticsSTR = page.StatisticsSTR.Trim(',');


            //元素集合
            //主查询
            List<CooItemDTO> mainItems = new List<CooItemDTO>();
            if (tables.Tables[1].Rows.Count > 0)
            {
                mainItems = tables.Tables[1].AsEnumerable().Select(DataRowExt.ItemDTO).ToList();
            }
            //分表查询
            List<CooItemDTO> otherItems = new List<CooItemDTO>();
            if (tables.Tables[2].Rows.Count > 0)
            {
                // Parents, roots and linked items loaded by the detail query.
                otherItems = tables.Tables[2].AsEnumerable().Select(DataRowExt.ItemDTO).ToList();
            }
            //联系查询
            List<CooItemJoinDTO> itemJoins = new List<CooItemJoinDTO>();
            if (tables.Tables[3].Rows.Count > 0)
            {
                // CooItemJoin rows whose baseId is a page item or a related item.
                itemJoins = tables.Tables[3].AsEnumerable().Select(DataRowExt.JoinDTO).ToList();
            }
            //附件查询
            List<AttachmentDTO> attachments = new List<AttachmentDTO>();
            if (tables.Tables[4].Rows.Count > 0)
            {
                attachments = tables.Tables[4].AsEnumerable().Select(DataRowExt.AttaDTO).ToList();
            }


            //元素返回
            var rows = makeStupid(listPatterns, mainItems, otherItems, attachments, itemJoins, indexedPatternIds, indexMap);

            // 关联分类元素
            var columnAuths = SCS.ListColumnAuth(companyId);
            // Role ids come from Grole with empty entries dropped; an entry that is not a GUID
            // makes Guid.Parse throw.
            var roleIds = Grole.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(an => Guid.Parse(an)).ToList();
            // Column rights are kept only for the caller's roles.
            columnAuths = columnAuths.Where(an => roleIds.Any(r => r == an.roleId)).ToList();

            // For each joined category, its related items are shaped into rows and keyed for ret2.
            foreach (var jid in listviewjoins.Select(an => an.joinCategoryId).Distinct().ToList())
            {
                var subPatterns = SCS.ListCompanyCategoryPatterns(companyId, jid);
                // Keeps patterns that have a column right for one of the roles and match a view
                // join of their own category. The cross joins can repeat a pattern once for each
                // matching join and right.
                subPatterns = subPatterns.SelectMany(an => listviewjoins, (n, m) => new { pattern = n, join = m })
                    .SelectMany(an => columnAuths, (n, m) => new { pj = n, auth = m })
                    .Where(an => an.auth.patternId == an.pj.pattern.ID && an.pj.join.joinCategoryId == an.pj.pattern.categoryId)
                    .Select(an => an.pj.pattern).ToList();
                subPatterns = subPatterns.OrderBy(an => an.ID).ToList();
                // A join back to the own category uses the caller's listPatterns instead.
                if (jid == categoryId)
                {
                    subPatterns = listPatterns;
                }

                var subIndexMap = SCS.IndexColumnMapping(companyId, jid);
                var subIndexedPatternIds = subIndexMap.Keys.ToList();
                // Only related items of this category are shaped, and no other items are passed
                // along.
                var subCooItemRet = otherItems.Where(an => an.categoryId == jid).ToList();
                var subItems = makeStupid(subPatterns, subCooItemRet, new List<CooItemDTO>(), attachments, itemJoins, subIndexedPatternIds, subIndexMap);

                if (jid == categoryId)
                {
                    // subItems[f] is paired with subCooItemRet[f] by position, so this relies on
                    // makeStupid returning one row per item, in order.
                    for (int f = 0; f < subItems.Count; f++)
                    {
                        var join = new CooItemJoinDTO();
                        // For self-joins a join record is built. baseId is the indexId of the page
                        // item that is the item's parent, failing that of its root, and null when
                        // neither is on the page.
                        if (mainItems.Where(an => an.ID == subCooItemRet[f].parentId).ToList().Count > 0)
                        {
                            join.baseId = mainItems.Where(an => an.ID == subCooItemRet[f].parentId).ToList()[0].indexId;
                        }
                        else
                        {
                            join.baseId = mainItems.Where(an => an.ID == subCooItemRet[f].rootId).Select(an => an.indexId).FirstOrDefault();
                        }
                        // joinCategoryId and joinId describe the related item itself: its category
                        // and its indexId.
                        join.joinCategoryId = subCooItemRet[f].categoryId;
                        join.joinId = subCooItemRet[f].indexId;
                        // The key is the JSON of a pair whose key is "categoryId_joinIndexId",
                        // such as "7_15", and whose value is the join; the entry's value is the
                        // row's JSON. Dictionary.Add throws if the same key arrives twice.
                        var kv = new KeyValuePair<string, CooItemJoinDTO>(categoryId.ToString() + "_" + join.joinId.ToString(), join);
                        relatedRows.Add(JsonConvert.SerializeObject(kv), JsonConvert.SerializeObject(subItems[f]));
                    }
                }
                else
                {
                    for (int f = 0; f < subItems.Count; f++)
                    {
                        // For other categories, the first CooItemJoin row pointing to the item
                        // supplies the join; items without such a row are left out of ret2.
                        var subjoins = itemJoins.Where(an => an.joinId == subCooItemRet[f].ID).ToList();
                        if (subjoins.Count > 0)
                        {
                            // The indexId comes from the same related item, found again in
                            // otherItems by its ID.
                            int? subIndexId = otherItems.Find(an => an.ID == subjoins[0].joinId).indexId;
                            var kv = new KeyValuePair<string, CooItemJoinDTO>(subjoins[0].joinCategoryId.ToString() + "_" + subIndexId.ToString(), subjoins[0]);
                            relatedRows.Add(JsonConvert.SerializeObject(kv), JsonConvert.SerializeObject(subItems[f]));
                        }
                    }
                }
            }

            page.listItems = new List<string>();
            foreach (var row in rows)
            {
                // Each page row is serialized, and FilterNull then removes its null-valued
                // properties.
                page.listItems.Add(FilterNull(JsonConvert.SerializeObject(row)));
            }

            // ret2 carries the keyed rows of every joined category.
            ret2 = relatedRows;

            // The page holds the total, the statistics and the JSON rows of the requested window
            // only.
            return page;
        }

    



     
    }
}
