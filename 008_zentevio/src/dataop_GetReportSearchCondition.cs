using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.Zip;
using CyvaVel.Core;
using CyvaVel.WcfCommon.DTO;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using zentevio;

namespace zentevio
{
    public partial class dataop
    {
        /// <summary>
        /// Builds filter conditions from the posted search form and fills lgc with grouping and
        /// format settings. The returned list holds only fields the user actually filled in, so an
        /// empty form yields an empty list.
        /// </summary>
        public static List<SearchCondition> GetReportSearchCondition(string searchStr, List<CooPageDTO> pages, List<CooItemPatternDTO> patterns, List<CooPageElementDTO> elements, out List<GroupCondition> lgc)
        {
            int? maxCount = 0;
            int? pageId = pages.FirstOrDefault(m => m.uri.ToLower().Contains("cooindex")).ID;
            if (maxCount > 1000 || maxCount < 10)
                maxCount = 100;

            lgc = new List<GroupCondition>();
            // Only elements of type 2 or 0 that belong to a top-level page (no parentId) whose ID
            // matches the "cooindex" page are used as search sources.
            List<CooPageElementDTO> pePageElements = pages.Where(m => !m.parentId.HasValue).SelectMany(m => elements, (m, e) => new { m, e }).Where(m => m.m.ID == pageId && (m.e.pTypeId == 2 || m.e.pTypeId == 0)).Select(m => m.e).ToList();
            List<ComboBoxPairs> lcbp = JsonConvert.DeserializeObject<List<ComboBoxPairs>>(searchStr);

            // Pairs each of those elements with its child patterns (pattern.ParentID ==
            // element.ID), sorted by Xindex, so conditions are built in display order.
            var l0 = pePageElements.SelectMany(m => patterns, (m, e) => new { m, e }).Where(m => m.m.ID == m.e.ParentID).Select(m => new { d = m.e }).OrderBy(m => m.d.Xindex).ToList();

            List<SearchCondition> scl = new List<SearchCondition>();
            // Entries whose _Key starts with "__Format" carry the chosen output columns as
            // comma-separated pattern IDs, e.g. "12,7,30".
            List<ComboBoxPairs> lcbpformat = lcbp.Where(m => m._Key.StartsWith("__Format")).ToList();
            ComboBoxPairs comboBoxPairs = lcbpformat.Find(m => m._Key == "__Format_Type");
            ComboBoxPairs comboBoxPairsversion = lcbpformat.Find(m => m._Key == "__Version_Type");
            if (lcbpformat.Count > 0)
            {
                List<string> formatValues = new List<string>();
                foreach (ComboBoxPairs item in lcbpformat)
                {
                    if (!string.IsNullOrWhiteSpace(item._Value))
                        formatValues.AddRange(item._Value.Split(','));
                }
                // A piece is a pattern ID, or "<pattern ID>_<format>" for a date column; the ID
                // is the part before the underscore.
                List<int> ids = formatValues.Select(m => Convert.ToInt32(m.Split('_')[0])).ToList();
                var lp5 = patterns.Where(m => ids.Contains(m.ID)).OrderBy(m => m.Xindex).ToList();
                List<CooItemPatternDTO> lpst = new List<CooItemPatternDTO>();
                List<int> listIds = new List<int>();
                // Types 0, 3, 4 and 6 are placed first, in that order. All other types follow,
                // keeping their Xindex order within each group.
                listIds.Add(0); listIds.Add(3); listIds.Add(4); listIds.Add(6);
                lpst.AddRange(lp5.Where(m => m.pTypeId == 0));
                lpst.AddRange(lp5.Where(m => m.pTypeId == 3));
                lpst.AddRange(lp5.Where(m => m.pTypeId == 4));
                lpst.AddRange(lp5.Where(m => m.pTypeId == 6));
                // pTypeId.Value is read here, so every selected pattern must have a pTypeId.
                lpst.AddRange(lp5.Where(m => !listIds.Contains(m.pTypeId.Value)));
                // findex is the 1-based position in the reordered list, counting skipped types
                // too. For example, with patterns of types [0, 7, 2], the type-2 pattern gets
                // findex 3.
                int index = 0;
                lgc = new List<GroupCondition>();
                foreach (var item in lpst)
                {
                    index++;
                    switch (item.pTypeId)
                    {
                        // Types 7 to 11 take up a position but produce no group entry.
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
                            // 3 is the default format when no format value mentions this pattern.
                            gc.Format = 3;
                            // Matches a format value starting with the ID plus "_". The first such
                            // value supplies the digits after its first underscore as the format.
                            List<string> l1 = formatValues.Where(m => m.StartsWith(item.ID + "_")).ToList();
                            if (l1.Count > 0)
                                gc.Format = Convert.ToInt32(Regex.Match(l1[0], "_(\\d+)").Groups[1].Value);
                            lgc.Add(gc);
                            break;
                    }
                }
            }
            // A fixed entry with findex 0 is always appended, even when no format fields were
            // posted.
            GroupCondition gc1 = new GroupCondition();
            gc1.findex = 0;
            gc1.patternId = 0;
            gc1.pTypeId = 0;
            lgc.Add(gc1);
            // When the form is empty, no search conditions are built, but the format and ordering
            // steps still run on lcbp.
            if (lcbp != null && lcbp.Count > 0)
            {
                foreach (var p in l0)
                {
                    SearchCondition sc = new SearchCondition();
                    switch (p.d.pTypeId)
                    {
                        case 1:
                            // Field values are looked up by _Key "<patternId>_val1" or "_val2" /
                            // "_val3". Only the first match is used.
                            List<ComboBoxPairs> lcbpcheck = lcbp.Where(m => m._Key == p.d.ID.ToString() + "_" + "val1").ToList();
                            // Checkbox filters apply only when checked ("true" or "1"). An
                            // unchecked box adds no condition.
                            if (lcbpcheck.Count > 0 && (lcbpcheck[0]._Value.ToLower() == "true" || lcbpcheck[0]._Value.ToLower() == "1"))
                            {
                                sc.val1 = true.ToString();
                                sc.patternId = p.d.ID;
                                sc.operation = 1;
                                sc.pTypeId = p.d.pTypeId.Value;
                                scl.Add(sc);
                            }
                            break;
                        case 5:
                        case 7:
                            List<ComboBoxPairs> lcbpinput = lcbp.Where(m => m._Key == p.d.ID.ToString() + "_" + "val1").ToList();
                            if (lcbpinput.Count > 0 && !string.IsNullOrWhiteSpace(lcbpinput[0]._Value))
                            {
                                sc.val1 = lcbpinput[0]._Value;
                                sc.patternId = p.d.ID;
                                sc.operation = 6;
                                sc.pTypeId = p.d.pTypeId.Value;
                                scl.Add(sc);
                            }
                            break;
                        case 3:
                        case 4:
                        case 6:
                            // Range types: val1 gives a lower-bound condition (operation 7) and
                            // val2 an upper-bound condition (operation 8). Either bound can be
                            // given alone, producing one condition.
                            List<ComboBoxPairs> lVal1 = lcbp.Where(m => m._Key == p.d.ID.ToString() + "_" + "val1").ToList();
                            List<ComboBoxPairs> lVal2 = lcbp.Where(m => m._Key == p.d.ID.ToString() + "_" + "val2").ToList();
                            if (lVal1.Count > 0 && !string.IsNullOrWhiteSpace(lVal1[0]._Value))
                            {
                                sc.val1= lVal1[0]._Value;
                                sc.patternId = p.d.ID;
                                sc.operation = 7;
                                sc.pTypeId = p.d.pTypeId.Value;
                                scl.Add(sc);
                            }
                            if (lVal2.Count > 0 && !string.IsNullOrWhiteSpace(lVal2[0]._Value))
                            {
                                // A new object is needed here because sc may already have been
                                // added for the lower bound.
                                sc = new SearchCondition();
                                sc.val1= lVal2[0]._Value;
                                sc.patternId = p.d.ID;
                                sc.operation = 8;
                                sc.pTypeId = p.d.pTypeId.Value;
                                scl.Add(sc);
                            }
                            break;
                        case 2:
                        case 13:
                            List<ComboBoxPairs> loption = lcbp.Where(m => m._Key == p.d.ID.ToString() + "_" + "val1").ToList();
                            // "0" means nothing was chosen in the list, so no filter is added.
                            if (loption.Count > 0 && !string.IsNullOrWhiteSpace(loption[0]._Value) && loption[0]._Value != "0")
                            {
                                sc.val1 = loption[0]._Value;
                                sc.patternId = p.d.ID;
                                sc.operation = 5;
                                sc.pTypeId = p.d.pTypeId.Value;
                                scl.Add(sc);
                            }
                            break;
                        case 12:
                            List<ComboBoxPairs> lcbtreeopt = lcbp.Where(m => m._Key == p.d.ID.ToString() + "_" + "val1").ToList();
                            if (lcbtreeopt.Count > 0 && !string.IsNullOrWhiteSpace(lcbtreeopt[0]._Value)
                                && lcbtreeopt[0]._Value != Guid.Empty.ToString())
                            {
                                sc.val1 = lcbtreeopt[0]._Value;
                                sc.patternId = p.d.ID;
                                sc.operation = 5;
                                sc.pTypeId = p.d.pTypeId.Value;
                                scl.Add(sc);
                            }
                            break;
                        case 16:
                            List<ComboBoxPairs> listNumberboxVal1 = lcbp.Where(m => m._Key == p.d.ID.ToString() + "_" + "val1").ToList();
                            if (listNumberboxVal1.Count > 0 && !string.IsNullOrWhiteSpace(listNumberboxVal1[0]._Value))
                            {
                                sc.val1 = listNumberboxVal1[0]._Value;
                                sc.patternId = p.d.ID;
                                sc.operation = 5;
                                sc.pTypeId = p.d.pTypeId.Value;
                                List<ComboBoxPairs> listNumberboxVal2 = lcbp.Where(m => m._Key == p.d.ID.ToString() + "_" + "val2").ToList();
                                // A val2 entry overrides the default operation 5 with its integer
                                // value. It is converted without an IsInt check, so it must be
                                // numeric.
                                if (listNumberboxVal2.Count > 0)
                                    sc.operation = Convert.ToInt32(listNumberboxVal2[0]._Value);
                                scl.Add(sc);
                            }
                            break;
                        case 18:
                            List<ComboBoxPairs> lcbrect = lcbp.Where(m => m._Key == p.d.ID.ToString() + "_" + "val1").ToList();
                            // For type 18, val1 is a switch, and val2/val3 are combined into
                            // sc.val2 as "a,b". A non-integer first value becomes "0". For
                            // example, val2 "5" and val3 "9" give "5,9", while a missing val2 with
                            // val3 "9" gives "0,9".
                            if (lcbrect.Count > 0 && lcbrect[0]._Value.ToLower() == "true")
                            {

                                sc.patternId = p.d.ID;
                                sc.operation = 1;
                                sc.pTypeId = p.d.pTypeId.Value;
                                List<ComboBoxPairs> lch1 = lcbp.Where(m => m._Key == p.d.ID.ToString() + "_" + "val2").ToList();
                                List<ComboBoxPairs> lch2 = lcbp.Where(m => m._Key == p.d.ID.ToString() + "_" + "val3").ToList();
                                if (lch1.Count > 0 && lch1[0]._Value.IsInt())
                                {
                                    sc.val2 = lch1[0]._Value + ",";
                                }
                                else { sc.val2 = "0,"; }
                                if (lch2.Count > 0 && lch2[0]._Value.IsInt())
                                {
                                    sc.val2 = sc.val2.ToString() + lch2[0]._Value;
                                }
                                scl.Add(sc);
                            }
                            break;
                        case 19:
                        case 20:
                            List<ComboBoxPairs> lcbradio = lcbp.Where(m => m._Key == p.d.ID.ToString() + "_" + "val1").ToList();
                            if (lcbradio.Count > 0 && !string.IsNullOrWhiteSpace(lcbradio[0]._Value) && lcbradio[0]._Value != "0"
                                && lcbradio[0]._Value != Guid.Empty.ToString())
                            {
                                sc.val1 = lcbradio[0]._Value;
                                sc.patternId = p.d.ID;
                                sc.operation = 5;
                                sc.pTypeId = p.d.pTypeId.Value;
                                scl.Add(sc);
                            }
                            break;
                        case 23:
                            List<ComboBoxPairs> lcbuid = lcbp.Where(m => m._Key == p.d.ID.ToString() + "_" + "val1").ToList();
                            // Only a well-formed GUID is accepted as a user filter.
                            if (lcbuid.Count > 0 && lcbuid[0]._Value.IsGuid())
                            {
                                sc.val1 = lcbuid[0]._Value;
                                sc.patternId = p.d.ID;
                                sc.operation = 1;
                                sc.pTypeId = p.d.pTypeId.Value;
                                scl.Add(sc);
                            }
                            break;
                    }
                }
            }
            
            // A page size of "0" or a non-integer value leaves maxCount unchanged.
            List<ComboBoxPairs> lcbpps = lcbp.Where(m => m._Key == "__PageSize_Hid").ToList();
            if (lcbpps.Count > 0 && lcbpps[0]._Value != null && lcbpps[0]._Value != "0")
            {
                string v1 = lcbpps[0]._Value;
                if (v1.IsInt())
                {
                    maxCount = Convert.ToInt32(v1);
                }
            }
            // __OrderBy_Hid is either a bare findex or "<x>_<findex>". For example, "4_3" marks
            // the group with findex 3. Only one group is flagged.
            List<ComboBoxPairs> lcbOrderBy = lcbp.Where(m => m._Key == "__OrderBy_Hid").ToList();
            if (lcbOrderBy.Count > 0 && lcbOrderBy[0]._Value != null && lcbOrderBy[0]._Value != "0")
            {
                string v1 = lcbOrderBy[0]._Value;
                if (v1.IsInt() && lgc.Any(m => m.findex == Convert.ToInt32(v1)))
                {
                    lgc.Find(m => m.findex == Convert.ToInt32(v1)).orderBy = true;
                }
                else if (Regex.IsMatch(v1, @"\d+_\d+"))
                {
                    int formatId = Convert.ToInt32(Regex.Match(v1, @"_(\d+)").Groups[1].Value);
                    GroupCondition gOrder = lgc.Find(m => m.findex == formatId);
                    if (gOrder != null)
                        gOrder.orderBy = true;
                }
            }
            return scl;
        }
    }
}
