/*
 * Turns a JSON array of key/value form entries into report search conditions, and through the out
 * list describes the report's output columns. The search fields are the patterns under the type 0
 * or 2 elements of the page whose uri contains "cooindex". Each field's pTypeId decides how its
 * "<ID>_val1" to "_val3" entries become zero, one or two SearchCondition objects. Column
 * descriptors come from the "__Format" entries, grouped by pattern type, and always end with a
 * fixed entry whose findex is 0. Last, the "__OrderBy_Hid" entry marks at most one descriptor for
 * ordering, so the column list must be complete before that step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Text.RegularExpressions;
using CyvaVel.Core;
using CyvaVel.WcfCommon.DTO;
using DocumentFormat.OpenXml;
using Newtonsoft.Json;

namespace zentevio
{
    public partial class dataop
    {
        /// <summary>
        /// Returns the search conditions, and lgc is assigned on every path that returns. searchStr
        /// must deserialize to a non-null list, because the format step calls Where on it before
        /// any null check.
        /// </summary>
        public static List<SearchCondition> GetReportSearchCondition(string searchStr, List<CooPageDTO> pages, List<CooItemPatternDTO> patterns, List<CooPageElementDTO> elements, out List<GroupCondition> lgc)
        {
            // maxCount starts at 0, which is below 10, so the range check below sets it to 100
            // before any page size is read.
            int? maxCount = 0;
            // FirstOrDefault returns null when no uri contains "cooindex", and reading ID then
            // throws NullReferenceException, so pages must hold such a page. ToLower makes the
            // match case-insensitive.
            int? pageId = pages.FirstOrDefault(m => m.uri.ToLower().Contains("cooindex")).ID;
            if (maxCount > 1000 || maxCount < 10)
                maxCount = 100;

            // Assigned here so the out parameter has a value when there are no format entries; the
            // format branch replaces it otherwise.
            lgc = new List<GroupCondition>();
            // Only elements of type 2 or 0 that belong to a top-level page (no parentId) whose ID
            // matches the "cooindex" page are used as search sources.
            List<CooPageElementDTO> searchElements = pages.Where(m => !m.parentId.HasValue).SelectMany(m => elements, (m, e) => new { m, e }).Where(m => m.m.ID == pageId && (m.e.pTypeId == 2 || m.e.pTypeId == 0)).Select(m => m.e).ToList();
            // Each entry carries _Key and _Value; a key names either a pattern field, such as
            // "<patternId>_val1", or a hidden control, such as "__PageSize_Hid".
            List<ComboBoxPairs> formPairs = JsonConvert.DeserializeObject<List<ComboBoxPairs>>(searchStr);

            // Pairs each search element with the patterns whose ParentID equals its ID, so the
            // search fields are those patterns, sorted by Xindex.
            var searchFields = searchElements.SelectMany(m => patterns, (m, e) => new { m, e }).Where(m => m.m.ID == m.e.ParentID).Select(m => new { d = m.e }).OrderBy(m => m.d.Xindex).ToList();

            List<SearchCondition> conditions = new List<SearchCondition>();
            // Entries whose _Key starts with "__Format" carry the chosen output columns as
            // comma-separated pattern IDs, e.g. "12,7,30".
            List<ComboBoxPairs> formatPairs = formPairs.Where(m => m._Key.StartsWith("__Format")).ToList();
            ComboBoxPairs formatTypePair = formatPairs.Find(m => m._Key == "__Format_Type");
            ComboBoxPairs versionTypePair = formatPairs.Find(m => m._Key == "__Version_Type");
            if (formatPairs.Count > 0)
            {
                List<string> formatValues = new List<string>();
                // Every "__Format" entry, "__Format_Type" included, adds its comma-separated
                // pieces to formatValues, and blank values are skipped.
                foreach (ComboBoxPairs item in formatPairs)
                {
                    if (!string.IsNullOrWhiteSpace(item._Value))
                        formatValues.AddRange(item._Value.Split(','));
                }
                // A piece is a pattern ID, or "<pattern ID>_<format>" for a date column; the ID
                // is the part before the underscore.
                List<int> ids = formatValues.Select(m => Convert.ToInt32(m.Split('_')[0])).ToList();
                // Patterns not named by any piece are dropped, and sorting by Xindex here sets the
                // order inside each type group below.
                var formatPats = patterns.Where(m => ids.Contains(m.ID)).OrderBy(m => m.Xindex).ToList();
                List<CooItemPatternDTO> orderedPats = new List<CooItemPatternDTO>();
                // Types 0, 3, 4 and 6 come first in that order, then all other types in Xindex
                // order; patterns of types [2, 6, 0] end up as [0, 6, 2]. The last filter reads
                // pTypeId.Value, so a pattern with a null pTypeId throws
                // InvalidOperationException.
                List<int> leadingTypes = new List<int>();
                leadingTypes.Add(0); leadingTypes.Add(3); leadingTypes.Add(4); leadingTypes.Add(6);
                orderedPats.AddRange(formatPats.Where(m => m.pTypeId == 0));
                orderedPats.AddRange(formatPats.Where(m => m.pTypeId == 3));
                orderedPats.AddRange(formatPats.Where(m => m.pTypeId == 4));
                orderedPats.AddRange(formatPats.Where(m => m.pTypeId == 6));
                orderedPats.AddRange(formatPats.Where(m => !leadingTypes.Contains(m.pTypeId.Value)));
                // index is the 1-based position in orderedPats and advances for every pattern,
                // including those that get no group, so findex values can have gaps. Types [0, 3,
                // 7, 2] give groups with findex 2 and 4 only.
                int index = 0;
                lgc = new List<GroupCondition>();
                foreach (var item in orderedPats)
                {
                    index++;
                    // Types 7 to 11 and every unlisted type, 0 included, add no group but still
                    // use up an index.
                    switch (item.pTypeId)
                    {
                        case 7:
                        case 8:
                        case 9:
                        case 10:
                        case 11:
                            break;
                        case 2:
                        case 3:
                        case 4:
                        case 5:
                        case 12:
                        case 13:
                        case 26:
                            // Each of these types adds one group with no Format set.
                            GroupCondition gc = new GroupCondition();
                            gc.findex = index;
                            gc.patternId = item.ID;
                            gc.pTypeId = item.pTypeId.Value;
                            lgc.Add(gc);
                            break;
                        case 6:
                            gc = new GroupCondition();
                            gc.findex = index;
                            gc.patternId = item.ID;
                            gc.pTypeId = item.pTypeId.Value;
                            // Format stays 3 when no "<ID>_<n>" piece names this pattern.
                            gc.Format = 3;
                            // Matches a format value starting with the ID plus "_". The first such
                            // value supplies the digits after its first underscore as the format.
                            List<string> formatMatches = formatValues.Where(m => m.StartsWith(item.ID + "_")).ToList();
                            if (formatMatches.Count > 0)
                                gc.Format = Convert.ToInt32(Regex.Match(formatMatches[0], "_(\\d+)").Groups[1].Value);
                            lgc.Add(gc);
                            break;
                    }
                }
            }
            // Added after the format groups whether or not any exist, so lgc always ends with this
            // findex 0 entry. The order-by step can reach it only through the "<n>_0" form, since
            // a plain "0" is rejected there.
            GroupCondition fixedGroup = new GroupCondition();
            fixedGroup.findex = 0;
            fixedGroup.patternId = 0;
            fixedGroup.pTypeId = 0;
            lgc.Add(fixedGroup);
            // When the form is empty, no search conditions are built, but the format and ordering
            // steps still run on formPairs.
            if (formPairs != null && formPairs.Count > 0)
            {
                // For each field only the first form entry with the matching key is read, and a
                // field whose pTypeId matches no case adds nothing.
                foreach (var searchField in searchFields)
                {
                    SearchCondition sc = new SearchCondition();
                    switch (searchField.d.pTypeId)
                    {
                        // Accepts "true" or "1" in any case, and stores val1 as true.ToString(),
                        // which is "True", whatever the input spelling.
                        case 1:
                            // Field values are looked up by _Key "<patternId>_val1" or "_val2" /
                            // "_val3". Only the first match is used.
                            List<ComboBoxPairs> checkEntries = formPairs.Where(m => m._Key == searchField.d.ID.ToString() + "_" + "val1").ToList();
                            if (checkEntries.Count > 0 && (checkEntries[0]._Value.ToLower() == "true" || checkEntries[0]._Value.ToLower() == "1"))
                            {
                                sc.val1 = true.ToString();
                                sc.patternId = searchField.d.ID;
                                sc.operation = (int)OperationType.等于;
                                sc.pTypeId = searchField.d.pTypeId.Value;
                                conditions.Add(sc);
                            }
                            break;
                        // Any non-blank text becomes a 包含 condition, with the text kept as
                        // entered.
                        case 5:
                        case 7:
                            List<ComboBoxPairs> textEntries = formPairs.Where(m => m._Key == searchField.d.ID.ToString() + "_" + "val1").ToList();
                            if (textEntries.Count > 0 && !string.IsNullOrWhiteSpace(textEntries[0]._Value))
                            {
                                sc.val1 = textEntries[0]._Value;
                                sc.patternId = searchField.d.ID;
                                sc.operation = (int)OperationType.包含;
                                sc.pTypeId = searchField.d.pTypeId.Value;
                                conditions.Add(sc);
                            }
                            break;
                        // A range field can yield two conditions: val1 as the lower bound under
                        // 大于等于 and val2 as the upper bound under 小于等于, each stored in the
                        // condition's val1. Inputs "10" and "20" give two conditions, and either
                        // bound alone gives one.
                        case 3:
                        case 4:
                        case 6:
                            List<ComboBoxPairs> lowerEntries = formPairs.Where(m => m._Key == searchField.d.ID.ToString() + "_" + "val1").ToList();
                            List<ComboBoxPairs> upperEntries = formPairs.Where(m => m._Key == searchField.d.ID.ToString() + "_" + "val2").ToList();
                            if (lowerEntries.Count > 0 && !string.IsNullOrWhiteSpace(lowerEntries[0]._Value))
                            {
                                sc.val1= lowerEntries[0]._Value;
                                sc.patternId = searchField.d.ID;
                                sc.operation = (int)OperationType.大于等于;
                                sc.pTypeId = searchField.d.pTypeId.Value;
                                conditions.Add(sc);
                            }
                            if (upperEntries.Count > 0 && !string.IsNullOrWhiteSpace(upperEntries[0]._Value))
                            {
                                // A new object is needed so that the lower-bound condition already
                                // added keeps its own value and operation.
                                sc = new SearchCondition();
                                sc.val1= upperEntries[0]._Value;
                                sc.patternId = searchField.d.ID;
                                sc.operation = (int)OperationType.小于等于;
                                sc.pTypeId = searchField.d.pTypeId.Value;
                                conditions.Add(sc);
                            }
                            break;
                        // A value of "0" counts as no choice here, as does a blank one.
                        case 2:
                        case 13:
                            List<ComboBoxPairs> optionEntries = formPairs.Where(m => m._Key == searchField.d.ID.ToString() + "_" + "val1").ToList();
                            if (optionEntries.Count > 0 && !string.IsNullOrWhiteSpace(optionEntries[0]._Value) && optionEntries[0]._Value != "0")
                            {
                                sc.val1 = optionEntries[0]._Value;
                                sc.patternId = searchField.d.ID;
                                sc.operation = (int)OperationType.介于;
                                sc.pTypeId = searchField.d.pTypeId.Value;
                                conditions.Add(sc);
                            }
                            break;
                        case 12:
                            List<ComboBoxPairs> treeEntries = formPairs.Where(m => m._Key == searchField.d.ID.ToString() + "_" + "val1").ToList();
                            // The string form of Guid.Empty counts as no selection, as does a
                            // blank value.
                            if (treeEntries.Count > 0 && !string.IsNullOrWhiteSpace(treeEntries[0]._Value)
                                && treeEntries[0]._Value != Guid.Empty.ToString())
                            {
                                sc.val1 = treeEntries[0]._Value;
                                sc.patternId = searchField.d.ID;
                                sc.operation = (int)OperationType.介于;
                                sc.pTypeId = searchField.d.pTypeId.Value;
                                conditions.Add(sc);
                            }
                            break;
                        case 16:
                            List<ComboBoxPairs> idEntries = formPairs.Where(m => m._Key == searchField.d.ID.ToString() + "_" + "val1").ToList();
                            if (idEntries.Count > 0 && !string.IsNullOrWhiteSpace(idEntries[0]._Value))
                            {
                                sc.val1 = idEntries[0]._Value;
                                sc.patternId = searchField.d.ID;
                                sc.operation = (int)OperationType.介于;
                                sc.pTypeId = searchField.d.pTypeId.Value;
                                // The operation defaults to 介于, but a "<ID>_val2" entry replaces
                                // it with its integer value; a non-numeric val2 makes
                                // Convert.ToInt32 throw FormatException.
                                List<ComboBoxPairs> idOperationEntries = formPairs.Where(m => m._Key == searchField.d.ID.ToString() + "_" + "val2").ToList();
                                if (idOperationEntries.Count > 0)
                                    sc.operation = Convert.ToInt32(idOperationEntries[0]._Value);
                                conditions.Add(sc);
                            }
                            break;
                        case 18:
                            List<ComboBoxPairs> switchEntries = formPairs.Where(m => m._Key == searchField.d.ID.ToString() + "_" + "val1").ToList();
                            // Only the text "true" (any case) turns this field on; unlike case 1,
                            // "1" does not. val1 stays unset, and val2 carries "<val2>,<val3>".
                            if (switchEntries.Count > 0 && switchEntries[0]._Value.ToLower() == "true")
                            {

                                sc.patternId = searchField.d.ID;
                                sc.operation = (int)OperationType.等于;
                                sc.pTypeId = searchField.d.pTypeId.Value;
                                List<ComboBoxPairs> val2Entries = formPairs.Where(m => m._Key == searchField.d.ID.ToString() + "_" + "val2").ToList();
                                List<ComboBoxPairs> val3Entries = formPairs.Where(m => m._Key == searchField.d.ID.ToString() + "_" + "val3").ToList();
                                // With val2 "5" and val3 "9" the result is "5,9". A missing val2,
                                // or one IsInt rejects, gives "0,9", and a missing val3 gives
                                // "5,".
                                if (val2Entries.Count > 0 && val2Entries[0]._Value.IsInt())
                                {
                                    sc.val2 = val2Entries[0]._Value + ",";
                                }
                                else { sc.val2 = "0,"; }
                                if (val3Entries.Count > 0 && val3Entries[0]._Value.IsInt())
                                {
                                    sc.val2 = sc.val2.ToString() + val3Entries[0]._Value;
                                }
                                conditions.Add(sc);
                            }
                            break;
                        case 19:
                        case 20:
                            // Blank, "0" and the string form of Guid.Empty all count as no
                            // selection.
                            List<ComboBoxPairs> choiceEntries = formPairs.Where(m => m._Key == searchField.d.ID.ToString() + "_" + "val1").ToList();
                            if (choiceEntries.Count > 0 && !string.IsNullOrWhiteSpace(choiceEntries[0]._Value) && choiceEntries[0]._Value != "0"
                                && choiceEntries[0]._Value != Guid.Empty.ToString())
                            {
                                sc.val1 = choiceEntries[0]._Value;
                                sc.patternId = searchField.d.ID;
                                sc.operation = (int)OperationType.介于;
                                sc.pTypeId = searchField.d.pTypeId.Value;
                                conditions.Add(sc);
                            }
                            break;
                        case 23:
                            List<ComboBoxPairs> userEntries = formPairs.Where(m => m._Key == searchField.d.ID.ToString() + "_" + "val1").ToList();
                            // Only a value that IsGuid accepts yields a 等于 condition; any other
                            // value is ignored.
                            if (userEntries.Count > 0 && userEntries[0]._Value.IsGuid())
                            {
                                sc.val1 = userEntries[0]._Value;
                                sc.patternId = searchField.d.ID;
                                sc.operation = (int)OperationType.等于;
                                sc.pTypeId = searchField.d.pTypeId.Value;
                                conditions.Add(sc);
                            }
                            break;
                    }
                }
            }
            
            // Runs even when the form loop was skipped. The page size is used only when IsInt
            // accepts it, and it replaces maxCount after the 10 to 1000 range check has already
            // run.
            List<ComboBoxPairs> pageSizeEntries = formPairs.Where(m => m._Key == "__PageSize_Hid").ToList();
            if (pageSizeEntries.Count > 0 && pageSizeEntries[0]._Value != null && pageSizeEntries[0]._Value != "0")
            {
                string pageSize = pageSizeEntries[0]._Value;
                if (pageSize.IsInt())
                {
                    maxCount = Convert.ToInt32(pageSize);
                }
            }
            List<ComboBoxPairs> orderByEntries = formPairs.Where(m => m._Key == "__OrderBy_Hid").ToList();
            if (orderByEntries.Count > 0 && orderByEntries[0]._Value != null && orderByEntries[0]._Value != "0")
            {
                string orderBy = orderByEntries[0]._Value;
                // A value IsInt accepts marks the first group whose findex equals it.
                if (orderBy.IsInt() && lgc.Any(m => m.findex == Convert.ToInt32(orderBy)))
                {
                    lgc.Find(m => m.findex == Convert.ToInt32(orderBy)).orderBy = true;
                }
                else if (Regex.IsMatch(orderBy, @"\d+_\d+"))
                {
                    // Otherwise a value such as "4_2" marks the group whose findex is the digits
                    // after the first underscore, here 2. A plain integer that matches no findex
                    // passes neither test, so nothing is marked.
                    int formatId = Convert.ToInt32(Regex.Match(orderBy, @"_(\d+)").Groups[1].Value);
                    GroupCondition orderGroup = lgc.Find(m => m.findex == formatId);
                    if (orderGroup != null)
                        orderGroup.orderBy = true;
                }
            }
            // The column descriptors reach the caller only through lgc.
            return conditions;
        }
    }
}
