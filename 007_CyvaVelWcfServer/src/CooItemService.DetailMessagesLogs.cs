/*
 * Serves one item's detail as JSON, search dry runs, combined item updates, threaded company
 * messages, item logs and single-value checks. DetailCooItem gathers an item, the joins where it
 * is the base, the joined items still with status above 0 and its attachments, then shapes them
 * with makeStupid and serializes them. Messages form one level of threads: a root has isRoot set
 * and each reply raises the root's mCount. Per-user CooMessageOp rows hold read and reply marks;
 * SingleMessage and Fileback write them and ListCooMessage counts against them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyvaVel.WcfCommon;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.Core;
using CyvaVel.Data;
using CyvaVel.Data.Mapping;
using CyvaVel.WcfServer.ServerCore;
using Newtonsoft.Json;

namespace CyvaVel.WcfServer
{
    public partial class CooItemService : BaseService, ICooItemService
    {
        public bool TestSearch(List<SearchCondition> listSC, int categoryId, int pageIndex, int pageSize, List<CooItemPatternDTO> listPatterns, List<CooViewJoinDTO> listviewjoins, int pageId, String eventSource)
        {
            // Whether the search runs: a page SQL that CheckForValid refuses, or a failing query, says no.
            if (!string.IsNullOrWhiteSpace(eventSource) && !ServerCore.Service.common.CheckForValid(eventSource)) return false;
            try
            {
                Dictionary<string, string> outlist;
                // The page and outlist are discarded; true only means ListCooItem returned without
                // throwing.
                ListCooItem(listSC, categoryId, pageIndex, pageSize, listPatterns, listviewjoins, out outlist, pageId, 0);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public String DetailCooItem(int itemId, int pageId, out List<CooItemJoinDTO> outJoins, out Dictionary<int, List<string>> subRelated)
        {
            // itemId is the item's row ID; its joins and the joined items (per category) come with it.
            var record = ctx.CooItems.First(x => x.ID == itemId && x.companyId == companyId);
            // Only joins where this item is the base are read; joins that point at it from other
            // items are not included.
            var joins = ctx.CooItemJoins.Where(x => x.baseId == record.ID && x.companyId == companyId).ToList()
                .Select(ToDto<CooItemJoinDTO>).ToList();
            var joinIds = joins.Select(x => x.joinId).ToList();
            // Items with status 0, the soft-deleted ones, are left out of the joined set.
            var others = ctx.CooItems.Where(x => joinIds.Contains(x.ID) && x.companyId == companyId && x.status > 0).ToList()
                .Select(ToDto<CooItemDTO>).ToList();
            // The attachments are those of the main item, yet the same list is also passed when
            // shaping each related item below.
            var atts = ctx.Attachments.Where(x => x.itemId == record.ID && x.companyId == companyId).ToList()
                .Select(ToDto<AttachmentDTO>).ToList();
            var main = ToDto<CooItemDTO>(record);
            outJoins = joins;
            subRelated = new Dictionary<int, List<string>>();
            // Joined items with a null categoryId are grouped under key 0.
            foreach (var category in others.GroupBy(x => x.categoryId ?? 0))
            {
                var subPatterns = SCS.ListCompanyCategoryPatterns(companyId, category.Key);
                var subMap = SCS.IndexColumnMapping(companyId, category.Key);
                // Each related item becomes its own JSON string, shaped with an empty list of
                // further related items.
                subRelated[category.Key] = makeStupid(subPatterns, category.ToList(), new List<CooItemDTO>(), atts, joins, subMap.Keys.ToList(), subMap)
                    .Select(x => FilterNull(JsonConvert.SerializeObject((object)x))).ToList();
            }
            var patterns = SCS.ListCompanyCategoryPatterns(companyId, record.categoryId);
            var map = SCS.IndexColumnMapping(companyId, record.categoryId);
            // Only the main item is shaped with the joined items, so the result has one entry.
            var item = makeStupid(patterns, new List<CooItemDTO> { main }, others, atts, joins, map.Keys.ToList(), map);
            return FilterNull(JsonConvert.SerializeObject((object)item[0]));
        }

        public DynamicPage ListCooItem2(List<SearchCondition> listSC, int categoryId, int pageIndex, int pageSize, out Dictionary<string, List<string>> ret2, int pageId, Dictionary<int, List<SearchCondition>> relatedSearchConditions)
        {
            // ListCooItem over the category's allowed patterns and view joins; the conditions on
            // related categories go in as conditions of those categories (otherCategoryId).
            var conditions = new List<SearchCondition>(listSC ?? new List<SearchCondition>());
            // Only the outer list is copied; the related condition objects are the caller's own
            // and are changed in place when otherCategoryId is set.
            foreach (var related in relatedSearchConditions ?? new Dictionary<int, List<SearchCondition>>())
            {
                foreach (var condition in related.Value)
                {
                    condition.otherCategoryId = related.Key;
                    conditions.Add(condition);
                }
            }
            var patterns = SCS.allowedPatterns(SCS.ListCompanyCategoryPatterns(companyId, categoryId), companyId, Guser);
            var joins = SCS.ListViewJoins(companyId).Where(x => x.categoryId == categoryId).ToList();
            Dictionary<string, string> outlist;
            var page = ListCooItem(conditions, categoryId, pageIndex, pageSize, patterns, joins, out outlist, pageId, 0);
            // Dictionary keys are already unique, so each group holds a single value: {"a":"x"}
            // becomes {"a":["x"]}.
            ret2 = outlist.GroupBy(x => x.Key).ToDictionary(x => x.Key, x => x.Select(v => v.Value).ToList());
            return page;
        }

        public bool TestListCooItem(List<SearchCondition> listSC, int categoryId, List<CooItemPatternDTO> listPatterns, List<CooViewJoinDTO> listviewjoins, int pageId, String eventSource)
        {
            // A dry run always asks for the first page of 6 rows.
            return TestSearch(listSC, categoryId, 1, 6, listPatterns, listviewjoins, pageId, eventSource);
        }

        public void UpdateComplexItem(int pageId, ListItemValuePair complexItem, Dictionary<int, int> deletedItems)
        {
            // The main item, then its related items (new ones are created), then the deleted ones
            // (item → category).
            UpdateCooItem(complexItem, pageId);
            // Unlike updateCreateItem, a related item created here gets no CooItemJoin row linking
            // it to the main item.
            foreach (var related in complexItem.relatedList ?? new List<ListItemValuePair>())
            {
                if (related.itemId > 0) UpdateCooItem(related, pageId);
                else createItem(related);
            }
            foreach (var deleted in deletedItems ?? new Dictionary<int, int>())
            {
                // Each key is the indexId and each value the category passed to DeleteItemByID,
                // which deletes the item and its joins outright, or does nothing when the caller's
                // roles are not allowed.
                DeleteItemByID(deleted.Key, deleted.Value);
            }
        }

        public CooMessageRWListDTO ListCooMessage(List<LogSearchCondition> listSc, int categoryId, int pageIndex, int pageSize)
        {
            // The company's root messages of the category (all categories when categoryId is 0),
            // newest first, filtered by the conditions (pname names a message member: 1 =, 6 contains).
            var user = Guser;
            // All matching messages are loaded into memory, and the conditions below filter that
            // list.
            var all = ctx.CooMessages.Where(x => x.companyId == companyId && x.isRoot == true && (categoryId <= 0 || x.categoryId == categoryId)).OrderByDescending(x => x.ID).ToList();
            foreach (var condition in listSc ?? new List<LogSearchCondition>())
            {
                // A pname that names no member of CooMessage, or a null val1, skips the condition;
                // any operation other than 6 is an exact text match.
                var prop = typeof(CooMessage).GetProperty(condition.pname ?? "");
                if (prop == null || condition.val1 == null) continue;
                var wanted = condition.val1.ToString();
                all = all.Where(x => { var value = prop.GetValue(x, null); return value != null && (condition.operation == 6 ? value.ToString().Contains(wanted) : value.ToString() == wanted); }).ToList();
            }
            var ids = all.Select(x => x.ID).ToList();
            // Only the current user's op rows count, so read and reply state is per user.
            var ops = ctx.CooMessageOps.Where(o => o.mUser == user && ids.Contains(o.messageId.Value)).ToList();
            // A pageIndex below 1 is treated as 1; pageIndex 3 with pageSize 10 skips 20 messages
            // and takes the next 10.
            if (pageIndex < 1) pageIndex = 1;
            return new CooMessageRWListDTO
            {
                itemCount = all.Count,
                unreadCount = all.Count(x => !ops.Any(o => o.messageId == x.ID && o.isRead == true)),
                feedbackCount = all.Count(x => x.needFeedBack > 0 && !ops.Any(o => o.messageId == x.ID && o.isReply == true)),
                listItems = all.Skip((pageIndex - 1) * pageSize).Take(pageSize).Select(ToDto<CooMessageRWDTO>).ToList()
            };
        }

        public bool CreateMSG(CooMessageRWDTO cmsg, List<CooTagAuthListDTO> taglist)
        {
            var message = new CooMessage { itemId = cmsg.itemId, creator = Guser, mContent = cmsg.mContent, createTime = DateTime.Now, updateTime = DateTime.Now, isRoot = true, status = 1, mCount = 0, companyId = companyId, replyUser = cmsg.replyUser, needFeedBack = cmsg.needFeedBack, categoryId = cmsg.categoryId };
            foreach (var tag in taglist ?? new List<CooTagAuthListDTO>())
            {
                // Tag links are added through the message's collection, so they are saved by the
                // same SaveChanges as the message.
                message.CooTagAuthLists.Add(new CooTagAuthList { tagAuthId = tag.tagAuthId, companyId = companyId, t = DateTime.Now });
            }
            ctx.CooMessages.Add(message);
            return ctx.SaveChanges() > 0;
        }

        public bool ReplyMessage(CooMessageRWDTO cmsg)
        {
            // Returns false when parentId names no message of the caller's company.
            var root = ctx.CooMessages.FirstOrDefault(x => x.ID == cmsg.parentId && x.companyId == companyId);
            if (root == null) return false;
            // The reply takes the root's item and category, and is addressed to the root's
            // creator.
            ctx.CooMessages.Add(new CooMessage { itemId = root.itemId, creator = Guser, parentId = root.ID, mContent = cmsg.mContent, createTime = DateTime.Now, updateTime = DateTime.Now, isRoot = false, status = 1, companyId = companyId, replyUser = root.creator, categoryId = root.categoryId });
            // A null count is taken as 0, so the first reply sets mCount to 1.
            root.mCount = (root.mCount ?? 0) + 1;
            root.updateTime = DateTime.Now;
            return ctx.SaveChanges() > 0;
        }

        public List<CooMessageRWDTO> SingleMessage(int messageId, bool setRead)
        {
            // Returns the message and its direct replies, oldest first by ID.
            var messages = ctx.CooMessages.Where(x => (x.ID == messageId || x.parentId == messageId) && x.companyId == companyId).OrderBy(x => x.ID).ToList();
            if (setRead)
            {
                var user = Guser;
                var ids = messages.Select(x => (int?)x.ID).ToList();
                var seen = ctx.CooMessageOps.Where(o => o.mUser == user && ids.Contains(o.messageId)).Select(o => o.messageId).ToList();
                // Only messages without an op row for this user get a new read mark; existing rows
                // are left as they are, even when isRead is false.
                foreach (var message in messages.Where(x => !seen.Contains(x.ID)))
                {
                    ctx.CooMessageOps.Add(new CooMessageOp { messageId = message.ID, mUser = user, isRead = true, isReply = false, companyId = companyId });
                }
                ctx.SaveChanges();
            }
            return messages.Select(ToDto<CooMessageRWDTO>).ToList();
        }

        public void Fileback(int messageId)
        {
            // The caller answers a message that asks for feedback.
            var user = Guser;
            // At most one op row per message and user is expected here; the first is reused, and
            // otherwise one is created.
            var op = ctx.CooMessageOps.FirstOrDefault(o => o.messageId == messageId && o.mUser == user);
            if (op == null)
            {
                op = new CooMessageOp { messageId = messageId, mUser = user, companyId = companyId };
                ctx.CooMessageOps.Add(op);
            }
            op.isRead = true;
            op.isReply = true;
            ctx.SaveChanges();
        }

        public List<CooLogDTO> GetLogByItemId(int itemId, int cateId)
        {
            // The incoming itemId goes through MappingId with cateId before it is matched against
            // the log's itemId.
            int id = MappingId(itemId, cateId);
            return ctx.CooLogs.Where(x => x.itemId == id && x.companyId == companyId).OrderBy(x => x.ID).ToList()
                .Select(ToDto<CooLogDTO>).ToList();
        }

        public List<CyvaVelFlowLogDTO> GetWorkFlowLogByItemId(int itemId, int cateId)
        {
            int id = MappingId(itemId, cateId);
            return ctx.CyvaVelFlowLogs.Where(x => x.itemId == id && x.companyId == companyId).OrderBy(x => x.ID).ToList()
                .Select(ToDto<CyvaVelFlowLogDTO>).ToList();
        }

        public int checkData(int cateId, int patternID, String data, List<CooItemPatternDTO> listcip)
        {
            // 0: accepted; 1: the value fails the pattern's validator; 2: a unique pattern already holds it.
            var pattern = (listcip ?? new List<CooItemPatternDTO>()).Find(x => x.ID == patternID) ?? SCS.ListCompanyCategoryPatterns(companyId, cateId).Find(x => x.ID == patternID);
            // A pattern found neither in listcip nor in the company's patterns for cateId is
            // accepted.
            if (pattern == null) return 0;
            // A validator of two characters or fewer is ignored; null data is matched as an empty
            // string.
            if (!string.IsNullOrWhiteSpace(pattern.validator) && pattern.validator.Length > 2 && !System.Text.RegularExpressions.Regex.IsMatch(data ?? "", pattern.validator)) return 1;
            // Passing 0 as itemId means no existing item is excluded from the uniqueness check.
            if (pattern.isUnique == true && !CheckUnique(data, pattern, 0)) return 2;
            return 0;
        }

        public bool CheckUnique(String s, CooItemPatternDTO cp, int itemId)
        {
            // s is unique when no other item of the pattern's category holds it in the pattern's tag.
            var stored = "<" + cp.ID + ":" + s.ProtectSpecChar() + "/>";
            // The tag is built the same way MakeListFromItem writes SET columns, so pattern 12
            // with value v is searched as "<12:" plus the escaped v plus "/>". Only the string,
            // int, float and datetime SET columns are searched, and items with status 0 or the
            // given indexId are skipped.
            return !ctx.CooItems.Any(x => x.categoryId == cp.categoryId && x.companyId == companyId && x.status > 0 && x.indexId != itemId
                && (x.stringSET.Contains(stored) || x.intSET.Contains(stored) || x.floatSET.Contains(stored) || x.datetimeSET.Contains(stored)));
        }
    }
}
