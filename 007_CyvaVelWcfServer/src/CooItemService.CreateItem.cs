using System;
using System.Collections.Generic;
using System.Linq;
using CyvaVel.WcfServer.ServerCore;
using CyvaVel.Data.Mapping;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfCommon;
using CyvaVel.Core;

namespace CyvaVel.WcfServer
{
    public partial class CooItemService : BaseService, ICooItemService
    {
        /// <summary>
        /// Builds unsaved items of category cateId: each value goes to its pattern's fixed column
        /// (the company's IndexColumnMapping) or as a &lt;patternId:value/&gt; tag into the SET column
        /// of its field type.
        /// </summary>
        public List<CooItem> MakeListFromItem(List<ListItemValuePair> clist, int cateId, int companyId)
        {
            List<CooItem> itemList = new List<CooItem>();
            var columns = companyId > 0 ? SCS.IndexColumnMapping(companyId, cateId) : new Dictionary<int, string>();
            foreach (var lvp in clist)
            {
                var ci = new CooItem { categoryId = cateId, companyId = companyId, status = 1, depth = 0, t = DateTime.Now, stringSET = "", intSET = "", floatSET = "", datetimeSET = "", userSET = "", boolSET = "", wikiSET = "", attachmentSET = "", tagSET = "", userGroupSET = "", statGroupSET = "" };
                foreach (var v in lvp.list ?? new List<ItemValuePair>())
                {
                    if (v.value == null) continue;
                    string s = v.value.ToString();
                    string col;
                    if (columns.TryGetValue(v.patternId, out col))
                    {
                        var p = typeof(CooItem).GetProperty(col);
                        var t = Nullable.GetUnderlyingType(p.PropertyType);
                        p.SetValue(ci, t == typeof(Guid) ? (object)new Guid(s) : Convert.ChangeType(s, t), null);
                        continue;
                    }
                    string tag = "<" + v.patternId + ":" + s.ProtectSpecChar() + "/>";
                    switch (v.ptyeId)
                    {
                        case (int)PageTypeType.boolean: ci.boolSET += tag; break;
                        case (int)PageTypeType.intt: case (int)PageTypeType.slider: ci.intSET += tag; break;
                        case (int)PageTypeType.num: ci.floatSET += tag; break;
                        case (int)PageTypeType.dt: ci.datetimeSET += tag; break;
                        case (int)PageTypeType.wikiTxt: ci.wikiSET += tag; break;
                        case (int)PageTypeType.media: case 11: ci.attachmentSET += tag; break;
                        case (int)PageTypeType.user: ci.userSET += tag; break;
                        case (int)PageTypeType.select: ci.workflowId = Convert.ToInt32(s); break;
                        case 15: ci.status = Convert.ToInt32(s); break;
                        case 16: ci.indexId = Convert.ToInt32(s); break;
                        case (int)PageTypeType.tag: ci.tagSET += tag; break;
                        case (int)PageTypeType.parent: ci.parentId = MappingId(Convert.ToInt32(s), cateId); break;
                        case (int)PageTypeType.dTag: ci.userGroupSET += tag; break;
                        case (int)PageTypeType.gTag: ci.statGroupSET += tag; break;
                        case (int)PageTypeType.vip: ci.isPublic = Convert.ToBoolean(s); break;
                        default: ci.stringSET += tag; break;
                    }
                }
                itemList.Add(ci);
            }
            return itemList;
        }

        /// <summary>
        /// Saves a new item of the caller's company (indexId: the next one of the category unless
        /// the values give one); returns its row ID, which item joins hold.
        /// </summary>
        public int createItem(ListItemValuePair item)
        {
            var ci = MakeListFromItem(new List<ListItemValuePair> { item }, item.categoryId, companyId)[0];
            Number(new[] { ci });
            ctx.CooItems.Add(ci);
            ctx.SaveChanges();
            PlaceInTree(ci);
            ctx.SaveChanges();
            return ci.ID;
        }

        /// <summary>
        /// Gives the items without an indexId the next ones of their company's category.
        /// </summary>
        private void Number(IEnumerable<CooItem> items)
        {
            foreach (var g in items.Where(x => x.indexId == null).GroupBy(x => new { x.companyId, x.categoryId }))
            {
                var last = ctx.CooItems.Where(x => x.companyId == g.Key.companyId && x.categoryId == g.Key.categoryId).Max(x => x.indexId) ?? 0;
                foreach (var ci in g) ci.indexId = ++last;
            }
        }

        /// <summary>
        /// A newly saved item is the root of a tree of its own (index 1), or goes below the parent
        /// it was given, as UpdateCooItem places a child with no siblings.
        /// </summary>
        private void PlaceInTree(CooItem ci)
        {
            var parent = ci.parentId == null ? null : ctx.CooItems.Find(ci.parentId);
            ci.rootId = parent == null ? ci.ID : parent.rootId;
            ci.treeIndex = parent == null ? 1 : parent.treeIndex / 2;
            if (parent != null) ci.depth = (parent.depth ?? 0) + 1;
        }
        private bool CheckPageAuth(int pageId)
        {
            // Role match is a case-insensitive comparison of roleId with each of the ids in Grole;
            // returns false when no auth row has this pageId.
            return SCS.ListCompanyPageAuth(companyId).Any(x => x.pageId == pageId && Grole.ToLower().Split(',').Contains(x.roleId.ToString().ToLower()));
        }
        /// <summary>
        /// Creates the items in category cateId; returns string.Empty, or why nothing was created.
        /// </summary>
        public string bulkCreateItem(List<ListItemValuePair> clist, int cateId, int pageId)
        {
            string errorStr = string.Empty;
            if (!CheckPageAuth(pageId))
            {
                return "no page auth";
            }
            foreach (var item in clist)
            {
                item.categoryId = cateId;
                createItem(item);
            }
            return errorStr;
            
        }
    }
}
