using System;
using System.Collections.Generic;
using System.Linq;
using CyvaVel.WcfServer.ServerCore;
using CyvaVel.Data.Mapping;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfCommon;
using CyvaVel.Data;

namespace CyvaVel.WcfServer
{
    public partial class CooItemService : BaseService, ICooItemService
    {
        /// <summary>
        /// Always returns a new empty list; clist, cateId and companyId are not read.
        /// </summary>
        public List<CooItem> MakeListFromItem(List<ListItemValuePair> clist, int cateId, int companyId)
        {
            List<CooItem> itemList = new List<CooItem>();
            return itemList;
        }

        public int createItem(ListItemValuePair item)
        {
            return 0;
        }
        private bool CheckPageAuth(int pageId)
        {
            // Role match is a case-insensitive substring test of roleId within Grole, so roleId 1
            // also matches a Grole containing "12"; returns false when no auth row has this
            // pageId.
            return SCS.ListCompanyPageAuth(companyId).Any(x => x.pageId == pageId && Grole.ToLower().Contains(x.roleId.ToString().ToLower()));
        }
        /// <summary>
        /// Always returns string.Empty; callers cannot tell success from an error here.
        /// </summary>
        public string bulkCreateItem(List<ListItemValuePair> clist, int cateId, int pageId)
        {
            string errorStr = string.Empty;
            return errorStr;
            
        }
    }
}
