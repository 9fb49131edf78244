using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using CyvaVel.Core;
using CyvaVel.Data;
using CyvaVel.Data.Mapping;
using CyvaVel.WcfCommon;
using CyvaVel.WcfCommon.DTO;
using MIDALOR.COM.SQLWrap;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CyvaVel.WcfServer
{
    /// <summary>
    /// A pair of values (First, Second), as the item joins are paired in makeStupid2.
    /// </summary>
    public class Pair<A, B>
    {
        public Pair(A first, B second)
        {
            this.First = first;
            this.Second = second;
        }

        public A First { get; set; }
        public B Second { get; set; }
    }

    public partial class CooItemService : BaseService, ICooItemService
    {
        /// <summary>
        /// indexId → CooItem.ID for the given indexIds of a category.
        /// </summary>
        protected Dictionary<int, int> UnMappingDictionaryIds(List<int> indexIds, int? categoryId)
        {
            var itemIds = new Dictionary<int, int>();
            if (indexIds.Count == 0) return itemIds;
            var rows = DataProvider.GetDataTable("select indexId, ID as itemId from [dbo].[CooItem] where companyId=@companyId and categoryId=@categoryId and indexId in (" + indexIds.MakeIds() + ")", dbString(),
                new SqlParameter("@companyId", companyId), new SqlParameter("@categoryId", (object)categoryId ?? DBNull.Value));
            foreach (DataRow row in rows.Rows)
            {
                itemIds[Convert.ToInt32(row["indexId"])] = Convert.ToInt32(row["itemId"]);
            }
            return itemIds;
        }

        protected List<int> MappingIds(List<int> indexIds, int? categoryId)
        {
            var itemIds = UnMappingDictionaryIds(indexIds, categoryId);
            return indexIds.Where(itemIds.ContainsKey).Select(i => itemIds[i]).ToList();
        }

        /// <summary>
        /// The CooItem.ID of an indexId in a category; 0 when there is none.
        /// </summary>
        protected int MappingId(int indexId, int? categoryId)
        {
            var ids = MappingIds(new List<int> { indexId }, categoryId);
            return ids.Count > 0 ? ids[0] : 0;
        }

        /// <summary>
        /// makeStupid2 with the parent ids mapped from the items at hand (ID → indexId).
        /// </summary>
        protected List<dynamic> makeStupid(List<CooItemPatternDTO> listPatterns, List<CooItemDTO> listCooItemRet, List<CooItemDTO> listCooItemOther, List<AttachmentDTO> listAttachments, List<CooItemJoinDTO> listCooItemJoins, List<int> excolumns, Dictionary<int, string> dc)
        {
            var mappingIds = new Dictionary<int, int>();
            foreach (var item in listCooItemRet.Concat(listCooItemOther).Where(x => x.indexId != null))
            {
                mappingIds[item.ID] = item.indexId.Value;
            }
            return makeStupid2(listPatterns, listCooItemRet, listCooItemOther, listAttachments, listCooItemJoins, excolumns, dc, mappingIds).Cast<dynamic>().ToList();
        }

        /// <summary>
        /// A DTO holding the entity's values (members of the same name).
        /// </summary>
        private static T ToDto<T>(object entity) where T : new()
        {
            var dto = new T();
            CompareDiff.CopyClassToDTO(entity, dto);
            return dto;
        }

        /// <summary>
        /// Drops the properties whose value is null from a JSON object.
        /// </summary>
        protected string FilterNull(string json)
        {
            var token = JToken.Parse(json);
            var container = token as JContainer;
            if (container == null) return json;
            foreach (var property in container.Descendants().OfType<JProperty>().Where(x => x.Value.Type == JTokenType.Null).ToList())
            {
                property.Remove();
            }
            return token.ToString(Formatting.None);
        }

        /// <summary>
        /// A "select … as zid" of the items of joinCategoryId linked to the items in @tempItem.
        /// </summary>
        protected string JoinCategoryFilter(int? joinCategoryId, List<SearchCondition> conditions)
        {
            return " select jjf.joinId as zid from [dbo].[CooItemJoin] jjf where jjf.companyId=" + companyId + " and jjf.joinCategoryId=" + Convert.ToInt32(joinCategoryId) + " and jjf.baseId in (select ID from @tempItem) ";
        }

        /// <summary>
        /// Saves the items as the company's, numbered as createItem numbers them; their IDs are
        /// filled in on return.
        /// </summary>
        public void BulkInsertCooItems(CooItem[] items, bool keepIdentity, int cid)
        {
            foreach (var item in items)
            {
                item.companyId = cid;
            }
            Number(items);
            ctx.CooItems.AddRange(items);
            ctx.SaveChanges();
            foreach (var item in items)
            {
                PlaceInTree(item);
            }
            ctx.SaveChanges();
        }

        /// <summary>
        /// Links each related item to the main items whose value of pattern mainId equals the
        /// related item's value of pattern relatedId (CooItemJoin rows both ways, in server's database).
        /// </summary>
        public void BulkInsertCrossFire(List<CooItem> main, List<CooItemCross> raw, string server, int cid)
        {
            foreach (var cross in raw)
            {
                foreach (var related in cross.list)
                {
                    var key = TagValue(related, cross.relatedId);
                    if (key == null) continue;
                    foreach (var mainItem in main.Where(x => TagValue(x, cross.mainId) == key))
                    {
                        DataProvider.ExecuteSql(@"insert into [dbo].[CooItemJoin](baseId, joinId, companyId, baseCategoryId, joinCategoryId, t) values(@m, @r, @cid, @mc, @rc, getdate())
                            insert into [dbo].[CooItemJoin](baseId, joinId, companyId, baseCategoryId, joinCategoryId, t) values(@r, @m, @cid, @rc, @mc, getdate())", server,
                            new SqlParameter("@m", mainItem.ID), new SqlParameter("@r", related.ID), new SqlParameter("@cid", cid),
                            new SqlParameter("@mc", (object)mainItem.categoryId ?? DBNull.Value), new SqlParameter("@rc", (object)related.categoryId ?? DBNull.Value));
                    }
                }
            }
        }

        /// <summary>
        /// The value an item holds for a pattern in its tagged SET columns (&lt;patternId:value/&gt;), or null.
        /// </summary>
        private static string TagValue(CooItem item, int patternId)
        {
            foreach (var set in new[] { item.stringSET, item.intSET, item.floatSET, item.datetimeSET, item.userSET, item.boolSET, item.wikiSET })
            {
                var match = System.Text.RegularExpressions.Regex.Match(set ?? "", "<" + patternId + ":([^>]*)/>");
                if (match.Success) return match.Groups[1].Value.UnProtectSpecChar();
            }
            return null;
        }
    }
}
