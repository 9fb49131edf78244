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
        private sealed partial class RowIdSetHolder
        {
            public List<int> tids;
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
            if (listCooItemRet.Count == 0)
                return outTable;
            var ItemSource = new CooItemListSource { listCooItemRet = listCooItemRet, listCooItemOther = listCooItemOther, listAttMaps = listAttMaps };
            var jsonTypes = new List<int?> { 10, 11, 12, 13, 19, 20 };
            var own = pats.Where(x => x.categoryId == listCooItemRet[0].categoryId && jsonTypes.Contains(x.pTypeId)).ToList();

            // As in coo_object, a column named c<digits> comes out as __c<digits>.
            Func<string, string> outName = name => Regex.IsMatch(name, @"^c\d+$", RegexOptions.IgnoreCase) ? "__" + name : name;
            foreach (DataColumn dc in listCooItemRet[0].row.Table.Columns)
                outTable.Columns.Add(outName(dc.ColumnName), own.Any(x => "c" + x.ID == dc.ColumnName) ? typeof(string) : dc.DataType);

            // The users and statuses the page refers to are read from the cache once.
            var userIds = new List<string>();
            var statusIds = new List<int>();
            foreach (var ci in listCooItemRet)
            {
                foreach (var p in own.Where(x => ci.row.Table.Columns.Contains("c" + x.ID) && ci.row["c" + x.ID] != DBNull.Value))
                {
                    var cell = ci.row["c" + p.ID].ToString();
                    if (p.pTypeId == 12 || p.pTypeId == 19)
                        userIds.AddRange(cell.Split(','));
                    if (p.pTypeId == 13 || p.pTypeId == 20)
                        statusIds.AddRange(cell.Split(',').Select(a => Convert.ToInt32(a)));
                }
            }
            var users = userIds.Count > 0 ? get_users(cache_name, companyId.GetValueOrDefault(), userIds.Distinct().ToList()) : new List<cUser>();
            var stats = statusIds.Count > 0 ? get_status(cache_name, companyId.GetValueOrDefault(), statusIds.Distinct().ToList()) : new List<CooStatusDTO>();
            users = users.Select(u =>
            {
                var net_user = common.DeepClone(u);
                net_user.PassWord = "";
                return net_user;
            }).ToList();

            foreach (var ci in listCooItemRet)
            {
                var JoinSelector = new JoinCategorySelector { ItemSource = ItemSource, CurrentItem = ci };
                var dr = outTable.NewRow();
                foreach (DataColumn dc in ci.row.Table.Columns)
                {
                    if (!own.Any(x => "c" + x.ID == dc.ColumnName))
                        dr[outName(dc.ColumnName)] = ci.row[dc.ColumnName];
                }

                foreach (var p in pats.Where(x => ci.row.Table.Columns.Contains("c" + x.ID)))
                {
                    var PatternFilter = new PatternJoinFilter { JoinSelector = JoinSelector, ItemSource = ItemSource, Pattern = p };
                    var CurrentFilter = new CurrentItemAttachmentFilter { PatternFilter = PatternFilter, JoinSelector = JoinSelector, ItemSource = ItemSource, currentCi = ci };
                    string col = "c" + p.ID;
                    string outCol = "__c" + p.ID;

                    if (p.categoryId != ci.categoryId)
                    {
                        var vj = lvjs.FirstOrDefault(PatternFilter.IsPatternJoinMatch);
                        if (vj == null)
                            continue;
                        CooDataTableList joined;
                        if (PatternFilter.MatchesPatternJoinCategory(vj))
                        {
                            var BaseIdFilter = new BaseIdCategoryMatcher { CurrentFilter = CurrentFilter, PatternFilter = PatternFilter, JoinSelector = JoinSelector, ItemSource = ItemSource, ViewJoin = vj };
                            joined = ItemSource.listCooItemOther.FirstOrDefault(BaseIdFilter.MatchesBaseIdCategory);
                        }
                        else
                        {
                            joined = ItemSource.listCooItemOther.FirstOrDefault(PatternFilter.MatchesItemCategory);
                        }
                        if (joined != null && joined.row.Table.Columns.Contains(col))
                            dr[outCol] = joined.row[col];
                        continue;
                    }

                    if (!jsonTypes.Contains(p.pTypeId))
                        continue;
                    object cellValue = ci.row[col];
                    string cell = cellValue == DBNull.Value ? null : cellValue.ToString();
                    var UserGuidFilter = new UserGuidEqualityFilter { CurrentFilter = CurrentFilter, PatternFilter = PatternFilter, JoinSelector = JoinSelector, ItemSource = ItemSource };
                    switch (p.pTypeId)
                    {
                        case 10:
                            dr[outCol] = "[]";
                            if (cell != null)
                            {
                                var AttFilter = new AttachmentCategoryFilter { UserGuidFilter = UserGuidFilter, CurrentFilter = CurrentFilter, PatternFilter = PatternFilter, JoinSelector = JoinSelector, ItemSource = ItemSource,
                                    attids = cell.Trim(',').Split(',').Select(a => new Guid(a)).ToList() };
                                var atts = listAtt.SelectMany(ItemSource.AttachmentMapsFor, (h, f) => new AttachmentJoin<AttachmentDTO, AttachmentMapDTO> { h = h, f = f })
                                    .Where(AttFilter.MatchesAttachmentCategory).Select(a => a.h).Distinct().ToList();
                                dr[outCol] = JsonConvert.SerializeObject(atts);
                            }
                            break;
                        case 11:
                            dr[outCol] = "{}";
                            if (cell != null)
                            {
                                var att = listAtt.FirstOrDefault(CurrentFilter.MatchesAttachmentForCurrent);
                                if (att != null)
                                    dr[outCol] = JsonConvert.SerializeObject(att);
                            }
                            break;
                        case 12:
                            dr[outCol] = "{}";
                            if (cell != null)
                            {
                                UserGuidFilter.UserGuid = new Guid(cell);
                                var user = users.FirstOrDefault(UserGuidFilter.MatchesUserGuidEquality);
                                if (user != null)
                                    dr[outCol] = JsonConvert.SerializeObject(user);
                            }
                            break;
                        case 19:
                            dr[outCol] = "[]";
                            if (cell != null)
                            {
                                var UserListFilter = new UserIdListMatcher { UserGuidFilter = UserGuidFilter, CurrentFilter = CurrentFilter, PatternFilter = PatternFilter, JoinSelector = JoinSelector, ItemSource = ItemSource,
                                    tids = cell.Split(',').Select(a => new Guid(a)).ToList() };
                                dr[outCol] = JsonConvert.SerializeObject(users.Where(UserListFilter.MatchesUserIdInList2).ToList());
                            }
                            break;
                        case 13:
                        case 20:
                            dr[outCol] = p.pTypeId == 13 ? "{}" : "[]";
                            if (cell != null)
                            {
                                var StatusFilter = new RowIdSetHolder { tids = cell.Split(',').Select(a => Convert.ToInt32(a)).ToList() };
                                var found = stats.Where(StatusFilter.MatchesStatusId).ToList();
                                if (p.pTypeId == 20)
                                    dr[outCol] = JsonConvert.SerializeObject(found);
                                else if (found.Count > 0)
                                    dr[outCol] = JsonConvert.SerializeObject(found[0]);
                            }
                            break;
                    }
                }
                outTable.Rows.Add(dr);
            }
            return outTable;
        }
    }
}
