using System;
using System.Collections.Generic;
using System.Linq;
using CyvaVel.WcfCommon;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.Core;
using CyvaVel.Data;
using CyvaVel.Data.Mapping;

namespace CyvaVel.WcfServer
{
    public partial class CooItemService : BaseService, ICooItemService
    {
        public bool TestSearch(List<SearchCondition> listSC, int categoryId, int pageIndex, int pageSize, List<CooItemPatternDTO> listPatterns, List<CooViewJoinDTO> listviewjoins, int pageId, String eventSource)
        {
            throw new NotImplementedException();
        }

        public String DetailCooItem(int itemId, int pageId, out List<CooItemJoinDTO> outJoins, out Dictionary<int, List<string>> subRelated)
        {
            throw new NotImplementedException();
        }

        public DynamicPage ListCooItem2(List<SearchCondition> listSC, int categoryId, int pageIndex, int pageSize, out Dictionary<string, List<string>> ret2, int pageId, Dictionary<int, List<SearchCondition>> relatedSearchConditions)
        {
            throw new NotImplementedException();
        }

        public bool TestListCooItem(List<SearchCondition> listSC, int categoryId, List<CooItemPatternDTO> listPatterns, List<CooViewJoinDTO> listviewjoins, int pageId, String eventSource)
        {
            throw new NotImplementedException();
        }

        public void UpdateComplexItem(int pageId, ListItemValuePair complexItem, Dictionary<int, int> deletedItems)
        {
            throw new NotImplementedException();
        }

        public CooMessageRWListDTO ListCooMessage(List<LogSearchCondition> listSc, int categoryId, int pageIndex, int pageSize)
        {
            throw new NotImplementedException();
        }

        public bool CreateMSG(CooMessageRWDTO cmsg, List<CooTagAuthListDTO> taglist)
        {
            var m = new CooMessage { itemId = cmsg.itemId, creator = Guser, mContent = cmsg.mContent, createTime = DateTime.Now, updateTime = DateTime.Now, isRoot = true, status = 1, mCount = 0, companyId = companyId, replyUser = cmsg.replyUser, needFeedBack = cmsg.needFeedBack, categoryId = cmsg.categoryId };
            foreach (var tag in taglist ?? new List<CooTagAuthListDTO>())
            {
                m.CooTagAuthLists.Add(new CooTagAuthList { tagAuthId = tag.tagAuthId, companyId = companyId, t = DateTime.Now });
            }
            ctx.CooMessages.Add(m);
            return ctx.SaveChanges() > 0;
        }

        public bool ReplyMessage(CooMessageRWDTO cmsg)
        {
            var root = ctx.CooMessages.FirstOrDefault(x => x.ID == cmsg.parentId && x.companyId == companyId);
            if (root == null) return false;
            ctx.CooMessages.Add(new CooMessage { itemId = root.itemId, creator = Guser, parentId = root.ID, mContent = cmsg.mContent, createTime = DateTime.Now, updateTime = DateTime.Now, isRoot = false, status = 1, companyId = companyId, replyUser = root.creator, categoryId = root.categoryId });
            root.mCount = (root.mCount ?? 0) + 1;
            root.updateTime = DateTime.Now;
            return ctx.SaveChanges() > 0;
        }

        public List<CooMessageRWDTO> SingleMessage(int messageId, bool setRead)
        {
            var list = ctx.CooMessages.Where(x => (x.ID == messageId || x.parentId == messageId) && x.companyId == companyId).OrderBy(x => x.ID).ToList();
            if (setRead)
            {
                var user = Guser;
                foreach (var m in list.Where(x => !ctx.CooMessageOps.Any(o => o.messageId == x.ID && o.mUser == user)).ToList())
                {
                    ctx.CooMessageOps.Add(new CooMessageOp { messageId = m.ID, mUser = user, isRead = true, isReply = false, companyId = companyId });
                }
                ctx.SaveChanges();
            }
            return list.Select(x => { var d = new CooMessageRWDTO(); CompareDiff.CopyClassToDTO(x, d); return d; }).ToList();
        }

        public void Fileback(int messageId)
        {
            throw new NotImplementedException();
        }

        public List<CooLogDTO> GetLogByItemId(int itemId, int cateId)
        {
            int id = MappingId(itemId, cateId);
            return ctx.CooLogs.Where(x => x.itemId == id && x.companyId == companyId).OrderBy(x => x.ID).ToList()
                .Select(x => { var d = new CooLogDTO(); CompareDiff.CopyClassToDTO(x, d); return d; }).ToList();
        }

        public List<CyvaVelFlowLogDTO> GetWorkFlowLogByItemId(int itemId, int cateId)
        {
            int id = MappingId(itemId, cateId);
            return ctx.CyvaVelFlowLogs.Where(x => x.itemId == id && x.companyId == companyId).OrderBy(x => x.ID).ToList()
                .Select(x => { var d = new CyvaVelFlowLogDTO(); CompareDiff.CopyClassToDTO(x, d); return d; }).ToList();
        }

        public int checkData(int cateId, int patternID, String data, List<CooItemPatternDTO> listcip)
        {
            throw new NotImplementedException();
        }

        public bool CheckUnique(String s, CooItemPatternDTO cp, int itemId)
        {
            // s is unique when no other item of the pattern's category holds it in the pattern's tag.
            var stored = "<" + cp.ID + ":" + s.ProtectSpecChar() + "/>";
            return !ctx.CooItems.Any(x => x.categoryId == cp.categoryId && x.companyId == companyId && x.status > 0 && x.indexId != itemId
                && (x.stringSET.Contains(stored) || x.intSET.Contains(stored) || x.floatSET.Contains(stored) || x.datetimeSET.Contains(stored)));
        }
    }
}
