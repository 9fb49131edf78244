/*
 * Imports records in bulk over WCF. It matches the company by a case-insensitive name, validates
 * the user against that company, converts the main list, then each non-empty related list, and
 * bulk-inserts them. It then writes the main-to-related links into the company's database. Each
 * failure returns early with its own status message.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using CyvaVel.Data;
using CyvaVel.WcfCommon;

namespace CyvaVel.WcfServer
{
    /// <summary>
    /// The server's host (ServiceManager) gives each call an instance of its own; the method keeps
    /// no per-request state in fields.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = false)]
    public class CooWebService : ICooWebService
    {

        public WSDLReturnMessage testData(WSDLMessage wmsg)
        {
            WSDLReturnMessage reply = new WSDLReturnMessage();
            var companies = ServerCore.SCS.ListCompany().Where(x => x.cname.ToLower() == wmsg.companyName.ToLower()).ToList();
            // This default stays the reply only when the converted main list comes back empty.
            reply.msg = "数据为空或溢出";
            if (companies.Count == 0)
            {
                reply.msg = "公司名称不符";
                return reply;
            }
            // Users are looked up under the key "companyID:username", for example "7:alice" for
            // company 7.
            if (!ServerCore.SCS.ValidateUser(companies[0].ID + ":" + wmsg.username, wmsg.password))
            {
                reply.msg = "用户未通过验证";
                return reply;
            }
            if (wmsg.mdata.Count == 0)
            {
                reply.msg = "条数为0";
                return reply;
            }
            int companyId = companies[0].ID;
            CooItemService itemService = new CooItemService();
            // The first item's category is used for the whole list.
            var main = itemService.MakeListFromItem(wmsg.mdata, wmsg.mdata[0].categoryId, companyId);
            if (main.Count == 0)
            {
                return reply;
            }
            // The main records are inserted before the related ones and the cross-links.
            itemService.BulkInsertCooItems(main.ToArray(), false, companyId);
            List<CooItemCross> raw = new List<CooItemCross>();
            string server;
            if (wmsg.rdata != null && wmsg.rdata.Count > 0)
            {
                foreach (var sub in wmsg.rdata)
                {
                    // An empty clist is skipped because clist[0] is read just below.
                    if (sub.clist.Count > 0)
                    {
                        CooItemCross cross = new CooItemCross();
                        cross.mainId = sub.mainId;
                        cross.relatedId = sub.relatedId;
                        cross.list = itemService.MakeListFromItem(sub.clist, sub.clist[0].categoryId, companyId);
                        raw.Add(cross);
                        itemService.BulkInsertCooItems(cross.list.ToArray(), false, companyId);
                    }
                }
            }
            // The cross-links go to the connection string returned for this company ID.
            server = ServerCore.SCS.databaseString(companyId);
            itemService.BulkInsertCrossFire(main, raw, server, companyId);

            reply.msg = "已导入";
            return reply;
        }
    }
}
