using System;
using System.Collections.Generic;
using System.Linq;
using CyvaVel.WcfCommon;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.Data;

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
            throw new NotImplementedException();
        }

        public bool ReplyMessage(CooMessageRWDTO cmsg)
        {
            throw new NotImplementedException();
        }

        public List<CooMessageRWDTO> SingleMessage(int messageId, bool setRead)
        {
            throw new NotImplementedException();
        }

        public void Fileback(int messageId)
        {
            throw new NotImplementedException();
        }

        public List<CooLogDTO> GetLogByItemId(int itemId, int cateId)
        {
            throw new NotImplementedException();
        }

        public List<CyvaVelFlowLogDTO> GetWorkFlowLogByItemId(int itemId, int cateId)
        {
            throw new NotImplementedException();
        }

        public int checkData(int cateId, int patternID, String data, List<CooItemPatternDTO> listcip)
        {
            throw new NotImplementedException();
        }

        public bool CheckUnique(String s, CooItemPatternDTO cp, int itemId)
        {
            throw new NotImplementedException();
        }
    }
}
