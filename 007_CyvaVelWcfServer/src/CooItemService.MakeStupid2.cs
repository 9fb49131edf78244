/*
 * Turns a list of items into rows of a runtime-loaded type named StupidDynamic_N, one property vK
 * for each display pattern plus trailing slots for depth and tree index. makeStupid2 orders the
 * patterns by ID. For each item and pattern it picks the item itself or a joined item from another
 * category. It then reads the value either through a mapped property or from the item's tagged SET
 * strings of the form "<patternId:value/>". It writes the value into the slot through reflection.
 * FindBack is separate: it runs one parameterized UPDATE that sets status=1 on CooItem rows
 * matched by indexId, company and category.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.Data;
using CyvaVel.WcfServer.ServerCore;
using CyvaVel.Core;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using MIDALOR.COM.SQLWrap;

namespace CyvaVel.WcfServer
{
    public partial class CooItemService : BaseService, CyvaVel.WcfCommon.ICooItemService
    {
        /// <summary>
        /// Returns one boxed row per item of listCooItemRet. excolumns holds the pattern IDs whose
        /// value is read from a CooItemDTO property, and dc gives that property's name. mappingIds
        /// translates a parent ID into the value shown for pattern type 18. listCooItemOther and
        /// listCooItemJoins supply the items from other categories.
        /// </summary>
        protected List<object> makeStupid2(List<CooItemPatternDTO> listPatterns, List<CooItemDTO> listCooItemRet, List<CooItemDTO> listCooItemOther, List<AttachmentDTO> listAttachments, List<CooItemJoinDTO> listCooItemJoins, List<int> excolumns, Dictionary<int, string> dc, Dictionary<int, int> mappingIds)
        {
            //StupidDynamic
            var rows = new List<object>();
            //Pattern version , category , parentid , fulltext search
            var slotCount = listPatterns.Count + 3;
            // Returns the empty list before any SCS lookup or type loading is done.
            if (listCooItemRet.Count == 0)
            {
                return rows;
            }



            var listCompanyPatterns = SCS.ListCompanyPatterns(this.companyId);

            // The view joins are used only by the string case, to decide whether a cross-category
            // column gathers values from several joined items.
            var listViewJoins = SCS.ListViewJoins(this.companyId);

            //filter Pattern Permisison
            var allowedPatterns = SCS.allowedPatterns(listPatterns, companyId, Guser);

            // Each case that builds a regex assigns a new StringBuilder here, so no text carries
            // over between patterns.
            var tagPattern = new StringBuilder();

            // This is a cross product of other items and join records, kept where the join's
            // joinId equals the item's ID. An item reached by two join records appears in two
            // pairs. The lookups below then select the pairs by baseId and joinCategoryId.
            var joinedItems = listCooItemOther.SelectMany(c => listCooItemJoins, (c, d) => new Pair<CooItemDTO, CooItemJoinDTO>(c, d)).Where(a => a.First.ID == a.Second.joinId).Select(a => new Pair<CooItemDTO, CooItemJoinDTO>(a.First, a.Second)).ToList();


            //order patterns               
            listPatterns = listPatterns.OrderBy(x => x.ID).ToList();

            // Passing true makes GetType throw if no type exists for this slot count. For example,
            // 4 patterns give slotCount 7 and StupidDynamic_7, with v0..v3 for the patterns, v4
            // for depth and v6 for treeIndex.
            var type = Type.GetType("CyvaVel.Core.StupidDynamic_" + slotCount + ",CyvaVel.Core", true);
            // Rows are produced in the order of listCooItemRet, one per item.
            foreach (var item in listCooItemRet)
            {
                //stupidDynamic
                var row = Activator.CreateInstance(type);

                // slot advances exactly once per pattern, whether a value is written, skipped or
                // denied. Slot K therefore always matches the K-th pattern in ID order.
                int slot = 0;

                foreach (var pattern in listPatterns)
                {

                    // A pattern missing from allowedPatterns still uses up its slot, but no case
                    // writes to it. The property keeps its default.
                    bool canShow = true;
                    if (!allowedPatterns.Any(x => x.ID == pattern.ID))
                    {
                        canShow = false;
                    }


                    CooItemDTO currentCi = item;

                    // A pattern from another category is resolved through a join whose baseId is
                    // this item and whose joinCategoryId is the pattern's category.
                    if (pattern.categoryId != item.categoryId)
                    {
                        currentCi = null;


                        // Only the first matching joined item is used as currentCi here. The
                        // string case can combine all of them.
                        var joined = joinedItems.Where(x => x.Second.baseId == item.ID && x.Second.joinCategoryId == pattern.categoryId).ToList();

                        if (joined.Count > 0)
                        {
                            currentCi = joined[0].First;
                        }
                    }

                    // When there is no item to read from, the slot is skipped. The depth write at
                    // the end of the loop body is also skipped for this pattern.
                    if (currentCi == null)
                    {
                        slot++; // for STE
                        continue;
                    }

                    // pTypeId selects where the value comes from and what CLR type is written. Any
                    // type without a case reaches default, which writes null.
                    switch (pattern.pTypeId)
                    {
                        // Pattern type 15 consumes a slot without writing anything.
                        case 15:
                            {
                                break;
                            }
                        case 2: //number
                        case 3: //number
                            {
                                if (currentCi != null && canShow)
                                {
                                    int? value = null;
                                    // For mapped columns, the named property is read through
                                    // reflection and cast to int?. That property must therefore
                                    // hold an int or int?.
                                    if (excolumns.Contains(pattern.ID))
                                    {
                                        value = (int?)currentCi.GetType().GetProperty(dc[pattern.ID]).GetValue(currentCi, null);
                                    }
                                    else
                                    {
                                        if (!string.IsNullOrWhiteSpace(currentCi.intSET))
                                        {
                                            // For example, intSET "<12:-5/><13:40/>" with pattern
                                            // 12 captures "-5", giving -5. Without a match
                                            // Groups[1].Value is empty, so value stays null.
                                            var foundString = Regex.Match(currentCi.intSET, "<" + pattern.ID + @":([\d-]+)/>").Groups[1].Value;
                                            if (!string.IsNullOrWhiteSpace(foundString))
                                            {
                                                value = Convert.ToInt32(foundString);
                                            }
                                        }
                                    }
                                    // Unlike the float and datetime cases, null is written here
                                    // when nothing was found.
                                    type.GetProperty("v" + slot).SetValue(row, value, null);
                                }
                                break;
                            }
                        case 21: //public
                            {
                                if (canShow && currentCi != null)
                                {
                                    var isPublic = false;
                                    // A null isPublic is shown as false.
                                    if (currentCi.isPublic != null)
                                    {
                                        isPublic = currentCi.isPublic.Value;
                                    }
                                    type.GetProperty("v" + slot).SetValue(row, isPublic, null);
                                }
                                break;
                            }
                        case 1:  //boolean
                            {
                                if (canShow && !string.IsNullOrWhiteSpace(currentCi.boolSET) && currentCi != null)
                                {
                                    var value = false;
                                    tagPattern = new StringBuilder();
                                    // The match ignores case, so "<8:True/>" and "<8:true/>" both
                                    // give true.
                                    tagPattern.AppendFormat(@"<{0}:(true|false)\/>", pattern.ID);

                                    var foundString = Regex.Match(currentCi.boolSET, tagPattern.ToString(), RegexOptions.IgnoreCase).Groups[1].Value;
                                    if (foundString.ToLower() == "true")
                                    {
                                        value = true;
                                    }


                                    // Only true is written. A false or missing flag leaves the
                                    // slot at its default.
                                    if (!value)
                                    {
                                        break;
                                    }

                                    type.GetProperty("v" + slot).SetValue(row, value, null);

                                }
                                break;
                            }
                        case 10: //Attachments
                            {
                                if (!string.IsNullOrWhiteSpace(currentCi.attachmentSET) && canShow && currentCi != null)
                                {
                                    tagPattern = new StringBuilder();
                                    // Every match is collected. For example, "<9:101/><9:102/>"
                                    // with pattern 9 gives the IDs 101 and 102.
                                    tagPattern.AppendFormat("<{0}:(\\d+)\\/>", pattern.ID);

                                    var matches = Regex.Matches(currentCi.attachmentSET, tagPattern.ToString());
                                    var attachmentIds = new List<int>();
                                    for (int i = 0; i < matches.Count; i++)
                                    {
                                        attachmentIds.Add(Convert.ToInt32(matches[i].Groups[1].Value));
                                    }
                                    var attachments = new List<AttachmentDTO>();
                                    // Keeps this item's attachments whose IDs are among those
                                    // listed for this pattern. The slot is set only if at least
                                    // one remains.
                                    attachments = listAttachments.Where(x => x.itemId == currentCi.ID && attachmentIds.Contains(x.ID)).ToList();

                                    if (attachments.Count > 0)
                                    {
                                        type.GetProperty("v" + slot).SetValue(row, attachments, null);
                                    }
                                }

                                break;
                            }
                        case 11:  //Primary Attachments
                            {
                                if (!string.IsNullOrWhiteSpace(currentCi.attachmentSET) && canShow && currentCi != null)
                                {
                                    tagPattern = new StringBuilder();
                                    tagPattern.AppendFormat("<{0}:(\\d+)\\/>", pattern.ID);

                                    // Only the first ID listed for the pattern is used, even when
                                    // attachmentSET lists several.
                                    var foundString = Regex.Match(currentCi.attachmentSET, tagPattern.ToString()).Groups[1].Value;
                                    if (!string.IsNullOrWhiteSpace(foundString))
                                    {
                                        // If the listed ID is absent from listAttachments, attachment
                                        // stays a new DTO with no Filename, so nothing is written.
                                        var listed = listAttachments.Where(x => x.ID == Convert.ToInt32(foundString)).ToList();
                                        var attachment = new AttachmentDTO();
                                        if (listed.Count > 0)
                                        {
                                            attachment = listed[0];
                                        }

                                        if (attachment != null)
                                        {
                                            if (!string.IsNullOrWhiteSpace(attachment.Filename))
                                            {
                                                type.GetProperty("v" + slot).SetValue(row, attachment, null);
                                            }
                                        }

                                    }
                                }
                                break;
                            }
                        case 18:
                            {
                                if (canShow && currentCi != null)
                                {
                                    // The parent ID is shown through mappingIds. A null parent, or
                                    // one with no entry, leaves the slot unset.
                                    if (currentCi.parentId != null && mappingIds.ContainsKey(currentCi.parentId.Value))
                                    {
                                        type.GetProperty("v" + slot).SetValue(row, mappingIds[currentCi.parentId.Value], null);
                                    }
                                }
                                break;
                            }
                        case 13:
                            {
                                if (canShow && currentCi != null)
                                {
                                    int value = 0;
                                    // A null workflowId is written as 0.
                                    if (currentCi.workflowId != null)
                                    {
                                        value = currentCi.workflowId.Value;
                                    }
                                    type.GetProperty("v" + slot).SetValue(row, value, null);
                                }
                                break;
                            }
                        case 14:
                            {
                                if (canShow && currentCi != null)
                                {
                                    // Joins are searched in listCooItemJoins directly, so the
                                    // joined item need not be among listCooItemOther. For example,
                                    // the first join with category 5 and joinId 42 gives "5_42".
                                    var founds = listCooItemJoins.Where(x => x.baseId == currentCi.ID && x.joinCategoryId == pattern.categoryId).ToList();
                                    if (founds.Count > 0)
                                    {
                                        type.GetProperty("v" + slot).SetValue(row, founds[0].joinCategoryId + "_" + founds[0].joinId, null);
                                    }
                                }
                                break;
                            }
                        case 16:
                            {
                                if (canShow && currentCi != null)
                                {
                                    // Writes the item's indexId as an int.
                                    type.GetProperty("v" + slot).SetValue(row, currentCi.indexId.Value, null);
                                }
                                break;
                            }
                        case 17: //tag
                            {
                                if (canShow && currentCi != null && !string.IsNullOrWhiteSpace(currentCi.tagSET))
                                {
                                    tagPattern = new StringBuilder();
                                    // The value is a comma-separated list of tag IDs. For example,
                                    // "<17:3,8/>" gives IDs 3 and 8, which are matched against the
                                    // company's tag list.
                                    tagPattern.AppendFormat(@"<{0}:([\d,]+)\/>", pattern.ID);

                                    var foundString = Regex.Match(currentCi.tagSET, tagPattern.ToString()).Groups[1].Value;
                                    List<CooTagNormalDTO> tags = new List<CooTagNormalDTO>();
                                    if (!string.IsNullOrWhiteSpace(foundString))
                                    {
                                        var tagIds = foundString.Split(',').AsEnumerable().Select(a => { return Convert.ToInt32(a); }).ToList();
                                        tags = SCS.ListTagNormals(companyId).Where(x => tagIds.Contains(x.ID)).ToList();
                                    }

                                    // An empty tag list is written when the tag is missing, so
                                    // this slot is always set once the guard passes.
                                    type.GetProperty("v" + slot).SetValue(row, tags, null);
                                }
                                break;
                            }
                        case 12: //user
                            {
                                if (canShow && currentCi != null)
                                {
                                    var user = new cUser();
                                    // userid starts as Guid.Empty rather than null, so the lookup
                                    // still runs when no tag is found. If a mapped property yields
                                    // null, the lookup is skipped and the empty cUser above is
                                    // written.
                                    Guid? userid = Guid.Empty;
                                    if (excolumns.Contains(pattern.ID))
                                    {
                                        userid = (Guid?)currentCi.GetType().GetProperty(dc[pattern.ID]).GetValue(currentCi, null);
                                    }
                                    else
                                    {
                                        if (!string.IsNullOrWhiteSpace(currentCi.userSET))
                                        {
                                            var foundString = Regex.Match(currentCi.userSET, "<" + pattern.ID + ":([^>]+)/>").Groups[1].Value;
                                            if (!string.IsNullOrWhiteSpace(foundString))
                                            {
                                                userid = new Guid(foundString);
                                            }
                                        }
                                    }
                                    if (userid != null)
                                    {
                                        // List<T>.Find returns null when no company user has this
                                        // ID. The check below then leaves the slot unset.
                                        user = SCS.ListCompanyUsers(companyId).Find(delegate (cUser x) { return x.UserId == userid; });
                                    }

                                    if (user == null)
                                    {
                                        break;
                                    }

                                    type.GetProperty("v" + slot).SetValue(row, user, null);
                                }
                                break;
                            }
                        case 4: //float
                            {
                                if (canShow && currentCi != null)
                                {
                                    decimal? value = null;

                                    if (excolumns.Contains(pattern.ID))
                                    {
                                        value = (decimal?)currentCi.GetType().GetProperty(dc[pattern.ID]).GetValue(currentCi, null);
                                    }
                                    else
                                    {
                                        if (!string.IsNullOrWhiteSpace(currentCi.floatSET))
                                        {
                                            // The capture allows digits, dots and minus signs. For
                                            // example, "<4:-2.5/>" gives -2.5.
                                            var foundString = Regex.Match(currentCi.floatSET, "<" + pattern.ID + @":([\d\.-]+)/>").Groups[1].Value;
                                            if (!string.IsNullOrWhiteSpace(foundString))
                                            {
                                                value = Convert.ToDecimal(foundString);
                                            }
                                        }
                                    }
                                    // A missing float leaves the slot unset rather than writing
                                    // null.
                                    if (!value.HasValue)
                                    {
                                        break;
                                    }
                                    type.GetProperty("v" + slot).SetValue(row, value, null);
                                }
                                break;
                            }
                        case 19:
                            {
                                if (canShow && currentCi != null && !string.IsNullOrWhiteSpace(currentCi.userGroupSET))
                                {

                                    tagPattern = new StringBuilder();
                                    tagPattern.AppendFormat(@"<{0}:([^>]+)\/>", pattern.ID);

                                    // Writes the captured text unconverted. It is an empty string
                                    // when the pattern's tag is absent.
                                    var value = Regex.Match(currentCi.userGroupSET, tagPattern.ToString()).Groups[1].Value;

                                    type.GetProperty("v" + slot).SetValue(row, value, null);
                                }
                                break;
                            }
                        case 20:
                            {
                                if (canShow && currentCi != null && !string.IsNullOrWhiteSpace(currentCi.statGroupSET))
                                {

                                    tagPattern = new StringBuilder();
                                    tagPattern.AppendFormat(@"<{0}:([^>]+)\/>", pattern.ID);

                                    // Same as the case above, but the text is read from
                                    // statGroupSET.
                                    var value = Regex.Match(currentCi.statGroupSET, tagPattern.ToString()).Groups[1].Value;

                                    type.GetProperty("v" + slot).SetValue(row, value, null);
                                }
                                break;
                            }
                        case 5: //string
                            {
                                if (canShow && currentCi != null)
                                {

                                    // This path is used when the pattern is in another category
                                    // and a view join to that category has nRelation 2 or 4.
                                    // Values from every joined item are then combined instead of
                                    // only the first.
                                    if (pattern.categoryId != item.categoryId && listViewJoins.Any(x => x.joinCategoryId == pattern.categoryId && (x.nRelation == 2 || x.nRelation == 4)))
                                    {//resolve on multi join(2-m)

                                        var founds = joinedItems.Where(x => x.Second.baseId == item.ID && x.Second.joinCategoryId == pattern.categoryId).ToList();
                                        if (founds.Count > 0)
                                        {
                                            var foundString = string.Empty;
                                            foreach (var found in founds)
                                            {

                                                if (!string.IsNullOrWhiteSpace(found.First.stringSET))
                                                {
                                                    // Each joined item adds its value and a comma. For
                                                    // example, "A" and "B" give "A,B,", which is then
                                                    // trimmed to "A,B". An item without the tag adds
                                                    // only a comma.
                                                    foundString += Regex.Match(found.First.stringSET, "<" + pattern.ID + @":([^>]+)\/>").Groups[1].Value + ",";
                                                }
                                            }
                                            // Trim removes commas only at the ends. Empty entries
                                            // between two values remain as ",,".
                                            foundString = foundString.Trim(',');
                                            type.GetProperty("v" + slot).SetValue(row, foundString.UnProtectSpecChar(), null);
                                        }
                                        // This break leaves the switch, so the single-item path
                                        // below is not run. The slot is still advanced after the
                                        // switch.
                                        break;
                                    }

                                    if (!string.IsNullOrWhiteSpace(currentCi.stringSET))
                                    {
                                        tagPattern = new StringBuilder();
                                        tagPattern.AppendFormat(@"<{0}:([^>]+)\/>", pattern.ID);

                                        // An absent tag captures an empty string, which is still
                                        // passed to UnProtectSpecChar and written.
                                        var foundString = Regex.Match(currentCi.stringSET, tagPattern.ToString()).Groups[1].Value;

                                        type.GetProperty("v" + slot).SetValue(row, foundString.UnProtectSpecChar(), null);
                                    }
                                }
                                break;
                            }
                        case 7: //wiki
                            {
                                if (!string.IsNullOrWhiteSpace(currentCi.wikiSET) && canShow && currentCi != null)
                                {
                                    tagPattern = new StringBuilder();
                                    tagPattern.AppendFormat(@"<{0}:([^>]+)\/>", pattern.ID);

                                    // Wiki text uses the same tag format as strings and is
                                    // unescaped in the same way.
                                    var foundString = Regex.Match(currentCi.wikiSET, tagPattern.ToString()).Groups[1].Value;

                                    type.GetProperty("v" + slot).SetValue(row, foundString.UnProtectSpecChar(), null);
                                }
                                break;
                            }
                        case 6: //datatime
                            {
                                if (canShow && currentCi != null)
                                {
                                    DateTime? value = null;
                                    if (excolumns.Contains(pattern.ID))
                                    {
                                        value = (DateTime?)currentCi.GetType().GetProperty(dc[pattern.ID]).GetValue(currentCi, null);
                                    }
                                    else
                                    {
                                        if (!string.IsNullOrWhiteSpace(currentCi.datetimeSET))
                                        {
                                            // The captured text is parsed with Convert.ToDateTime,
                                            // so it is read in the current culture's format.
                                            var foundString = Regex.Match(currentCi.datetimeSET, "<" + pattern.ID + ":([^>]+)/>").Groups[1].Value;
                                            if (!string.IsNullOrWhiteSpace(foundString))
                                            {
                                                value = Convert.ToDateTime(foundString);
                                            }
                                        }
                                    }
                                    // As for floats, a missing date leaves the slot unset.
                                    if (!value.HasValue)
                                    {
                                        break;
                                    }
                                    type.GetProperty("v" + slot).SetValue(row, value, null);

                                }
                                break;
                            }
                        default:
                            // Unlike skipped or denied slots, unknown pattern types get an
                            // explicit null.
                            type.GetProperty("v" + slot).SetValue(row, null, null);
                            break;
                    }
                    // Each break inside a case only leaves the switch, so this increment runs for
                    // every pattern that reached it.
                    slot++;

                    // Index slotCount - 3 equals the number of patterns, the first slot after
                    // them. It is rewritten on every pattern that has an item, and stays unset if
                    // none has.
                    type.GetProperty("v" + (slotCount - 3)).SetValue(row, item.depth, null);
                }
                // treeIndex takes the last slot. Slot slotCount - 2 is never written here.
                type.GetProperty("v" + (slotCount - 1)).SetValue(row, item.treeIndex, null);
                // Rows are boxed as object because their type is only known at run time.
                rows.Add(row);
            }
            return rows;
        }
        protected CooItemDTO FilterCooItem(CooItemDTO ci, List<CooItemPatternDTO> listPatterns, List<CooItemPatternDTO> originalPattherns)
        {
            //filter Pattern Permisison
            throw new Exception("not implement");
        }
        /// <summary>
        /// Sets status=1 on the current company's CooItem rows in category cateId whose indexId is
        /// in ids. An empty list returns at once, since Aggregate on an empty sequence would throw
        /// InvalidOperationException.
        /// </summary>
        public void FindBack(List<int> ids, int cateId)
        {
            if (ids.Count == 0)
            {
                return;
            }

            var strOfids = new List<string>();
            var pars = new List<SqlParameter>();
            // Each ID gets its own parameter name. For example, ids [7, 9] give
            // "@itemId0,@itemId1" bound to 7 and 9, so only the placeholder names are joined into
            // the SQL.
            for (int n = 0; n < ids.Count; n++)
            {
                strOfids.Add("@itemId" + n);
                pars.Add(new SqlParameter("@itemId" + n, ids[n]));
            }

            var strOfids2 = strOfids.Aggregate((i, j) => i + "," + j);

            pars.Add(new SqlParameter("@cateId", cateId));
            pars.Add(new SqlParameter("@companyId", companyId));
            // One statement updates all matched rows, using the connection string from dbString().
            DataProvider.ExecuteSql("update  [dbo].[CooItem] set status=1 where indexId in (" + strOfids2 + ") and companyId =@companyId and categoryId=@cateId ", dbString(), pars.ToArray());
        }
    }
}
