/*
 * Imports records in bulk over WCF. It matches the company by a case-insensitive name, validates
 * the user against that company, converts the main list, then each non-empty related list, and
 * bulk-inserts them. It then writes the main-to-related links into the company's database. Each
 * failure returns early with its own status message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using CyvaVel.Data;
using CyvaVel.WcfCommon;
using CyvaVel.WcfCommon.DTO;
using System.Data.Entity;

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
            WSDLReturnMessage rmsg = new WSDLReturnMessage();
            var rs = ServerCore.SCS.ListCompany().Where(x => x.cname.ToLower() == wmsg.companyName.ToLower()).ToList();
            // This default stays the reply only when the converted main list comes back empty.
            rmsg.msg = "数据为空或溢出";
            if (rs.Count == 0)
            {
                rmsg.msg = "公司名称不符";
                return rmsg;
            }
            // Users are looked up under the key "companyID:username", for example "7:alice" for
            // company 7.
            if (!ServerCore.SCS.ValidateUser(rs[0].ID + ":" + wmsg.username, wmsg.password))
            {
                rmsg.msg = "用户未通过验证";
                return rmsg;
            }
            if (wmsg.mdata.Count == 0)
            {
                rmsg.msg = "条数为0";
                return rmsg;
            }
            int cid = rs[0].ID;
            CooItemService cs = new CooItemService();
            // The first item's category is used for the whole list.
            var main = cs.MakeListFromItem(wmsg.mdata, wmsg.mdata[0].categoryId, cid);
            if (main.Count == 0)
            {
                return rmsg;
            }
            // The main records are inserted before the related ones and the cross-links.
            cs.BulkInsertCooItems(main.ToArray(), false, cid);
            List<CooItemCross> raw = new List<CooItemCross>();
            string server;
            if (wmsg.rdata != null && wmsg.rdata.Count > 0)
            {
                foreach (var sub in wmsg.rdata)
                {
                    // An empty clist is skipped because clist[0] is read just below.
                    if (sub.clist.Count > 0)
                    {
                        CooItemCross csub = new CooItemCross();
                        csub.mainId = sub.mainId;
                        csub.relatedId = sub.relatedId;
                        csub.list = cs.MakeListFromItem(sub.clist, sub.clist[0].categoryId, cid);
                        raw.Add(csub);
                        cs.BulkInsertCooItems(csub.list.ToArray(), false, cid);
                    }
                }
            }
            // The cross-links go to the connection string returned for this company ID.
            server = ServerCore.SCS.databaseString(cid);
            cs.BulkInsertCrossFire(main, raw, server, cid);

            rmsg.msg = "已导入";
            return rmsg;
        }
    }
}
