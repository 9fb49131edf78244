/*
 * Applies a batch of submitted field values to one item of a company category and records the
 * change. UpdateCooItem checks page access, loads the item by its indexId and snapshots it. It
 * then routes each submitted pair by its page type: most values become tags inside per-type SET
 * strings, fixed-column values are set through reflection, parent changes move the item in its
 * tree, and tag ids are merged into id lists. Entity Framework saves come first, while attachment
 * relinks and join deletions are collected into one SQL batch that runs afterwards. Last, a
 * baseline log is written if the item has none, followed by a log of the submitted pairs.
 */
namespace CyvaVel.WcfServer
{
    using CyvaVel.Core;
    using CyvaVel.Data;
    using CyvaVel.Data.Mapping;
    using CyvaVel.WcfCommon;
    using CyvaVel.WcfCommon.DTO;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using MIDALOR.COM.SQLWrap;

    public partial class CooItemService : BaseService, ICooItemService
    {
        /// <summary>
        /// Returns false without changes when page access fails, the list is empty or no item
        /// matches, and otherwise returns true. In each pair, ptyeId picks the branch, patternId
        /// names the field and value carries the new content. The item is found by comparing
        /// a.itemId with indexId, not with the primary key.
        /// </summary>
        public bool UpdateCooItem(ListItemValuePair a, int pageId)
        {
            if (!CheckPageAuth(pageId))
            {
                return false;
            }
            // An empty list is rejected before any query, so nothing is saved or logged.
            if (a.list.Count == 0)
            {
                return false;
            }
            // Collects raw SQL from the attachment and join branches; it runs once near the end,
            // after the Entity Framework saves.
            var sql = string.Empty;
            var cateId = a.categoryId;
            var patterns = ServerCore.SCS.ListCompanyCategoryPatterns(companyId, cateId);
            // Patterns with isSortStatistic of zero or more are stored in their own columns of the
            // item row; every other pattern lives inside one of the tagged SET strings.
            var indexedPatternIds = patterns.Where(x => x.isSortStatistic >= 0).Select(y => y.ID).ToList();
            // Maps a patternId to the property name used by the reflection setters below; a
            // fixed-column patternId missing from this mapping makes those lookups throw.
            var columnMapping = ServerCore.SCS.IndexColumnMapping(companyId, cateId);//欄位對應 欄位名稱
            // Filled in step with parameterNumber, so attachment and join parameters never share a
            // name in the combined batch.
            var paras = new List<SqlParameter>();
            // Several rows can share an indexId; only the first is edited, but every one of them
            // is snapshotted.
            var matchingRows = ctx.CooItems.Where(x => x.indexId == a.itemId && x.categoryId == cateId && x.companyId == companyId).ToList();
            if (matchingRows.Count == 0)
            {
                return false;
            }
            CooItem target = matchingRows[0];
            // Copies taken before any edit, used only to build the baseline log when the item has
            // no log yet.
            List<CooItemDTO> snapshots = new List<CooItemDTO>();
            foreach (CooItem row in matchingRows)
            {
                var snapshot = new CooItemDTO();
                CompareDiff.CopyClassToDTO(row, snapshot);
                snapshots.Add(snapshot);


            }
            // Incremented before each use, so parameter names start at @_p1.
            int parameterNumber = 0;
            List<ItemValuePair> lTxt;
            StringBuilder tag;
            if (a.list.Any(x => x.ptyeId == (int)PageTypeType.txt))
            {
                lTxt = a.list.Where(x => x.ptyeId == (int)PageTypeType.txt).ToList();
                tag = new StringBuilder();
                for (int j = 0; j < lTxt.Count; j++)
                {
                    // A null value writes an empty tag "<id:/>" rather than dropping the field;
                    // ProtectSpecChar is applied here and reversed on the list before logging.
                    string leftStr = lTxt[j].value != null ? lTxt[j].value.ToString().ProtectSpecChar() : string.Empty;
                    // Rebuilt for each pair so one pair's tag never carries text from the one
                    // before.
                    tag = new StringBuilder();
                    tag.AppendFormat("<{0}:{1}/>", lTxt[j].patternId, leftStr);
                    // The pattern matches the first <patternId:...> tag with no earlier tag of the
                    // same id before it, or the string end when no such tag exists, so an existing
                    // tag is replaced and a missing one appended. With stringSET "<5:a/><7:b/>",
                    // patternId 7 and value c give "<5:a/><7:c/>"; patternId 9 and value x give
                    // "<5:a/><7:b/><9:x/>". Every SET string below is updated the same way.
                    target.stringSET = Regex.Replace(target.stringSET, @"(?<!<" + lTxt[j].patternId + @":[^>]*/>.*)(<" + lTxt[j].patternId + @":[^>]*/>|$)", tag.ToString(), RegexOptions.IgnoreCase);

                }
            }
            if (a.list.Any(x => x.ptyeId == (int)PageTypeType.wikiTxt))
            {
                var lTxtWiki = a.list.Where(x => x.ptyeId == (int)PageTypeType.wikiTxt).ToList();
                StringBuilder sbWiki = new StringBuilder();
                for (int j = 0; j < lTxtWiki.Count; j++)
                {

                    // Same handling as plain text, but written into wikiSET.
                    string wikiStr = lTxtWiki[j].value != null ? lTxtWiki[j].value.ToString().ProtectSpecChar() : string.Empty;
                    sbWiki = new StringBuilder();
                    sbWiki.AppendFormat("<{0}:{1}/>", lTxtWiki[j].patternId, wikiStr);
                    target.wikiSET = Regex.Replace(target.wikiSET, @"(?<!<" + lTxtWiki[j].patternId + @":[^>]*/>.*)(<" + lTxtWiki[j].patternId + @":[^>]*/>|$)", sbWiki.ToString(), RegexOptions.IgnoreCase);

                }
            }
            if (a.list.Any(x => x.ptyeId == (int)PageTypeType.select))
            {

                var listSelect = a.list.Where(x => x.ptyeId == (int)PageTypeType.select).ToList();
                // Only the first select pair is read. A null or non-integer value leaves
                // workflowId unchanged and writes no flow log.
                if (listSelect[0].value != null && listSelect[0].value.ToString().IsInt())
                {
                    target.workflowId = Convert.ToInt32(listSelect[0].value);
                    CyvaVelFlowLog flowLog = new CyvaVelFlowLog();
                    flowLog.companyId = companyId;
                    flowLog.itemId = target.ID;
                    flowLog.logTime = DateTime.Now;
                    flowLog.logUser = Guser;
                    flowLog.tagId1 = target.workflowId;
                    ctx.CyvaVelFlowLogs.Add(flowLog);
                    // target is tracked by this context, so this save also persists the SET edits
                    // made above.
                    ctx.SaveChanges();
                }

            }
            if (a.list.Any(x => x.ptyeId == (int)PageTypeType.parent))
            {
                #region 處理樹根、樹節點
                var lParent = a.list.Where(x => x.ptyeId == (int)PageTypeType.parent).ToList();
                // The value is the parent's indexId, or 0 to make the item a root; a null or
                // non-integer value leaves the tree untouched.
                if (lParent[0].value != null && lParent[0].value.ToString().IsInt())
                {
                    // Stored before the lookup; if the parent branch finds nothing, this raw value
                    // stays in parentId and is saved as is.
                    target.parentId = Convert.ToInt32(lParent[0].value);
                    if (target.parentId == 0)//最上層了
                    {
                        //最上層要重算樹根
                        List<CooItem> itemsBefore = ctx.CooItems.Where(x => x.companyId == companyId && x.categoryId == target.categoryId && x.rootId == target.rootId && x.treeIndex < target.treeIndex && (x.depth == null || (x.depth != null && x.depth <= target.depth))).OrderByDescending(x => x.treeIndex).ToList();
                        double oldTreeIndex = 0;
                        if (itemsBefore.Count != 0)
                        {
                            oldTreeIndex = itemsBefore[0].treeIndex.Value;
                        }
                        // The old index, root and depth are kept here because the next lines
                        // replace them; a null depth counts as 0.
                        double thisTreeindex = target.treeIndex.Value;
                        int tRootId = target.rootId.Value;
                        int tDepth = target.depth == null ? 0 : target.depth.Value;

                        target.depth = null;//最上一層了
                        target.parentId = null;//最上一層了
                        target.rootId = target.ID;//自己的ID
                        // A new root uses its own ID as rootId and starts at treeIndex 1.
                        target.treeIndex = 1;


                        // The old position saved above and the item's new root ID are passed to
                        // recursiveTreeIndex.
                        recursiveTreeIndex(tRootId, oldTreeIndex, thisTreeindex, 0, 1, target.ID, tDepth, 0);
                    }
                    else
                    {
                        // The parent is looked up by indexId in the same company and category; if
                        // none is found, depth, root and treeIndex keep their old values.
                        List<CooItem> CooItemParent = ctx.CooItems.Where(x => x.companyId == companyId && x.indexId == target.parentId && x.categoryId == target.categoryId).ToList();
                        if (CooItemParent.Count > 0)
                        {

                            // Same lookup as in the root case, taken before the item's position
                            // fields change.
                            List<CooItem> itemsBefore = ctx.CooItems.Where(x => x.companyId == companyId && x.categoryId == target.categoryId && x.rootId == target.rootId && x.treeIndex < target.treeIndex && (x.depth == null || (x.depth != null && x.depth <= target.depth))).OrderByDescending(x => x.treeIndex).ToList();
                            double oldTreeIndex = 0;
                            if (itemsBefore.Count != 0)
                            {
                                oldTreeIndex = itemsBefore[0].treeIndex.Value;
                            }
                            double thisTreeindex = target.treeIndex.Value;
                            int tRootId = target.rootId.Value;
                            int tDepth = target.depth == null ? 0 : target.depth.Value;
                            // A parent with null depth is top level, so the child gets depth 1;
                            // otherwise the child is one level deeper than its parent.
                            target.depth = CooItemParent[0].depth == null ? 1 : CooItemParent[0].depth + 1;
                            // parentId now holds the parent's primary key in place of the indexId
                            // sent by the client.
                            target.parentId = CooItemParent[0].ID;
                            target.rootId = CooItemParent[0].rootId;

                            int? rid = CooItemParent[0].rootId;
                            double? rTreeIndex = CooItemParent[0].treeIndex;
                            // Looks in the parent's root for the nearest node before the parent's
                            // treeIndex whose depth is not deeper than the item's new depth; that
                            // node bounds the item's new slot.
                            var treeClosed = ctx.CooItems.Where(x => x.companyId == companyId && x.categoryId == target.categoryId && x.rootId == rid && x.treeIndex < rTreeIndex && (x.depth == null || (x.depth != null && x.depth <= target.depth))).OrderByDescending(x => x.treeIndex).ToList();
                            if (treeClosed.Count > 0)//有兄弟節點
                            {
                                // Places the item halfway between that node and the parent: with
                                // the parent at 4 and the earlier node at 2, the new treeIndex is
                                // 4/2 + 2/2 = 3.
                                target.treeIndex = CooItemParent[0].treeIndex / 2 + treeClosed[0].treeIndex / 2;
                                recursiveTreeIndex(tRootId, oldTreeIndex, thisTreeindex, treeClosed[0].treeIndex.Value, target.treeIndex.Value, target.rootId.Value, tDepth, target.depth.Value);
                            }
                            else//沒有兄弟節點往下走
                            {
                                // With no earlier node the item goes halfway between 0 and the
                                // parent, so a parent at 4 gives 2.
                                target.treeIndex = CooItemParent[0].treeIndex / 2;
                                recursiveTreeIndex(tRootId, oldTreeIndex, thisTreeindex, 0, target.treeIndex.Value, target.rootId.Value, tDepth, target.depth.Value);
                            }

                        }


                    }
                }
                #endregion
            }
            if (a.list.Any(x => x.ptyeId == (int)PageTypeType.boolean))
            {
                // Boolean values are kept as text tags in boolSET, so "true" and "True" stay as
                // sent.
                var lBool = a.list.Where(x => x.ptyeId == (int)PageTypeType.boolean).ToList();
                StringBuilder sbBool = new StringBuilder();
                for (int j = 0; j < lBool.Count; j++)
                {
                    sbBool = new StringBuilder();
                    sbBool.AppendFormat("<{0}:{1}/>", lBool[j].patternId, lBool[j].value != null ? lBool[j].value.ToString().ProtectSpecChar() : string.Empty);
                    target.boolSET = Regex.Replace(target.boolSET, @"(?<!<" + lBool[j].patternId + @":[^>]*/>.*)(<" + lBool[j].patternId + @":[^>]*/>|$)", sbBool.ToString(), RegexOptions.IgnoreCase);

                }
            }
            if (a.list.Any(x => x.ptyeId == (int)PageTypeType.tag))
            {
                List<ItemValuePair> lTag = a.list.Where(x => x.ptyeId == (int)PageTypeType.tag).ToList();
                StringBuilder sbTag = new StringBuilder();

                for (int j = 0; j < lTag.Count; j++)
                {

                    // The value must be a CooTagNormalDTO or the cast throws. Its ID picks the
                    // action: 0 adds a tag by name, a positive ID adds that id, and a negative ID
                    // removes the id given by its absolute value.
                    var ctnd = (CooTagNormalDTO)lTag[j].value;
                    // Reads the current comma-separated id list for this pattern; it is empty when
                    // the tag is missing.
                    var oldValue = Regex.Match(target.tagSET, "<" + lTag[j].patternId + ":([^>]*)/>").Groups[1].Value;
                    if (ctnd.ID == 0)
                    {
                        // Reuses an existing tag of the same name in this company and category
                        // before creating one.
                        var newTags = ctx.CooTagNormals.Where(x => x.companyId == companyId && x.categoryId == cateId && x.tagName == ctnd.tagName).ToList();
                        int tagId = 0;
                        if (newTags.Count == 0)
                        {
                            var newTag = new CooTagNormal();
                            newTag.companyId = companyId;
                            newTag.categoryId = cateId;
                            newTag.tagCount = 0;
                            newTag.tagName = ctnd.tagName;
                            ctx.CooTagNormals.Add(newTag);
                            // The save gives the new tag the ID needed below; it also flushes
                            // target's pending edits.
                            ctx.SaveChanges();//這裡面就開始給他動態值了
                            tagId = newTag.ID;

                            ServerCore.SCS.updateTagNormal(companyId);//得馬上用-..靠

                        }
                        else
                        {
                            tagId = newTags[0].ID;
                        }

                        if (!string.IsNullOrWhiteSpace(oldValue))
                        {
                            // No duplicate check is made here, so a name that resolves to an id
                            // already in the list adds that id again.
                            oldValue = oldValue + "," + tagId;//加進去
                        }
                        else
                        {
                            oldValue = tagId.ToString();
                        }
                    }
                    else if (ctnd.ID > 0)
                    {
                        if (!string.IsNullOrWhiteSpace(oldValue))
                        {
                            // Wrapping both sides in commas stops partial matches: with the list
                            // "3,12", id 2 is not found in ",3,12," and is appended.
                            if (!("," + oldValue + ",").Contains("," + ctnd.ID.ToString() + ","))
                            {
                                oldValue = oldValue + "," + ctnd.ID.ToString();
                            }
                        }
                        else
                        {
                            oldValue = ctnd.ID.ToString();
                        }
                    }
                    else if (!string.IsNullOrWhiteSpace(oldValue))//ctnd.ID<0
                    {
                        // Removes the id together with the comma before it: "3,8,12" with ID -8
                        // becomes "3,12". With an empty list the tag is written back with an empty
                        // value.
                        oldValue = Regex.Replace(oldValue, "(^|,)" + (-ctnd.ID) + @"(?=,|$)", "");
                    }


                    sbTag = new StringBuilder();
                    // The merged list is written back as the tag value without ProtectSpecChar.
                    sbTag.AppendFormat("<{0}:{1}/>", lTag[j].patternId, oldValue);
                    target.tagSET = Regex.Replace(target.tagSET, @"(?<!<" + lTag[j].patternId + @":[^>]*/>.*)(<" + lTag[j].patternId + @":[^>]*/>|$)", sbTag.ToString(), RegexOptions.IgnoreCase);
                }
            }
            if (a.list.Any(x => x.ptyeId == (int)PageTypeType.dTag))
            {
                var lTag = a.list.Where(x => x.ptyeId == (int)PageTypeType.dTag).ToList();
                StringBuilder sbTag = new StringBuilder();
                for (int j = 0; j < lTag.Count; j++)
                {
                    sbTag = new StringBuilder();
                    // dTag values go into userGroupSET as text.
                    sbTag.AppendFormat("<{0}:{1}/>", lTag[j].patternId, lTag[j].value != null ? lTag[j].value.ToString().ProtectSpecChar() : string.Empty);

                    target.userGroupSET = Regex.Replace(target.userGroupSET, @"(?<!<" + lTag[j].patternId + @":[^>]*/>.*)(<" + lTag[j].patternId + @":[^>]*/>|$)", sbTag.ToString(), RegexOptions.IgnoreCase);


                }
            }
            if (a.list.Any(x => x.ptyeId == (int)PageTypeType.gTag))
            {
                var lTag = a.list.Where(x => x.ptyeId == (int)PageTypeType.gTag).ToList();
                StringBuilder sbGTag = new StringBuilder();
                for (int j = 0; j < lTag.Count; j++)
                {
                    sbGTag = new StringBuilder();
                    // gTag values go into statGroupSET as text.
                    sbGTag.AppendFormat("<{0}:{1}/>", lTag[j].patternId, lTag[j].value != null ? lTag[j].value.ToString().ProtectSpecChar() : string.Empty);

                    target.statGroupSET = Regex.Replace(target.statGroupSET, @"(?<!<" + lTag[j].patternId + @":[^>]*/>.*)(<" + lTag[j].patternId + @":[^>]*/>|$)", sbGTag.ToString(), RegexOptions.IgnoreCase);

                }
            }
            if (a.list.Any(x => x.ptyeId == (int)PageTypeType.intt || x.ptyeId == (int)PageTypeType.slider))
            {
                // intt and slider pairs share this handling; null or non-integer values are
                // skipped silently.
                foreach (var item in a.list.Where(x => x.ptyeId == (int)PageTypeType.slider || x.ptyeId == (int)PageTypeType.intt).ToList())
                {
                    if (item.value != null && item.value.ToString().IsInt())
                    {
                        if (indexedPatternIds.Contains(item.patternId))//固定欄位
                        {
                            // Sets the mapped property through reflection; the property must exist
                            // and accept an Int32, or the call throws.
                            target.GetType().GetProperty(columnMapping[item.patternId]).SetValue(target, Convert.ToInt32(item.value), null);
                        }
                        else
                        {
                            StringBuilder sbInt = new StringBuilder();
                            // The value is written as is, since it has passed the integer check.
                            sbInt.AppendFormat("<{0}:{1}/>", item.patternId, item.value);
                            target.intSET = Regex.Replace(target.intSET, @"(?<!<" + item.patternId + @":[^>]*/>.*)(<" + item.patternId + @":[^>]*/>|$)", sbInt.ToString(), RegexOptions.IgnoreCase);

                        }
                    }
                }
            }
            if (a.list.Any(x => x.ptyeId == (int)PageTypeType.num))
            {
                foreach (var item in a.list.Where(x => x.ptyeId == (int)PageTypeType.num).ToList())
                {
                    // Values that fail IsDouble are skipped; fixed columns receive a decimal, and
                    // SET entries receive the value's text.
                    if (item.value != null && item.value.ToString().IsDouble())
                    {
                        if (indexedPatternIds.Contains(item.patternId))//固定欄位
                        {
                            target.GetType().GetProperty(columnMapping[item.patternId]).SetValue(target, Convert.ToDecimal(item.value), null);
                        }
                        else
                        {
                            StringBuilder sbFloat = new StringBuilder();
                            sbFloat.AppendFormat("<{0}:{1}/>", item.patternId, item.value);
                            target.floatSET = Regex.Replace(target.floatSET, @"(?<!<" + item.patternId + @":[^>]*/>.*)(<" + item.patternId + @":[^>]*/>|$)", sbFloat.ToString(), RegexOptions.IgnoreCase);

                        }
                    }
                }
            }

            if (a.list.Any(x => x.ptyeId == (int)PageTypeType.dt))
            {
                foreach (var item in a.list.Where(x => x.ptyeId == (int)PageTypeType.dt).ToList())
                {
                    if (item.value != null)
                    {

                        // Accepts a value if either IsDateTIme or DateTime.TryParse recognises it;
                        // the text is stored as sent, not normalised.
                        if (item.value.ToString().IsDateTIme() || DateTime.TryParse(item.value.ToString(), out _))
                        {
                            if (indexedPatternIds.Contains(item.patternId))//固定欄位
                            {
                                target.GetType().GetProperty(columnMapping[item.patternId]).SetValue(target, Convert.ToDateTime(item.value), null);
                            }
                            else
                            {
                                StringBuilder sbDt = new StringBuilder();
                                sbDt.AppendFormat("<{0}:{1}/>", item.patternId, item.value);
                                target.datetimeSET = Regex.Replace(target.datetimeSET, @"(?<!<" + item.patternId + @":[^>]*/>.*)(<" + item.patternId + @":[^>]*/>|$)", sbDt.ToString(), RegexOptions.IgnoreCase);

                            }
                        }
                    }
                }
            }
            if (a.list.Any(x => x.ptyeId == (int)PageTypeType.user))
            {
                foreach (var item in a.list.Where(x => x.ptyeId == (int)PageTypeType.user).ToList())
                {
                    // Only values accepted by IsGuid are stored; fixed columns receive a Guid
                    // built from the text.
                    if (item.value != null && item.value.ToString().IsGuid())
                    {
                        if (indexedPatternIds.Contains(item.patternId))//固定欄位
                        {
                            target.GetType().GetProperty(columnMapping[item.patternId]).SetValue(target, new Guid(item.value.ToString()), null);
                        }
                        else
                        {
                            StringBuilder sbUser = new StringBuilder();
                            sbUser.AppendFormat("<{0}:{1}/>", item.patternId, item.value);
                            target.userSET = Regex.Replace(target.userSET, @"(?<!<" + item.patternId + @":[^>]*/>.*)(<" + item.patternId + @":[^>]*/>|$)", sbUser.ToString(), RegexOptions.IgnoreCase);

                        }
                    }
                }
            }
            if (a.list.Any(x => x.ptyeId == (int)PageTypeType.vip))
            {
                var lVip = a.list.Where(x => x.ptyeId == (int)PageTypeType.vip).ToList();
                // Only the first vip pair counts. "true" in any letter case makes the item public,
                // any other non-null value makes it private, and null leaves isPublic unchanged.
                if (lVip.Count > 0)
                {
                    if (lVip[0].value != null)
                    {
                        if (lVip[0].value.ToString().ToLower() == "true")
                        {
                            target.isPublic = true;
                        }
                        else
                        {
                            target.isPublic = false;
                        }
                    }

                }

            }
            if (a.list.Any(x => x.ptyeId == (int)PageTypeType.media))
            {
                var lMultiFile = a.list.Where(x => x.ptyeId == (int)PageTypeType.media).ToList();
                StringBuilder sbMulti = new StringBuilder();
                string attachmentIdsIn = string.Empty;
                for (int j = 0; j < lMultiFile.Count; j++)
                {
                    // Each integer value is an attachment ID. A positive value writes the tag and
                    // links the attachment, a negative one removes the tag (or appends nothing
                    // when absent), and zero writes "<id:0/>" without linking.
                    if (lMultiFile[j].value != null && lMultiFile[j].value.ToString().IsInt())
                    {
                        sbMulti = new StringBuilder();
                        sbMulti.AppendFormat("<{0}:{1}/>", lMultiFile[j].patternId, lMultiFile[j].value);

                        if (Convert.ToInt32(lMultiFile[j].value) < 0)
                        {
                            sbMulti = new StringBuilder();
                        }
                        target.attachmentSET = Regex.Replace(target.attachmentSET, @"(?<!<" + lMultiFile[j].patternId + @":[^>]*/>.*)(<" + lMultiFile[j].patternId + @":[^>]*/>|$)", sbMulti.ToString(), RegexOptions.IgnoreCase);

                        if (Convert.ToInt32(lMultiFile[j].value) > 0)
                        {
                            parameterNumber++;
                            paras.Add(new SqlParameter("@_p" + parameterNumber, lMultiFile[j].value));
                            // Builds the IN list from parameter names: values 15 and 22 give
                            // "@_p1,@_p2,", which Trim(',') turns into "@_p1,@_p2".
                            attachmentIdsIn += ("@_p" + parameterNumber) + ",";
                        }
                    }
                }
                if (!string.IsNullOrWhiteSpace(attachmentIdsIn))
                {

                    // Points the listed attachments of this company at the item; the statement
                    // joins the batch that runs after the saves.
                    sql += " update  [dbo].[Attachment] set itemId="
                        + target.ID
                        + " where companyId=" + companyId
                        + " and ID in ("
                        + attachmentIdsIn.Trim(',')
                        + ")";

                }



            }

            // Marks the whole row as modified so every column is written, and saves before join
            // handling reads target.CooItemJoins.
            ctx.Entry(target).State = EntityState.Modified;
            ctx.SaveChanges();
            var joinValues = a.list.Where(x => x.ptyeId == (int)PageTypeType.joinMulti).ToList();
            List<CooItemJoinMultiDTO> joinMultis = new List<CooItemJoinMultiDTO>();
            foreach (ItemValuePair joinValue in joinValues)
            {
                if (joinValue.value != null)
                {
                    // The value must be a CooItemJoinMultiDTO or the cast throws; null values are
                    // skipped.
                    var joinMulti = (CooItemJoinMultiDTO)joinValue.value;
                    joinMultis.Add(joinMulti);
                }
            }
            joinMultis = joinMultis.OrderBy(x => x.joinId).ToList();
            foreach (CooItemJoinMultiDTO joinMulti in joinMultis)
            {
                // Surrounding double quotes are stripped before joinId is parsed.
                joinMulti.joinId = joinMulti.joinId?.Trim('"');
                // An integer of zero or less clears every join of this join category for the item
                // in both directions: rows where the item is the base and rows where it is the
                // joined side.
                if (!string.IsNullOrEmpty(joinMulti.joinId) && joinMulti.joinId.IsInt() && Convert.ToInt32(joinMulti.joinId) <= 0)
                {
                    parameterNumber++;
                    var itemParamNumber = parameterNumber;
                    parameterNumber++;
                    var categoryParamNumber = parameterNumber;
                    paras.Add(new SqlParameter("@_p" + itemParamNumber, target.ID));
                    // joinCategoryId.Value throws when the category is null.
                    paras.Add(new SqlParameter("@_p" + categoryParamNumber, joinMulti.joinCategoryId.Value));

                    sql +=
                        @"    
                             Delete from [dbo].[CooItemJoin]  where baseId = @_p" + itemParamNumber + " and  joinCategoryId = @_p" + categoryParamNumber + " and companyId=" + companyId + @"
                           
                              Delete from [dbo].[CooItemJoin]  where joinId = @_p" + itemParamNumber + " and  baseCategoryId = @_p" + categoryParamNumber + @" and companyId=" + companyId + "";

                }
                else if (!string.IsNullOrEmpty(joinMulti.joinId) && joinMulti.joinId.IsSplitInt())
                {
                    // A comma-separated list of indexIds replaces the current joins for this
                    // category; MappingIds returns the values compared with each existing join's
                    // joinId.
                    var joinIdTexts = joinMulti.joinId.Split(',');
                    var indexIds = new List<int>();
                    foreach (var idText in joinIdTexts)
                    {
                        indexIds.Add(Convert.ToInt32(idText));
                    }
                    var joinItemIds = MappingIds(indexIds, joinMulti.joinCategoryId.Value);
                    // Starts as "0" so the text is a valid IN list before any id is added; if it
                    // is still "0" afterwards, nothing is stale.
                    var staleJoinIds = "0";
                    var existingJoins = target.CooItemJoins.Where(x => x.joinCategoryId == joinMulti.joinCategoryId).ToList();

                    // With existing joins 5 and 9 and requested ids 9 and 11, this makes
                    // staleJoinIds "0,5", and 11 is added below.
                    foreach (CooItemJoin join in existingJoins)//把結果用刪除補不在的join id進去
                    {
                        if (!joinItemIds.Contains(join.joinId.Value))
                        {
                            staleJoinIds += "," + join.joinId.Value;
                        }
                    }
                    var joinsAdded = false;
                    foreach (var mid in joinItemIds)
                    {
                        // Only ids without an existing join get a new row, so sending the same
                        // list again adds nothing.
                        if (!existingJoins.Any(x => x.joinId == mid))
                        {
                            joinsAdded = true;

                            var ciji = new CooItemJoin();
                            ciji.baseId = target.ID;
                            ciji.baseCategoryId = joinMulti.baseCategoryId;
                            ciji.joinCategoryId = joinMulti.joinCategoryId;
                            ciji.joinId = mid;
                            ciji.companyId = companyId;

                            target.CooItemJoins.Add(ciji);

                        }
                    }
                    // Saves only when rows were added.
                    if (joinsAdded)
                    {
                        ctx.Entry(target).State = EntityState.Modified;
                        ctx.SaveChanges();
                    }

                    if (staleJoinIds != "0")
                    {
                        // Removes stale joins in both directions, as the clear-all branch does,
                        // but only for the stale ids.
                        sql +=
                            @"    
                             Delete from [dbo].[CooItemJoin]  where baseId = " + target.ID + " and  joinCategoryId = " + joinMulti.joinCategoryId.Value + " and joinId in (" + staleJoinIds + ") and companyId=" + companyId + @"
                           
                             
                             Delete from [dbo].[CooItemJoin]  where baseId in (" + staleJoinIds + @") and  baseCategoryId = " + joinMulti.joinCategoryId.Value + " and joinId = " + target.ID + " and companyId=" + companyId + ""; ;
                    }
                }
            }
            if (!string.IsNullOrWhiteSpace(sql))
            {
                // Runs the attachment relinks and join deletions together with the collected
                // parameters, after all Entity Framework saves.
                DataProvider.ExecuteSql(sql, dbString(), paras.ToArray());
            }
            // Tag pairs are left out of the change log.
            List<int> notLogInt = new List<int>();
            notLogInt.Add((int)PageTypeType.tag);
            foreach (ItemValuePair pair in a.list)
            {
                switch (pair.ptyeId)
                {
                    case (int)PageTypeType.txt:
                    case (int)PageTypeType.wikiTxt:
                        if (pair.value != null)
                        {
                            // Reverses ProtectSpecChar on the request's own text values so the log
                            // holds the text as submitted.
                            pair.value = StringExtensions.UnProtectSpecChar(pair.value.ToString());
                        }
                        break;
                    default:
                        break;
                }
            }


            List<ItemValuePair> lLog = a.list.Where(x => !notLogInt.Contains(x.ptyeId)).ToList();

            // The first logged edit of an item also stores a baseline built from the snapshots
            // taken before this update, so the item's earlier state is kept.
            if (!ctx.CooLogs.Any(x => x.itemId == target.ID))
            {
                var everyLogId = new Dictionary<int, int>();
                // Only the snapshots carry data here; the empty lists and the new dictionary fill
                // the remaining arguments, and element 0 of the result is logged.
                var oldNew = makeStupid2(patterns, snapshots, new List<CooItemDTO>(), new List<AttachmentDTO>(), new List<CooItemJoinDTO>(), indexedPatternIds, columnMapping, everyLogId);


                var baselineLog = new CooLog();
                baselineLog.companyId = companyId;
                baselineLog.itemId = target.ID;
                baselineLog.LogTime = DateTime.Now;
                baselineLog.Loguser = Guser;
                baselineLog.Logpattern = 1;
                baselineLog.Logtxt = FilterNull(JsonConvert.SerializeObject(oldNew[0]));
                baselineLog.ctype = "Item";
                ctx.CooLogs.Add(baselineLog);
                ctx.SaveChanges();
            }


            var changeLog = new CooLog();
            changeLog.companyId = companyId;
            changeLog.itemId = target.ID;
            changeLog.LogTime = DateTime.Now;
            changeLog.Loguser = Guser;
            changeLog.Logtxt = JsonConvert.SerializeObject(lLog);
            // ctype holds the full type name of List<ItemValuePair>, which sets this entry apart
            // from the baseline entry with ctype "Item".
            changeLog.ctype = typeof(List<ItemValuePair>).ToString();
            ctx.CooLogs.Add(changeLog);
            ctx.SaveChanges();


            return true;
        }
    }
}
