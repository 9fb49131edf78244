/*
 * Builds SQL text for category-based item queries and turns row rules into SQL conditions for the
 * current user. get3join finds a category that links two others. RelatedCategoryFilter emits
 * statements that pull rows of a joined category, and of further pattern categories, into @ids.
 * Row rules replace each currentRole, currentUser and currentGroup clause with a constant test, a
 * column comparison or an autogroup.groupId list, then give each cN column a per-category alias.
 * Group tests first widen the user's groups through expandGroupIds, which follows group-set links
 * from main group to subgroup recursively.
 */
using CyvaVel.WcfCommon.DTO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CyvaVel.Core;

namespace MIDALOR.COM.BIZHelper
{
    public partial class CacheStatusLookup
    {
        /// <summary>
        /// Returns a category that both categoryId and joinCategoryId join to when the two have no
        /// join of their own in either direction, and 0 otherwise.
        /// </summary>
        protected static int get3join(int categoryId, int joinCategoryId, List<CyvaVel.WcfCommon.DTO.CooViewJoinDTO> lvjs)
        {
            var categoryJoins =
                      (from x in lvjs
                       where x.categoryId == categoryId
                       select x).ToList();

            var joinCategoryJoins =
                   (from x in lvjs
                    where x.categoryId == joinCategoryId
                    select x).ToList();

            var directJoins = (from x in lvjs
                             where (x.categoryId == categoryId && x.joinCategoryId == joinCategoryId)
                             || (x.categoryId == joinCategoryId && x.joinCategoryId == categoryId)
                             select x).ToList();

            // Pairs every join out of categoryId with every join out of joinCategoryId and keeps
            // the shared targets; joins 1→3 and 2→3 with ids 1 and 2 give [3].
            var bridgeIds = (from j1 in categoryJoins
                            from j2 in joinCategoryJoins
                            where j1.joinCategoryId == j2.joinCategoryId
                            select j1.joinCategoryId).ToList();

            // A direct join wins over any bridge: adding 1→2 or 2→1 to that example makes the
            // result 0. With several shared targets, the first in lvjs order is returned.
            if (bridgeIds.Count > 0 && directJoins.Count == 0)
            {
                return bridgeIds[0].Value;
            }
            return 0;
        }

        protected static string RelatedCategoryFilter(int categoryId, int? joinCategoryId, List<SearchCondition> listSC, List<CooItemPatternDTO> listPatterns, List<CooViewJoinDTO> allViewJoins)
        {
            // With no joined category, the caller gets an empty fragment.
            if (!joinCategoryId.HasValue)
            {
                return string.Empty;
            }
            string relatedSql = string.Empty;
            string otherCategorySql = string.Empty;
            // The batch refers to the table variables @tempItem and @ids, so it only runs where
            // both are already declared. Each category adds two statements: a select of its rows
            // with the matching @tempItem server_identity as joinId, then an insert of those rows'
            // server_identity and category id into @ids.
            relatedSql =
                   " select  CyvaVel_" + joinCategoryId + ".* ,bb.server_identity as joinId from CyvaVel_" + joinCategoryId + " CyvaVel_" + joinCategoryId +
                   " inner join @tempItem bb on " + BuildJoinConditionWithAlias(allViewJoins, categoryId, joinCategoryId.Value, "bb");
                   
            relatedSql +=
                        " insert into @ids(zid,categoryId) select CyvaVel_" + joinCategoryId 
                        + ".server_identity, " + joinCategoryId +
                        "  from CyvaVel_" + joinCategoryId + " CyvaVel_" + joinCategoryId +
                   " inner join @tempItem bb on " + BuildJoinConditionWithAlias(allViewJoins, categoryId, joinCategoryId.Value, "bb");

            // Other pattern categories are reached in two hops, through the joined category's
            // table and then @tempItem. Patterns of the joined category are skipped because the
            // first pair already covers it. Each remaining pattern adds its own pair, so two
            // patterns of one category repeat it.
            var otherPatterns = (from x in listPatterns
                        where x.categoryId != joinCategoryId
                        select x).ToList();

            otherPatterns
                .ForEach(x =>
                {
                    int patCategoryId = x.categoryId.Value;
                    otherCategorySql += " select  CyvaVel_" + patCategoryId + ".* ,bb.server_identity as joinId from CyvaVel_" + patCategoryId + " CyvaVel_" + patCategoryId +
                        " inner join   CyvaVel_" + joinCategoryId + "   CyvaVel_" + joinCategoryId + " " +
                          " \r\n\r\n                 on " + BuildJoinCondition(allViewJoins, joinCategoryId.Value, patCategoryId) +
                          "  inner join   @tempItem bb on " + BuildJoinConditionWithAlias(allViewJoins, categoryId, joinCategoryId.Value, "bb");

                    otherCategorySql +=
                       " insert into @ids(zid,categoryId) select CyvaVel_" + patCategoryId + ".server_identity, " + patCategoryId + " from CyvaVel_" + patCategoryId + " CyvaVel_" + patCategoryId +
                        " inner join   CyvaVel_" + joinCategoryId + "   CyvaVel_" + joinCategoryId + " " +
                          " \r\n\r\n                 on " + BuildJoinCondition(allViewJoins, joinCategoryId.Value, patCategoryId) +
                          "  inner join   @tempItem bb on " + BuildJoinConditionWithAlias(allViewJoins, categoryId, joinCategoryId.Value, "bb");

                });

            relatedSql += otherCategorySql;

            return relatedSql;
        }

        protected static List<int> getRulePats(string ruleStr)
        {
            List<int> patternIds = new List<int>();
            // Collects the number after each "c" digit run in text order, case-sensitive and with
            // duplicates kept: "c12 > 0 and c7 = c12" gives [12, 7, 12]. Digits beyond the int
            // range make Convert.ToInt32 throw.
            System.Text.RegularExpressions.MatchCollection matches = System.Text.RegularExpressions.Regex.Matches(ruleStr, @"c(\d+)");
            foreach (System.Text.RegularExpressions.Match m in matches)
            {
                patternIds.Add(Convert.ToInt32(m.Groups[1].Value));
            }

            return patternIds;
        }

        protected static string rowRuleExtractionGroup(string rowRule, List<CooItemPatternDTO> allPats)
        {
            // Rewrites each currentGroup=token clause, ignoring case, and leaves the rest of
            // rowRule unchanged. Only a cN token that names a known pattern ID produces text; any
            // other token removes the clause.
            return Regex.Replace(rowRule, @"currentGroup\s*?=\s*?([a-z0-9A-Z_]+)", m =>
            {
                string columnName = m.Groups[1].Value.ToLower();

                if (System.Text.RegularExpressions.Regex.IsMatch(columnName, @"^c\d+$"))
                {
                    var pattern = allPats.Find(x => "c" + x.ID.ToString() == columnName);
                    if (pattern != null)
                    {
                        // The OUTER APPLY picks one CooUsersAutoGroup row whose userId equals
                        // column cN of CyvaVel_<category>. It accepts rows for that category or
                        // rows with no category. Ordering by categoryId descending puts a
                        // category-specific row ahead of a generic one. The alias autogroup is
                        // what the currentGroup column test in rowRuleExtraction refers to.
                        return @"
                               outer apply (

                                  select top 1 *  from CooUsersAutoGroup autogroup
 
                                  where  CyvaVel_" + pattern.categoryId + @"." + columnName + @" =autogroup.userId and  (isnull(autogroup.categoryId,0)=0 or  isnull(autogroup.categoryId,0)=" + pattern.categoryId + @"  )
 
                                   order by autogroup.categoryId desc ) autogroup
                                ";
                    }
                }

                return "";
            }, RegexOptions.IgnoreCase);
        }

        protected static string rowRuleExtraction(string rowRule, List<CooItemRoleDTO> allroles,
            cUser CurrentUser, List<CooCategoryGroupDTO> pgs, List<CooItemPatternDTO> extPats, int CompanyId, 
            List<CooGroupSetDTO> groupSets)
        {
            // Keyword clauses are rewritten before columns are qualified, so a cN column produced
            // by a currentUser clause also gets its alias.
            string outputStr = string.Empty;
                    
            //rowRule匹配所有currentRole=xxx格式角色解析
            outputStr = Regex.Replace(rowRule, @"currentRole\s*?=\s*?([a-z0-9A-Z_]+)", m =>
            {
                string roleName = m.Groups[1].Value.ToLower();
                // Role names carry a company prefix: with CompanyId 5, currentRole=Admin looks for
                // "5:admin". A found role becomes a true or false test, depending on whether its
                // id appears in the user's RoleIds text. An unknown role drops the clause
                // entirely.
                var role = allroles.Find(x => x.RoleName.ToLower() == CompanyId + ":" + roleName);
                if (role != null)
                {
                    if (CurrentUser.RoleIds.ToLower().Contains(role.RoleId.ToString().ToLower()))
                        return " 1=1 ";
                    else return " 2=1 ";
                }
                return string.Empty;
            }, RegexOptions.IgnoreCase);

            //匹配所有currentUser=xxx
            outputStr = Regex.Replace(outputStr, @"currentUser\s*?=\s*?([a-z0-9A-Z_]+)", m =>
                                      {
                                          string operand = m.Groups[1].Value.ToLower();
                                          // A token starting with "c" that is not a GUID is
                                          // treated as a column holding a user id and compared
                                          // with the current user. A literal GUID is decided
                                          // immediately. Anything else becomes false.
                                          if (operand.StartsWith("c") && !StringExtensions.IsGuid(operand))
                                          {
                                              return operand + " = '" + CurrentUser.UserId.ToString().ToLower() + "' ";
                                          }

                                          if (StringExtensions.IsGuid(operand))
                                          {
                                              if (CurrentUser.UserId == new Guid(operand))
                                                  return " 1=1 ";
                                          }
                                          return " 2=1 ";
                                      }, RegexOptions.IgnoreCase);


            // The widened list means a user in a main group also passes conditions on that group's
            // subgroups.
            var expandedGroupIds = expandGroupIds(CurrentUser.GroupIds, groupSets);
            outputStr = Regex.Replace(outputStr, @"currentGroup\s*?=\s*?([a-z0-9A-Z_]+)", m =>
            {
                string token = m.Groups[1].Value.ToLower();
                if (System.Text.RegularExpressions.Regex.IsMatch(token, @"^c\d+$"))
                {
                    if (expandedGroupIds.IsSplitGuid())
                    {
                        // Expanded ids "g1,g2" become autogroup.groupId in ('g1','g2'). The column
                        // number itself is not used here.
                        var inList = expandedGroupIds.Replace(",", "','");
                        return " autogroup.groupId in  ('" + inList + "')";

                    }
                }
                else
                {
                    // A group name is matched against pgs ignoring case. It is true only when its
                    // id appears in the expanded id text. An unknown name gives the false test
                    // below.
                    var group = pgs.Find(x => x.groupName.ToLower() == token.ToLower());
                    if (group != null)
                    {
                        if (expandedGroupIds.IsSplitGuid())
                        {
                            if (expandedGroupIds.ToLower().Contains(group.groupId.ToString().ToLower()))
                                return " 1=1 ";
                        }
                    }
                }
                return " 2=1 ";
            }, RegexOptions.IgnoreCase);



            // The lookbehind only qualifies a cN token that follows whitespace, so quoted values
            // are left alone. With pattern 12 in category 3, " c12 = 1" becomes " a3.c12 = 1".
            outputStr = Regex.Replace(outputStr, @"(?<=[\s])c(\d+)", m =>
                   {
                       string patternId = m.Groups[1].Value.ToLower();
                       var pattern = extPats.Find(x => x.ID.ToString() == patternId);
                       if (pattern != null)
                       {
                           return "a" + pattern.categoryId + "." + m.Value;
                       }
                       // An ID missing from extPats becomes the string literal '0' in place of a
                       // column.
                       return "'0'";

                   }, RegexOptions.IgnoreCase);

            return outputStr;


        }

        #region 组串减少
        /// <summary>
        /// Returns the distinct union, comma-joined, of the final groups, every intermediate
        /// subgroup and the original ids. Blank input, or input failing IsSplitGuid, returns
        /// Guid.Empty's text instead. With groups "A" and sets A→B and B→C, the result is "C,B,A".
        /// </summary>
        public static string expandGroupIds(string groupIds, List<CooGroupSetDTO> groupSets)
        {
            if (string.IsNullOrWhiteSpace(groupIds) || !(groupIds.IsSplitGuid()))
                return System.Guid.Empty.ToString();
            var ids = groupIds.Split(',');
            List<string> treelist = new List<string>();
            // expandGroup fills treelist as it recurses, so treelist is read only after the call
            // returns.
            var expandedIds = expandGroup(ids.ToList(), groupSets, treelist);

            // treelist holds every subgroup reached, including those between the first and
            // the last level.
            expandedIds.AddRange(treelist);
            expandedIds.AddRange(ids);
            return String.Join(",", expandedIds.Distinct().ToArray());
        }

        /// <summary>
        /// Each call replaces every id that is a mainGroup in lgs by its subGroups, one level at a
        /// time, ignoring case. Ids without subgroups pass through unchanged.
        /// </summary>
        protected static List<string> expandGroup(List<string> groupIds, List<CooGroupSetDTO> lgs, List<string> treelist)
        {

            var mainGroups = (from c in lgs
                              from d in groupIds
                              where c.mainGroup.ToString().ToLower() == d.ToLower()
                              select c).ToList();
            // With sets A→B and B→A, the first call swaps A for B and the second swaps B for A.
            // The third call finds both rows among includeGroups and returns [A].
            var includeGroups = (from c in lgs
                                 from d in treelist
                                 where c.subGroup.ToString().ToLower() == d.ToLower()
                                 select c).ToList();
            // Recursion stops when every row to expand leads to a subgroup already recorded in
            // treelist, so a cycle among the sets ends it. It also stops when there is nothing
            // left to expand.
            if (mainGroups.All(x => includeGroups.Contains(x)))
            {
                return groupIds;
            }
            if (mainGroups.Count == 0)
            {
                return groupIds;
            }

            var mainIds = mainGroups.Select(x => x.mainGroup.ToString().ToLower()).ToList();
            // Except also drops duplicate ids from the list.
            groupIds = groupIds.Except(mainIds).ToList();
            foreach (var groupSet in mainGroups)
            {
                groupIds.Add(groupSet.subGroup.ToString());
                // treelist is shared across every recursive call. A row expanded again adds its
                // subgroup twice, and the caller's Distinct removes the duplicate.
                treelist.Add(groupSet.subGroup.ToString());
            }
            return expandGroup(groupIds, lgs, treelist);
        }
        #endregion
    }
}
