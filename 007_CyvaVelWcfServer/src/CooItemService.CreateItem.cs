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
            foreach (var source in clist)
            {
                var newItem = new CooItem { categoryId = cateId, companyId = companyId, status = 1, depth = 0, t = DateTime.Now, stringSET = "", intSET = "", floatSET = "", datetimeSET = "", userSET = "", boolSET = "", wikiSET = "", attachmentSET = "", tagSET = "", userGroupSET = "", statGroupSET = "" };
                foreach (var pair in source.list ?? new List<ItemValuePair>())
                {
                    if (pair.value == null) continue;
                    string value = pair.value.ToString();
                    string column;
                    if (columns.TryGetValue(pair.patternId, out column))
                    {
                        var property = typeof(CooItem).GetProperty(column);
                        var type = Nullable.GetUnderlyingType(property.PropertyType);
                        property.SetValue(newItem, type == typeof(Guid) ? (object)new Guid(value) : Convert.ChangeType(value, type), null);
                        continue;
                    }
                    string tag = "<" + pair.patternId + ":" + value.ProtectSpecChar() + "/>";
                    switch (pair.ptyeId)
                    {
                        case (int)PageTypeType.boolean: newItem.boolSET += tag; break;
                        case (int)PageTypeType.intt: case (int)PageTypeType.slider: newItem.intSET += tag; break;
                        case (int)PageTypeType.num: newItem.floatSET += tag; break;
                        case (int)PageTypeType.dt: newItem.datetimeSET += tag; break;
                        case (int)PageTypeType.wikiTxt: newItem.wikiSET += tag; break;
                        case (int)PageTypeType.media: case 11: newItem.attachmentSET += tag; break;
                        case (int)PageTypeType.user: newItem.userSET += tag; break;
                        case (int)PageTypeType.select: newItem.workflowId = Convert.ToInt32(value); break;
                        case 15: newItem.status = Convert.ToInt32(value); break;
                        case 16: newItem.indexId = Convert.ToInt32(value); break;
                        case (int)PageTypeType.tag: newItem.tagSET += tag; break;
                        case (int)PageTypeType.parent: newItem.parentId = MappingId(Convert.ToInt32(value), cateId); break;
                        case (int)PageTypeType.dTag: newItem.userGroupSET += tag; break;
                        case (int)PageTypeType.gTag: newItem.statGroupSET += tag; break;
                        case (int)PageTypeType.vip: newItem.isPublic = Convert.ToBoolean(value); break;
                        default: newItem.stringSET += tag; break;
                    }
                }
                itemList.Add(newItem);
            }
            return itemList;
        }

        /// <summary>
        /// Saves a new item of the caller's company (indexId: the next one of the category unless
        /// the values give one); returns its row ID, which item joins hold.
        /// </summary>
        public int createItem(ListItemValuePair item)
        {
            var newItem = MakeListFromItem(new List<ListItemValuePair> { item }, item.categoryId, companyId)[0];
            Number(new[] { newItem });
            ctx.CooItems.Add(newItem);
            ctx.SaveChanges();
            PlaceInTree(newItem);
            ctx.SaveChanges();
            return newItem.ID;
        }

        /// <summary>
        /// Gives the items without an indexId the next ones of their company's category.
        /// </summary>
        private void Number(IEnumerable<CooItem> items)
        {
            foreach (var category in items.Where(x => x.indexId == null).GroupBy(x => new { x.companyId, x.categoryId }))
            {
                var last = ctx.CooItems.Where(x => x.companyId == category.Key.companyId && x.categoryId == category.Key.categoryId).Max(x => x.indexId) ?? 0;
                foreach (var item in category) item.indexId = ++last;
            }
        }

        /// <summary>
        /// A newly saved item is the root of a tree of its own (index 1), or goes below the parent
        /// it was given, as UpdateCooItem places a child with no siblings.
        /// </summary>
        private void PlaceInTree(CooItem item)
        {
            var parent = item.parentId == null ? null : ctx.CooItems.Find(item.parentId);
            item.rootId = parent == null ? item.ID : parent.rootId;
            item.treeIndex = parent == null ? 1 : parent.treeIndex / 2;
            if (parent != null) item.depth = (parent.depth ?? 0) + 1;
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
            if (!CheckPageAuth(pageId))
            {
                return "no page auth";
            }
            foreach (var item in clist)
            {
                item.categoryId = cateId;
                createItem(item);
            }
            return string.Empty;
            
        }
    }
}
