/*
 * Builds a SQL select statement for a page's view. selectBuilding turns each viewed pattern into
 * columns of the select list, starts the from clause at the main category's table, and left-joins
 * every other viewed category along a chain of view links. The chain comes from the page's join
 * setting when it names the category; otherwise it comes from chainJoins, a breadth-first search
 * over the view links that returns the path from the main category. Elements whose property
 * carries a level get their own aliased joins and columns, one per level. Both methods read class
 * state (argsDic, page, pats, viewJoins) rather than taking it as parameters.
 */
using CyvaVel.WcfCommon.DTO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace zentevio
{
    public partial class GETDATA : ZENTEVIOBase
    {
        /// <summary>
        /// Each viewed pattern becomes columns named c{pattern ID} on tables named
        /// CyvaVel_{category ID}. mainCategoryId must have a value, since .Value is read on it
        /// below. sub only decides which link is taken when several join the same two categories.
        /// </summary>
        public string selectBuilding(List<CooItemPatternDTO> viewPats, int? mainCategoryId, bool sub)
        {
            StringBuilder fromClause = new StringBuilder();
            StringBuilder selectList = new StringBuilder();

            // The constant first column lets every later entry start with a comma, even when
            // viewPats is empty.
            selectList.Append(" 1 as tempxxx");
            // Every view pattern must carry a category; a null categoryId makes .Value throw.
            var viewCategoryIds = viewPats.Select(x => x.categoryId.Value).Distinct().ToList();
            // elements is read from argsDic and narrowed to the current page, so argsDic and page
            // must be set before the call.
            List<CooPageElementDTO> elements = argsDic["elements"] as List<CooPageElementDTO>;
            var pageElements = elements.Where(c => c.pageId == page.ID).ToList();
            // Pairs each element on this page with the pattern it is placed on (taken from pats,
            // not only the viewed ones) and keeps those whose property text holds a "level" key.
            // The level is the digit string after the key, so {"level": 2} yields "2"; it is an
            // empty string when no digits follow.
            var leveledElements = (from c in pageElements
                      from d in pats
                      select new { c, d })
                       .Where(a => a.c.patternId == a.d.ID && !string.IsNullOrWhiteSpace(a.c.property) && a.c.property.Contains("\"level\""))
                      .Select(a => new { a.c.patternId, a.d.categoryId, level = Regex.Match(a.c.property, @"""level""\s*?:\s*?(\d+)", RegexOptions.IgnoreCase).Groups[1].Value }).ToList();
            // levels holds each distinct level once; it stays empty when no element has one, which
            // skips the level joins at the end.
            List<string> levels = new List<string>();
            if (leveledElements != null && leveledElements.Count > 0)
            {
                levels = leveledElements.Select(x => x.level).Distinct().ToList();
            }
            foreach (var viewCategoryId in viewCategoryIds)
            {
                var categoryPats = viewPats.Where(x => x.categoryId == viewCategoryId).ToList();

                foreach (var pat in categoryPats)
                {
                    // Id columns of a non-main category are aliased, c{pattern} for the ID and
                    // c{category}rowid for server_identity, so they stay apart from the main
                    // table's unaliased ID and server_identity.
                    if (pat.pTypeId == (int)PropertyType.Id)
                    {
                        if (viewCategoryId != mainCategoryId)
                        {
                            selectList.Append(string.Format(",CyvaVel_{0}.ID as c{1} ,CyvaVel_{0}.server_identity as c{0}rowid", pat.categoryId, pat.ID));
                        }
                        else
                        {//主类基本属性
                            selectList.Append(string.Format(",CyvaVel_{0}.ID ,CyvaVel_{0}.ID as c{1}  ,CyvaVel_{0}.server_identity  ", pat.categoryId, pat.ID));
                        }
                    }
                    else if (pat.pTypeId == (int)PropertyType.Tree)
                    {//子元素
                        // Only the main category adds the tree columns depth, treeNode and
                        // treeText; other categories contribute just their c{pattern} value.
                        if (viewCategoryId == mainCategoryId)
                        {
                            selectList.Append(string.Format(",c{1} ,CyvaVel_{0}.depth , CyvaVel_{0}.treeNode , CyvaVel_{0}.treeText ", pat.categoryId, pat.ID));
                        }
                        else
                        {
                            selectList.Append(string.Format(",c{0}", pat.ID));
                        }
                    }
                    else
                    {
                        // When a category has leveled elements, its columns are qualified with the
                        // plain table name, keeping them apart from the same columns brought in by
                        // the CyvaVel_{cat}_{level} alias joins below.
                        if (leveledElements != null && leveledElements.Any(x => x.categoryId == pat.categoryId))
                        {
                            selectList.Append(string.Format(",CyvaVel_{0}.c{1}", pat.categoryId, pat.ID));
                        }
                        else
                        {
                            selectList.Append(string.Format(",c{0}", pat.ID));
                        }
                    }
                }
            }

            if (leveledElements != null && leveledElements.Count > 0)
            {
                foreach (var leveled in leveledElements)
                {
                    // Only the category that the level join below adds for this level is selected.
                    if (leveled.categoryId != mainCategoryId && leveledElements.Any(b => b.level == leveled.level && b.categoryId == mainCategoryId)
                        && leveledElements.First(b => b.level == leveled.level && b.categoryId != mainCategoryId).categoryId == leveled.categoryId
                        && viewJoins.Any(v => v.categoryId == leveled.categoryId && v.joinCategoryId == mainCategoryId))
                        selectList.Append(string.Format(",CyvaVel_{0}_{1}.c{2} as c{2}_{1}", leveled.categoryId, leveled.level, leveled.patternId));
                }

            }

            // The main category's table is the root and all later joins are left joins, so rows of
            // the main table are kept even when a joined category has no match.
            fromClause.Append(string.Format(" from CyvaVel_{0}", mainCategoryId));

            // Tracks tables already in the from clause so that a category reached by several
            // chains is joined only once.
            List<int> jointedCategories = new List<int>();
            jointedCategories.Add(mainCategoryId.Value);
            iDebug(viewCategoryIds);
            iDebug(mainCategoryId);
            iDebug("yyyyy");

            // Maps a category ID to the chain configured for it in the page's join setting; a
            // configured chain takes the place of the searched one.
            var dicJoins = new Dictionary<int, List<int>>();

            if (page != null && !string.IsNullOrWhiteSpace(page.pageProperty))
            {
                // Captures the text of a 'join' or "join" entry, written with no spaces around the
                // colon, up to the next quote; the result is empty when the page property has no
                // such entry.
                string joinJson = Regex.Match(page.pageProperty, @"['""]join['""]:['""]([^'""]+)['""]").Groups[1].Value;
                if (!string.IsNullOrWhiteSpace(joinJson))
                {
                    // The captured text is read as a JSON object: each property name is a category
                    // ID, and the items of its value are the category IDs of its chain, each
                    // converted with Convert.ToInt32.
                    JObject joinSetting = (JObject)JsonConvert.DeserializeObject(joinJson);
                    foreach (var item in joinSetting.Properties())
                    {
                        int cateId = Convert.ToInt32(item.Name);
                        var joins = new List<int>();
                        foreach (var joinValue in item.Values())
                        {
                            joins.Add(Convert.ToInt32(joinValue.ToString()));
                        }
                        dicJoins.Add(cateId, joins);
                    }
                }
            }


            // Categories are handled in the order they first appear in viewPats; the main category
            // is skipped because it is already the from table.
            foreach (var viewCategoryId in viewCategoryIds)
            {//某个类别的所有元素
                if (viewCategoryId != mainCategoryId)
                {//不是主类元素
                    var innerJoins = new List<int>();
                    if (dicJoins.ContainsKey(viewCategoryId))
                    {
                        innerJoins = dicJoins[viewCategoryId];
                    }
                    else
                    {                        
                        // On success innerJoins reads [0, main, ..., viewCategoryId]. If viewCategoryId
                        // is not reached within seven levels it stays empty and no join is added for it.
                        chainJoins(mainCategoryId, viewCategoryId, viewJoins, ref innerJoins);
                    }
                    iDebug(innerJoins);
                    // Index 0 holds the placeholder 0 and index 1 the main category, which is
                    // already in the from clause, so only a chain with a third entry adds joins. A
                    // configured chain must follow the same layout.
                    if (innerJoins.Count > 2)
                    {
                        // Each step joins innerJoins[i] onto innerJoins[i - 1]. For [0, 5, 8, 9]
                        // with main 5, i = 2 joins table 8 from 5 and i = 3 joins table 9 from 8.
                        for (int i = 2; i < innerJoins.Count; i++)
                        {
                            // chainJoins follows links in either direction, so a link stored either
                            // way between the previous category and the next one counts; with
                            // several, the lowest baseId is used, or the highest when sub is true.
                            var links = viewJoins.Where(x => (x.joinCategoryId == innerJoins[i - 1] && x.categoryId == innerJoins[i]) || (x.categoryId == innerJoins[i - 1] && x.joinCategoryId == innerJoins[i])).OrderByDescending(x => x.baseId).ToList();
                            if (!sub)
                            {
                                links = links.OrderBy(x => x.baseId).ToList();
                            }
                            // When no stored link connects the two categories, the list is empty
                            // and links[0] throws.
                            var link = links[0];
                            // baseId names the pattern whose column holds the join key; a link
                            // whose base pattern is not in pats adds no join.
                            var basePat = pats.FirstOrDefault(p => p.ID == link.baseId);
                            iDebug(link);
                            iDebug("xxx1");
                            if (basePat != null)
                            {
                                // When the previous chain entry is the link's categoryId, the new
                                // table is its joinCategoryId. Otherwise the link is stored the
                                // other way round and the new table is its categoryId.
                                if (innerJoins[i - 1] == link.categoryId)
                                {
                                    if (!jointedCategories.Contains(link.joinCategoryId.Value))
                                    {
                                        jointedCategories.Add(link.joinCategoryId.Value);
                                        // An Id-type base pattern is matched against
                                        // server_identity; any other base column is matched
                                        // against the joinPatternId column.
                                        if (basePat.pTypeId == (int)PropertyType.Id)
                                        {
                                            fromClause.Append(string.Format(" left join CyvaVel_{0} on c{1} = {2} ", link.joinCategoryId, link.baseId, "CyvaVel_" + link.joinCategoryId + ".server_identity"));
                                        }
                                        else
                                        {
                                            fromClause.Append(string.Format(" left join CyvaVel_{0} on c{1} = c{2} ", link.joinCategoryId, link.baseId, link.joinPatternId));
                                        }
                                    }
                                }
                                else
                                {
                                    if (!jointedCategories.Contains(link.categoryId.Value))
                                    {
                                        jointedCategories.Add(link.categoryId.Value);
                                        if (basePat.pTypeId == (int)PropertyType.Id)
                                        {
                                            fromClause.Append(string.Format(" left join CyvaVel_{0} on c{1} = {2} ", link.categoryId, link.baseId, "CyvaVel_" + link.joinCategoryId + ".server_identity"));
                                        }
                                        else
                                        {
                                            fromClause.Append(string.Format(" left join CyvaVel_{0} on c{1} = c{2} ", link.categoryId, link.baseId, link.joinPatternId));
                                        }
                                    }
                                }
                                iDebug(fromClause);
                            }
                        }
                    }
                }
            }
            // Each level adds one aliased join of the first non-main category at that level, and
            // only when the main category also has an element at the same level.
            if (levels.Count > 0)
            {               
                foreach (var level in levels)
                {
                    var baseCategory = leveledElements.FirstOrDefault(x => x.level == level && x.categoryId == mainCategoryId);
                    var leveledCategory = leveledElements.FirstOrDefault(x => x.level == level && x.categoryId != mainCategoryId);
                    if (baseCategory != null && leveledCategory != null)
                    {
                        var mainJoins = viewJoins.Where(x => x.categoryId == leveledCategory.categoryId && x.joinCategoryId == mainCategoryId).ToList();
                        // Only a link stored from the leveled category to the main one is used;
                        // the first such link's c{baseId} column is matched to the alias's
                        // server_identity.
                        if (mainJoins.Count > 0)
                        {
                            // The alias CyvaVel_{cat}_{level} lets the same category table be
                            // joined once for each level.
                            fromClause.Append(string.Format(" left join CyvaVel_{0} as CyvaVel_{0}_{1} on CyvaVel_{0}_{1}.server_identity = c{3} ", leveledCategory.categoryId, leveledCategory.level, mainJoins[0].joinPatternId, mainJoins[0].baseId));
                        }
                    }
                }
            }
            // The result is the select list followed by the from clause, e.g. "select  1 as
            // tempxxx,c12 from CyvaVel_5 left join CyvaVel_8 on c20 = c31 ".
            return "select " + selectList.ToString() + fromClause.ToString();
        }

        /// <summary>
        /// Searches breadth first from baseCategoryId through viewjoins, following each link in
        /// either direction, for at most seven levels. On success it appends the path to
        /// chainCategories as [0, base, ..., joinCategoryId] and returns true; otherwise it leaves
        /// the list untouched and returns false. The list is appended to, not cleared, so callers
        /// pass an empty one.
        /// </summary>
        public bool chainJoins(int? baseCategoryId, int? joinCategoryId, List<CooViewJoinDTO> viewjoins, ref List<int> chainCategories)
        {
            int currentCategoryId = 0;
            // Each node is (parent category, category, depth); the root's parent 0 is what ends up
            // at index 0 of the result.
            List<wTuple> tree = new List<wTuple>();
            // Keeps a category from entering the tree twice, so the first, shortest route to it
            // wins and cycles in the links are not followed.
            List<int> seenCategories = new List<int>();
            tree.Add(new wTuple(0, baseCategoryId, 0));
            seenCategories.Add(baseCategoryId.Value);
            int limitLevel = 0;
            // The post-increment means the body runs with limitLevel 1 to 7, each pass looking at
            // nodes of depth limitLevel - 1. After a break, limitLevel still equals the depth of
            // the step that found the target.
            while (limitLevel++ < 7)
            {
                var levelList = tree.Where(x => x.id3 == limitLevel - 1).ToList();
                // Collects every link with either end on a category at the current depth.
                var links = viewjoins.Where(x => levelList.Any(l => l.id2 == x.categoryId || l.id2 == x.joinCategoryId)).ToList();
                iDebug(links);
                // The target is found as soon as any collected link touches it; currentCategoryId
                // becomes the other end of the first such link.
                if (links.Any(x => x.joinCategoryId == joinCategoryId) || links.Any(x => x.categoryId == joinCategoryId))
                {
                    var targetLink = links.FirstOrDefault(x => x.joinCategoryId == joinCategoryId || x.categoryId == joinCategoryId);
                    if (targetLink.joinCategoryId == joinCategoryId)
                    {
                        currentCategoryId = targetLink.categoryId.Value;
                    }
                    else
                    { 
                        currentCategoryId = targetLink.joinCategoryId.Value;
                    }                    
                    break;
                }
                var levelCategoryIds = levelList.Select(x => x.id2.Value).ToList();
                // Grows the next depth: the end of each link that is not on the current depth
                // becomes a child of the end that is, unless that category was already seen.
                foreach (var link in links)
                {
                    if (levelCategoryIds.Contains(link.categoryId.Value))
                    {
                        if (!seenCategories.Contains(link.joinCategoryId.Value))
                        {
                            tree.Add(new wTuple(link.categoryId.Value, link.joinCategoryId.Value, limitLevel));
                            seenCategories.Add(link.joinCategoryId.Value);
                        }
                    }
                    else
                    {
                        if (!seenCategories.Contains(link.categoryId.Value))
                        {
                            tree.Add(new wTuple(link.joinCategoryId.Value, link.categoryId.Value, limitLevel));
                            seenCategories.Add(link.categoryId.Value);
                        }
                    }
                }
                iDebug(tree);
            }
            // A found path only counts for a positive category ID, since 0 means nothing was
            // found.
            if (currentCategoryId > 0)
            {
                chainCategories.Add(joinCategoryId.Value);
                chainCategories.Add(currentCategoryId);
                // Walks parent pointers back from the category before the target. If the target
                // was found at limitLevel 2 via X, the list is [target, X]; j = 2 adds base (X's
                // parent), j = 1 adds 0 (the root's parent), and the reverse gives [0, base, X,
                // target].
                for (int j = limitLevel; j > 0; j--)
                {
                    var parent = tree.FirstOrDefault(x => x.id3 == j - 1 && x.id2 == currentCategoryId);
                    currentCategoryId = parent.id1.Value;
                    chainCategories.Add(currentCategoryId);
                }
                chainCategories.Reverse();
            }
            else
            {
                return false;
            }
            return true;
        }
    }
}
