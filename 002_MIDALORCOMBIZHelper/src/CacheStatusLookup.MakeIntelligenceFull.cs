/*
 * Builds one display table from a page of item rows, in the shape coo_object produces. Pattern
 * columns of the first item's category with kinds 10, 11, 12, 13, 19 or 20 turn into string
 * columns holding JSON. Patterns of any other category copy the raw value of a joined item from
 * listCooItemOther. A first pass gathers the user and status ids from every row so the cache is
 * read at most once for each. A second pass fills the rows, building small filter objects per row
 * and per pattern and using their methods as LINQ predicates.
 */
using CyvaVel.WcfCommon.DTO;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace MIDALOR.COM.BIZHelper
{
    public partial class CacheStatusLookup
    {
        private sealed partial class CellStatusIdFilter
        {
            /// <summary>
            /// Holds the ids parsed from one status cell of kind 13 or 20; a new instance is made
            /// for each cell.
            /// </summary>
            public List<int> statusIds;
        }

        /// <summary>
        /// Turns the page's items into one table: the columns of the items' rows, where a pattern
        /// column (named __c&lt;ID&gt; as in coo_object) of the items' own category holds JSON for attachments (10 list through the
        /// attachment maps, 11 single), users (12 single, 19 list, from the cache) and statuses
        /// (13 single, 20 list, from the cache), and a column of a joined category's pattern takes
        /// the value of the joined item found in listCooItemOther (through the view join's link
        /// column when the item's category holds it, else through the joined item's joinId).
        /// </summary>
        protected static DataTable makeIntelligenceFull(List<CooItemPatternDTO> pats, List<CooDataTableList> listCooItemRet, List<CooDataTableList> listCooItemOther, List<AttachmentDTO> listAtt, List<AttachmentMapDTO> listAttMaps, List<CooViewJoinDTO> lvjs, string cache_name, int? companyId)
        {
            var outTable = new DataTable();
            // Returning here matters because every later step reads listCooItemRet[0]; the empty
            // result has no columns.
            if (listCooItemRet.Count == 0)
                return outTable;
            var itemSource = new CooItemListSource { listCooItemRet = listCooItemRet, listCooItemOther = listCooItemOther, listAttMaps = listAttMaps };
            var jsonTypes = new List<int?> { 10, 11, 12, 13, 19, 20 };
            // The first item's category decides which patterns count as the items' own; pTypeId is
            // nullable, so a pattern with no kind never matches.
            var ownJsonPats = pats.Where(x => x.categoryId == listCooItemRet[0].categoryId && jsonTypes.Contains(x.pTypeId)).ToList();

            // As in coo_object, a column named c<digits> comes out as __c<digits>.
            Func<string, string> outName = name => Regex.IsMatch(name, @"^c\d+$", RegexOptions.IgnoreCase) ? "__" + name : name;
            // Output columns come from the first item's table; a c<ID> column of an own JSON
            // pattern becomes string typed, so "c7" of kind 19 becomes a string column "__c7".
            foreach (DataColumn dc in listCooItemRet[0].row.Table.Columns)
                outTable.Columns.Add(outName(dc.ColumnName), ownJsonPats.Any(x => "c" + x.ID == dc.ColumnName) ? typeof(string) : dc.DataType);

            // The users and statuses the page refers to are read from the cache once.
            var userIds = new List<string>();
            var statusIds = new List<int>();
            foreach (var ci in listCooItemRet)
            {
                // Only columns present in the row and not null are read; status pieces must parse
                // as int or the exception leaves this method.
                foreach (var p in ownJsonPats.Where(x => ci.row.Table.Columns.Contains("c" + x.ID) && ci.row["c" + x.ID] != DBNull.Value))
                {
                    var cell = ci.row["c" + p.ID].ToString();
                    if (p.pTypeId == 12 || p.pTypeId == 19)
                        userIds.AddRange(cell.Split(','));
                    if (p.pTypeId == 13 || p.pTypeId == 20)
                        statusIds.AddRange(cell.Split(',').Select(a => Convert.ToInt32(a)));
                }
            }
            // Ids are de-duplicated and each cache read is skipped when nothing was found; a null
            // companyId is passed as 0.
            var users = userIds.Count > 0 ? get_users(cache_name, companyId.GetValueOrDefault(), userIds.Distinct().ToList()) : new List<cUser>();
            var stats = statusIds.Count > 0 ? get_status(cache_name, companyId.GetValueOrDefault(), statusIds.Distinct().ToList()) : new List<CooStatusDTO>();
            // Passwords are blanked once, on deep copies of the returned users, so every row
            // serializes users without them.
            users = users.Select(u =>
            {
                var userCopy = common.DeepClone(u);
                userCopy.PassWord = "";
                return userCopy;
            }).ToList();

            foreach (var ci in listCooItemRet)
            {
                var joinSelector = new JoinCategorySelector { ItemSource = itemSource, CurrentItem = ci };
                var outRow = outTable.NewRow();
                foreach (DataColumn dc in ci.row.Table.Columns)
                {
                    // Own JSON pattern columns are skipped here and filled by the switch below;
                    // every other column keeps its value under its output name.
                    if (!ownJsonPats.Any(x => "c" + x.ID == dc.ColumnName))
                        outRow[outName(dc.ColumnName)] = ci.row[dc.ColumnName];
                }

                // All patterns are visited, not only own ones, but only those whose c<ID> column
                // exists in this row's table.
                foreach (var p in pats.Where(x => ci.row.Table.Columns.Contains("c" + x.ID)))
                {
                    var patternFilter = new PatternJoinFilter { JoinSelector = joinSelector, ItemSource = itemSource, Pattern = p };
                    var currentFilter = new CurrentItemAttachmentFilter { PatternFilter = patternFilter, JoinSelector = joinSelector, ItemSource = itemSource, currentCi = ci };
                    string col = "c" + p.ID;
                    string outCol = "__c" + p.ID;

                    // For a pattern of another category, the cell stays DBNull when no view join
                    // matches or no joined item has the column; the raw value must fit the column
                    // type taken from the first item's table.
                    if (p.categoryId != ci.categoryId)
                    {
                        var viewJoin = lvjs.FirstOrDefault(patternFilter.IsPatternJoinMatch);
                        if (viewJoin == null)
                            continue;
                        CooDataTableList joined;
                        // Picks which of the two lookups finds the joined item; in each, the first
                        // match in listCooItemOther wins.
                        if (patternFilter.MatchesPatternJoinCategory(viewJoin))
                        {
                            var baseIdFilter = new BaseIdCategoryMatcher { CurrentFilter = currentFilter, PatternFilter = patternFilter, JoinSelector = joinSelector, ItemSource = itemSource, ViewJoin = viewJoin };
                            joined = itemSource.listCooItemOther.FirstOrDefault(baseIdFilter.MatchesBaseIdCategory);
                        }
                        else
                        {
                            joined = itemSource.listCooItemOther.FirstOrDefault(patternFilter.MatchesItemCategory);
                        }
                        if (joined != null && joined.row.Table.Columns.Contains(col))
                            outRow[outCol] = joined.row[col];
                        continue;
                    }

                    // Own patterns of a non-JSON kind were already copied by the column loop
                    // above.
                    if (!jsonTypes.Contains(p.pTypeId))
                        continue;
                    object cellValue = ci.row[col];
                    // DBNull becomes null so each case below keeps its default JSON.
                    string cell = cellValue == DBNull.Value ? null : cellValue.ToString();
                    var userGuidFilter = new UserGuidEqualityFilter { CurrentFilter = currentFilter, PatternFilter = patternFilter, JoinSelector = joinSelector, ItemSource = itemSource };
                    switch (p.pTypeId)
                    {
                        // Surrounding commas are trimmed, so ",a,b," gives two Guids; Distinct
                        // drops the repeats produced when one attachment pairs with several maps.
                        // Paths are serialized as stored, with no file server prefix.
                        case 10:
                            outRow[outCol] = "[]";
                            if (cell != null)
                            {
                                var attFilter = new AttachmentCategoryFilter { UserGuidFilter = userGuidFilter, CurrentFilter = currentFilter, PatternFilter = patternFilter, JoinSelector = joinSelector, ItemSource = itemSource,
                                    attids = cell.Trim(',').Split(',').Select(a => new Guid(a)).ToList() };
                                var atts = listAtt.SelectMany(itemSource.AttachmentMapsFor, (h, f) => new AttachmentJoin<AttachmentDTO, AttachmentMapDTO> { h = h, f = f })
                                    .Where(attFilter.MatchesAttachmentCategory).Select(a => a.h).Distinct().ToList();
                                outRow[outCol] = JsonConvert.SerializeObject(atts);
                            }
                            break;
                        case 11:
                            outRow[outCol] = "{}";
                            if (cell != null)
                            {
                                var att = listAtt.FirstOrDefault(currentFilter.MatchesAttachmentForCurrent);
                                if (att != null)
                                    outRow[outCol] = JsonConvert.SerializeObject(att);
                            }
                            break;
                        // A single user defaults to "{}", also when the id is not found; the cell
                        // must be exactly one Guid or new Guid throws.
                        case 12:
                            outRow[outCol] = "{}";
                            if (cell != null)
                            {
                                userGuidFilter.UserGuid = new Guid(cell);
                                var user = users.FirstOrDefault(userGuidFilter.MatchesUserGuidEquality);
                                if (user != null)
                                    outRow[outCol] = JsonConvert.SerializeObject(user);
                            }
                            break;
                        // Every piece must parse as a Guid, and users come out in the order of the
                        // users list, not the cell order.
                        case 19:
                            outRow[outCol] = "[]";
                            if (cell != null)
                            {
                                var userListFilter = new UserIdListMatcher { UserGuidFilter = userGuidFilter, CurrentFilter = currentFilter, PatternFilter = patternFilter, JoinSelector = joinSelector, ItemSource = itemSource,
                                    userIds = cell.Split(',').Select(a => new Guid(a)).ToList() };
                                outRow[outCol] = JsonConvert.SerializeObject(users.Where(userListFilter.MatchesUserIdInList).ToList());
                            }
                            break;
                        // Kinds 13 and 20 share parsing. For 13 only the first status found is
                        // written, e.g. cell "4" gives the status with id 4, or "{}" when none
                        // matches. The status objects are serialized with data1 untouched.
                        case 13:
                        case 20:
                            outRow[outCol] = p.pTypeId == 13 ? "{}" : "[]";
                            if (cell != null)
                            {
                                var statusFilter = new CellStatusIdFilter { statusIds = cell.Split(',').Select(a => Convert.ToInt32(a)).ToList() };
                                var found = stats.Where(statusFilter.MatchesStatusId).ToList();
                                if (p.pTypeId == 20)
                                    outRow[outCol] = JsonConvert.SerializeObject(found);
                                else if (found.Count > 0)
                                    outRow[outCol] = JsonConvert.SerializeObject(found[0]);
                            }
                            break;
                    }
                }
                // The row is added only after every pattern has been handled, so any parse
                // exception above leaves the table without it.
                outTable.Rows.Add(outRow);
            }
            return outTable;
        }
    }
}
