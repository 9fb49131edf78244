using CyvaVel.Core;
using CyvaVel.WcfCommon.DTO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace zentevio
{
    public partial class GETDATA : ZENTEVIOBase
    {
        public string selectBuilding(List<CooItemPatternDTO> viewPats, int? mainCategoryId, bool sub)
        {
            string result = string.Empty;
            StringBuilder sb = new StringBuilder();
            StringBuilder sb2 = new StringBuilder();
            StringBuilder after = new StringBuilder();

            // This dummy first column lets every later column start with a comma.
            sb2.Append(" 1 as tempxxx");
            var allCs = viewPats.Select(x => x.categoryId.Value).Distinct().ToList();
            List<CooPageDTO> pages = argsDic["pages"] as List<CooPageDTO>;
            var p14 = pages.FirstOrDefault(x => x.pageType == (short)14);
            List<CooPageElementDTO> elements = argsDic["elements"] as List<CooPageElementDTO>;
            var ttels = elements.Where(c => c.pageId == page.ID).ToList();
            // Page elements whose property JSON has a "level" value, paired with their pattern and
            // category. level is kept as the matched digit text.
            var xx = (from c in ttels
                      from d in pats
                      select new { c, d })
                       .Where(a => a.c.patternId == a.d.ID && !string.IsNullOrWhiteSpace(a.c.property) && a.c.property.Contains("\"level\""))
                      .Select(a => new { a.c.patternId, a.d.categoryId, level = Regex.Match(a.c.property, @"""level""\s*?:\s*?(\d+)", RegexOptions.IgnoreCase).Groups[1].Value }).ToList();
            List<string> lvs = new List<string>();
            if (xx != null && xx.Count > 0)
            {
                lvs = xx.Select(x => x.level).Distinct().ToList();
            }
            foreach (var cc in allCs)
            {
                var ps = viewPats.Where(x => x.categoryId == cc).ToList();

                foreach (var p in ps)
                {
                    if (p.pTypeId == 16)
                    {
                        if (cc != mainCategoryId)
                        {
                            // For a non-main category, the row identity is aliased per category,
                            // as c{categoryId}rowid, so it does not clash with the main table's
                            // columns.
                            sb2.Append(string.Format(",CyvaVel_{0}.ID as c{1} ,CyvaVel_{0}.server_identity as c{0}rowid", p.categoryId, p.ID));
                        }
                        else
                        {//主类基本属性
                            // For the main category, ID and server_identity are selected without
                            // an alias, next to the pattern alias.
                            sb2.Append(string.Format(",CyvaVel_{0}.ID ,CyvaVel_{0}.ID as c{1}  ,CyvaVel_{0}.server_identity  ", p.categoryId, p.ID));
                        }
                    }
                    else if (p.pTypeId == 18)
                    {//子元素
                        if (cc == mainCategoryId)
                        {
                            sb2.Append(string.Format(",c{1} ,CyvaVel_{0}.depth , CyvaVel_{0}.treeNode , CyvaVel_{0}.treeText ", p.categoryId, p.ID));
                        }
                        else
                        {
                            sb2.Append(string.Format(",c{0}", p.ID));
                        }
                    }
                    else
                    {
                        // Once a category has a leveled element, its table can appear more than
                        // once, so its columns must be qualified by the table name.
                        if (xx != null && xx.Any(x => x.categoryId == p.categoryId))
                        {
                            sb2.Append(string.Format(",CyvaVel_{0}.c{1}", p.categoryId, p.ID));
                        }
                        else
                        {
                            sb2.Append(string.Format(",c{0}", p.ID));
                        }
                    }
                }
            }

            if (xx != null && xx.Count > 0)
            {
                foreach (var x in xx)
                {
                    // Only the category that the level join below adds for this level is selected.
                    if (x.categoryId != mainCategoryId && xx.Any(b => b.level == x.level && b.categoryId == mainCategoryId)
                        && xx.First(b => b.level == x.level && b.categoryId != mainCategoryId).categoryId == x.categoryId
                        && viewJoins.Any(v => v.categoryId == x.categoryId && v.joinCategoryId == mainCategoryId))
                        sb2.Append(string.Format(",CyvaVel_{0}_{1}.c{2} as c{2}_{1}", x.categoryId, x.level, x.patternId));
                }

            }

            sb.Append(string.Format(" from CyvaVel_{0}", mainCategoryId));

            List<int> jointedCategories = new List<int>();
            jointedCategories.Add(mainCategoryId.Value);
            iDebug(allCs);
            iDebug(mainCategoryId);
            iDebug("yyyyy");

            var dicJoins = new Dictionary<int, List<int>>();

            // The join setting is read by regex, and only up to the next quote. The embedded JSON
            // therefore cannot contain quotes, and its keys and values must be integers, or
            // Convert.ToInt32 throws. Each value list should have the same shape as a chainJoins
            // result, with a placeholder at index 0.
            if (page != null && !string.IsNullOrWhiteSpace(page.pageProperty))
            {
                string properties = Regex.Match(page.pageProperty, @"['""]join['""]:['""]([^'""]+)['""]").Groups[1].Value;
                if (!string.IsNullOrWhiteSpace(properties))
                {
                    JObject oJob = (JObject)JsonConvert.DeserializeObject(properties);
                    foreach (var item in oJob.Properties())
                    {
                        int cateId = Convert.ToInt32(item.Name);
                        var joins = new List<int>();
                        foreach (var item2 in item.Values())
                        {
                            joins.Add(Convert.ToInt32(((object)item2).ToString()));
                        }
                        dicJoins.Add(cateId, joins);
                    }
                }
            }


            foreach (var c in allCs)
            {//某个类别的所有元素
                if (c != mainCategoryId)
                {//不是主类元素
                    var innerJoins = new List<int>();
                    if (dicJoins.ContainsKey(c))
                    {
                        innerJoins = dicJoins[c];
                    }
                    else
                    {                        
                        // On success innerJoins reads [0, main, ..., c]. If c is not reached
                        // within seven levels it stays empty and no join is added for c.
                        chainJoins(mainCategoryId, c, viewJoins, ref innerJoins);
                    }
                    iDebug(innerJoins);
                    // Index 0 is always the 0 placeholder, so a usable path has at least three
                    // entries. Pairs are taken from index 1 on, which is why i starts at 2.
                    if (innerJoins.Count > 2)
                    {
                        for (int i = 2; i < innerJoins.Count; i++)
                        {
                            // chainJoins follows links in either direction, so a link stored either
                            // way between the previous category and the next one counts; with
                            // several, the lowest baseId is used, or the highest when sub is true.
                            var cvj = viewJoins.Where(x => (x.joinCategoryId == innerJoins[i - 1] && x.categoryId == innerJoins[i]) || (x.categoryId == innerJoins[i - 1] && x.joinCategoryId == innerJoins[i])).OrderByDescending(x => x.baseId).ToList();
                            if (!sub)
                            {
                                cvj = cvj.OrderBy(x => x.baseId).ToList();
                            }
                            var cvjFoo = cvj[0];
                            var patFoo = pats.FirstOrDefault(p => p.ID == cvjFoo.baseId);
                            iDebug(cvjFoo);
                            iDebug("xxx1");
                            if (patFoo != null)
                            {
                                if (innerJoins[i - 1] == cvjFoo.categoryId)
                                {
                                    // jointedCategories keeps each category table joined only
                                    // once, even when several category paths pass through it.
                                    if (!jointedCategories.Contains(cvjFoo.joinCategoryId.Value))
                                    {
                                        jointedCategories.Add(cvjFoo.joinCategoryId.Value);
                                        // Type 16 stores the related row's server_identity, so the
                                        // join matches on that column and not on a pattern column.
                                        if (patFoo.pTypeId == 16)
                                        {
                                            sb.Append(string.Format(" left join CyvaVel_{0} on c{1} = {2} ", cvjFoo.joinCategoryId, cvjFoo.baseId, "CyvaVel_" + cvjFoo.joinCategoryId + ".server_identity"));
                                        }
                                        else
                                        {
                                            sb.Append(string.Format(" left join CyvaVel_{0} on c{1} = c{2} ", cvjFoo.joinCategoryId, cvjFoo.baseId, cvjFoo.joinPatternId));
                                        }
                                    }
                                }
                                else
                                {
                                    if (!jointedCategories.Contains(cvjFoo.categoryId.Value))
                                    {
                                        jointedCategories.Add(cvjFoo.categoryId.Value);
                                        if (patFoo.pTypeId == 16)
                                        {
                                            sb.Append(string.Format(" left join CyvaVel_{0} on c{1} = {2} ", cvjFoo.categoryId, cvjFoo.baseId, "CyvaVel_" + cvjFoo.joinCategoryId + ".server_identity"));
                                        }
                                        else
                                        {
                                            sb.Append(string.Format(" left join CyvaVel_{0} on c{1} = c{2} ", cvjFoo.categoryId, cvjFoo.baseId, cvjFoo.joinPatternId));
                                        }
                                    }
                                }
                                iDebug(sb);
                            }
                        }
                    }
                }
            }
            if (lvs.Count > 0)
            {               
                foreach (var l in lvs)
                {
                    var baseCategory = xx.FirstOrDefault(x => x.level == l && x.categoryId == mainCategoryId);
                    // For each level, only the first non-main category found is joined, and only
                    // when the main category also has an element at that level.
                    var c = xx.FirstOrDefault(x => x.level == l && x.categoryId != mainCategoryId);
                    if (baseCategory != null && c != null)
                    {
                        var vjn = viewJoins.Where(x => x.categoryId == c.categoryId && x.joinCategoryId == mainCategoryId).ToList();
                        if (vjn.Count > 0)
                        {
                            // The alias CyvaVel_{cat}_{level} lets the same category table be
                            // joined once for each level.
                            sb.Append(string.Format(" left join CyvaVel_{0} as CyvaVel_{0}_{1} on CyvaVel_{0}_{1}.server_identity = c{3} ", c.categoryId, c.level, vjn[0].joinPatternId, vjn[0].baseId));
                        }
                    }
                }
            }
            sb2.Append(after);
            result = "select " + sb2.ToString() + sb.ToString();

            return result;
        }

        /// <summary>
        /// Breadth-first search from baseCategoryId to joinCategoryId over viewjoins, treating each
        /// link as usable in both directions. It searches at most seven levels. On success
        /// chainCategories gets 0, base, each category in between, then the target; on failure it
        /// gets nothing and the method returns false.
        /// </summary>
        public bool chainJoins(int? baseCategoryId, int? joinCategoryId, List<CooViewJoinDTO> viewjoins, ref List<int> chainCategories)
        {
            int currentCategoryId = 0;
            List<wTuple> tupleL = new List<wTuple>();
            List<int> tmpList = new List<int>();
            // A wTuple holds (parent, category, level). The root's parent is 0, and that 0 becomes
            // the leading placeholder in the path.
            tupleL.Add(new wTuple(0, baseCategoryId, 0));
            tmpList.Add(baseCategoryId.Value);
            int limitLevel = 0;
            // limitLevel is the level now being expanded plus one; when the loop breaks it equals
            // the level at which the target's neighbour was found.
            while (limitLevel++ < 7)
            {
                var levelList = tupleL.Where(x => x.id3 == limitLevel - 1).ToList();
                // Links touching any category of the previous level, in either direction.
                var cvjs = viewjoins.Where(x => levelList.Any(l => l.id2 == x.categoryId || l.id2 == x.joinCategoryId)).ToList();
                iDebug(cvjs);
                if (cvjs.Any(x => x.joinCategoryId == joinCategoryId) || cvjs.Any(x => x.categoryId == joinCategoryId))
                {
                    // The other end of the matching link is already in the tree, at level
                    // limitLevel - 1, and becomes the start of the walk back.
                    var cx = cvjs.FirstOrDefault(x => x.joinCategoryId == joinCategoryId || x.categoryId == joinCategoryId);
                    if (cx.joinCategoryId == joinCategoryId)
                    {
                        currentCategoryId = cx.categoryId.Value;
                    }
                    else
                    { 
                        currentCategoryId = cx.joinCategoryId.Value;
                    }                    
                    break;
                }
                var tmpId = levelList.Select(x => x.id2.Value).ToList();
                foreach (var cvj in cvjs)
                {
                    // A new category is added to the next level only if it has not been seen
                    // before, so cycles in the links are never followed.
                    if (tmpId.Contains(cvj.categoryId.Value))
                    {
                        if (!tmpList.Contains(cvj.joinCategoryId.Value))
                        {
                            tupleL.Add(new wTuple(cvj.categoryId.Value, cvj.joinCategoryId.Value, limitLevel));
                            tmpList.Add(cvj.joinCategoryId.Value);
                        }
                    }
                    else
                    {
                        if (!tmpList.Contains(cvj.categoryId.Value))
                        {
                            tupleL.Add(new wTuple(cvj.joinCategoryId.Value, cvj.categoryId.Value, limitLevel));
                            tmpList.Add(cvj.categoryId.Value);
                        }
                    }
                }
                iDebug(tupleL);
            }
            if (currentCategoryId > 0)
            {
                chainCategories.Add(joinCategoryId.Value);
                chainCategories.Add(currentCategoryId);
                // Walk back through the parents. Example: with base 3 linked to 5 and 5 linked to
                // 9, asking for 9 breaks at limitLevel 2 with current 5. The list builds as [9,
                // 5], then [9, 5, 3], then [9, 5, 3, 0], and after the reverse it is [0, 3, 5, 9].
                for (int j = limitLevel; j > 0; j--)
                {
                    var t1 = tupleL.FirstOrDefault(x => x.id3 == j - 1 && x.id2 == currentCategoryId);
                    currentCategoryId = t1.id1.Value;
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
