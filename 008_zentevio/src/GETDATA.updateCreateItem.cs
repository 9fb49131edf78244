using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Wordprocessing;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Text.RegularExpressions;

namespace zentevio
{
    using DocumentFormat.OpenXml.Packaging;
    using Newtonsoft.Json;
    using System.Data.SqlClient;
    using MIDALOR.COM.SQLWrap;
    public partial class GETDATA : ZENTEVIOBase
    {
            public int updateCreateItem(List<CyvaVel.WcfCommon.DTO.ListItemValuePair> list, GETDATA gd)
            {
                List<CyvaVel.WcfCommon.DTO.CooViewJoinDTO> viewJoins = gd.viewJoins;
                string Ids = string.Empty;
                List<CyvaVel.WcfCommon.DTO.CooItemPatternDTO> pats = gd.pats;
                int nn = 0;
                List<KeyValuePair<CyvaVel.WcfCommon.DTO.ListItemValuePair, List<CyvaVel.WcfCommon.DTO.CooItemPatternDTO>>> list2 = new List<KeyValuePair<CyvaVel.WcfCommon.DTO.ListItemValuePair, List<CyvaVel.WcfCommon.DTO.CooItemPatternDTO>>>();
                List<KeyValuePair<string, CyvaVel.WcfCommon.DTO.ListItemValuePair>> klist = new List<KeyValuePair<string, CyvaVel.WcfCommon.DTO.ListItemValuePair>>();

                en<string, CyvaVel.WcfCommon.DTO.ListItemValuePair, System.Data.DataTable>[] l = new en<string, CyvaVel.WcfCommon.DTO.ListItemValuePair, DataTable>[] {
                     new en<string,CyvaVel.WcfCommon.DTO.ListItemValuePair, DataTable>("0",new  CyvaVel.WcfCommon.DTO.ListItemValuePair(),new DataTable())
                };
                List<en<string, CyvaVel.WcfCommon.DTO.ListItemValuePair, DataTable>> logs = l.Where(x => x.types != "0").ToList();
                try
                {
                    foreach (var jsnTemplate in list)
                    {
                        jsnTemplate.list = jsnTemplate.list.Where(x => x.ptyeId != (int)PropertyType.Id).ToList();
                        List<CyvaVel.WcfCommon.DTO.CooItemPatternDTO> aspakitem = pats.Where(x => x.parentblook).ToList();

                        jsnTemplate.server_identity = wrapItemIdentity(jsnTemplate, gd);

                        if (jsnTemplate.itemId == 0)
                        {
                            //这是创建的
                            CyvaVel.WcfCommon.DTO.IdWrap item = createItem(jsnTemplate, gd);
                            jsnTemplate.itemId = item.ID;
                            klist.Add(new KeyValuePair<string, CyvaVel.WcfCommon.DTO.ListItemValuePair>("1,3,5", jsnTemplate));
                            logs.Add(new en<string, CyvaVel.WcfCommon.DTO.ListItemValuePair, DataTable>("1,3,5", jsnTemplate, new DataTable()));
                            nn = item.ID;

                            if (jsnTemplate.relatedList != null && jsnTemplate.relatedList.Count > 0)
                            {
                                List<KeyValuePair<int, int>> others = new List<KeyValuePair<int, int>>();
                                List<CyvaVel.WcfCommon.DTO.ListItemValuePair> others0 = new List<CyvaVel.WcfCommon.DTO.ListItemValuePair>();
                                foreach (var inner in jsnTemplate.relatedList)
                                {
                                    var injaoQIANG = viewJoins.Where(x => x.viewId == inner.categoryId).ToList();
                                    if (injaoQIANG.Count > 0)
                                    {
                                        CyvaVel.WcfCommon.DTO.ItemValuePair vN = new CyvaVel.WcfCommon.DTO.ItemValuePair();
                                        vN.ptyeId = 23;
                                        vN.patternId = injaoQIANG[0].baseId.Value;
                                        vN.value = item.SERVER_IDENTITY;
                                        inner.list = inner.list.Where(p => p.ptyeId != 23).ToList();
                                        inner.list.Add(vN);
                                    }

                                    CyvaVel.WcfCommon.DTO.IdWrap idWrap = wrapId(new CyvaVel.WcfCommon.DTO.IdWrap(inner.itemId, inner.server_identity ?? Guid.Empty), inner.categoryId, gd);
                                    if (inner.itemId == 0) {

                                        idWrap = createItem(inner, gd);
                                        inner.itemId = idWrap.ID;

                                        klist.Add(new KeyValuePair<string, CyvaVel.WcfCommon.DTO.ListItemValuePair>("1,3,5", inner));
                                        logs.Add(new en<string, CyvaVel.WcfCommon.DTO.ListItemValuePair, DataTable>("1,3,5", inner, new DataTable()));
                                    }
                                    else if (inner.itemId > 0) {

                                        DataTable row = getRow(inner.categoryId, inner.itemId, gd);
                                        logs.Add(new en<string, CyvaVel.WcfCommon.DTO.ListItemValuePair, DataTable>("2,3,5", inner, row));

                                        UpdateCooItem(inner, gd);
                                        klist.Add(new KeyValuePair<string, CyvaVel.WcfCommon.DTO.ListItemValuePair>("2,3,5", inner));
                                    }
                                    else
                                    {
                                        others.Add(new KeyValuePair<int, int>(inner.categoryId, -inner.itemId));
                                        others0.Add(inner);
                                    }

                                    if (inner.relatedList != null)
                                    {
                                        List<KeyValuePair<int, int>> others4 = new List<KeyValuePair<int, int>>();
                                        List<CyvaVel.WcfCommon.DTO.ListItemValuePair> others5 = new List<CyvaVel.WcfCommon.DTO.ListItemValuePair>();
                                        foreach (var inner001 in inner.relatedList)
                                        {
                                            var joinV02 = viewJoins.Where(x => x.productId == inner001.categoryId).ToList();
                                            if (joinV02.Count > 0)
                                            {
                                                CyvaVel.WcfCommon.DTO.ItemValuePair vN = new CyvaVel.WcfCommon.DTO.ItemValuePair();
                                                vN.ptyeId = 23;
                                                vN.patternId = joinV02[0].baseId.Value;
                                                vN.value = idWrap.SERVER_IDENTITY;
                                                inner001.list = inner001.list.Where(p => p.ptyeId != 23).ToList();
                                                inner001.list.Add(vN);
                                            }
                                            var joinV24 = viewJoins.Where(x => x.viewId == inner001.categoryId).ToList();
                                            if (joinV24.Count > 0)
                                            {
                                                CyvaVel.WcfCommon.DTO.ItemValuePair vN = new CyvaVel.WcfCommon.DTO.ItemValuePair();
                                                vN.ptyeId = 23;
                                                vN.patternId = joinV24[0].baseId.Value;
                                                vN.value = item.SERVER_IDENTITY;
                                                inner001.list = inner001.list.Where(p => p.ptyeId != 23).ToList();
                                                inner001.list.Add(vN);
                                            }
                                            CyvaVel.WcfCommon.DTO.IdWrap idWrap0 = wrapId(new CyvaVel.WcfCommon.DTO.IdWrap(inner001.itemId, inner001.server_identity ?? Guid.Empty), inner001.categoryId, gd);
                                            if (idWrap0.ID == 0) {
                                                idWrap0 = createItem(inner001, gd);
                                                inner001.itemId = idWrap0.ID;
                                                klist.Add(new KeyValuePair<string, CyvaVel.WcfCommon.DTO.ListItemValuePair>("1,3,5", inner001));
                                                logs.Add(new en<string, CyvaVel.WcfCommon.DTO.ListItemValuePair, DataTable>("1,3,5", inner001, new DataTable()));
                                            }
                                            else if (inner001.itemId > 0) {
                                                DataTable row0 = getRow(inner001.categoryId, inner001.itemId, gd);
                                                logs.Add(new en<string, CyvaVel.WcfCommon.DTO.ListItemValuePair, DataTable>("2,3,5", inner001, row0));

                                                UpdateCooItem(inner001, gd);
                                                klist.Add(new KeyValuePair<string, CyvaVel.WcfCommon.DTO.ListItemValuePair>("2,3,5", inner001));
                                            }
                                            else
                                            {
                                                others4.Add(new KeyValuePair<int, int>(inner001.categoryId, -inner001.itemId));
                                                others5.Add(inner001);
                                            }
                                        }
                                        if (others4.Count > 0)
                                        {
                                            string str200 = "";
                                            foreach (var item22 in others4)
                                            {
                                                str200 += string.Format(@"
                                            select * from [dbo].[CyvaVel_{0}]   where ID in ({1}) 
                                            update   [dbo].[CyvaVel_{0}] set [status]=0   where ID in ({1}) ", item22.Key, item22.Value);
                                            }
                                            DataSet dst = DataProvider.GetDataSet(str200, gd.getConfig("db_conn"));
                                            for (int i = 0; i < others5.Count; i++)
                                            {
                                                klist.Add(new KeyValuePair<string, CyvaVel.WcfCommon.DTO.ListItemValuePair>("4,5", others5[i]));
                                                logs.Add(new en<string, CyvaVel.WcfCommon.DTO.ListItemValuePair, DataTable>("4,5", others5[i], dst.Tables[i]));
                                            }
                                        }
                                    }
                                }
                                if (others.Count > 0)
                                {
                                    string str30 = string.Empty;
                                    foreach (var item2 in others)
                                    {
                                        str30 += string.Format(@"
                                     select * from  [dbo].[CyvaVel_{0}]    where ID in ({1})    
                                     update [dbo].[CyvaVel_{0}] set [status]=0   where ID in ({1})", item2.Key, item2.Value);
                                    }
                                    DataSet dt = DataProvider.GetDataSet(str30, gd.getConfig("db_conn"));
                                    for (int i = 0; i < others0.Count; i++)
                                    {
                                        klist.Add(new KeyValuePair<string, CyvaVel.WcfCommon.DTO.ListItemValuePair>("4,5", others0[i]));
                                        logs.Add(new en<string, CyvaVel.WcfCommon.DTO.ListItemValuePair, DataTable>("4,5", others0[i], dt.Tables[i]));
                                    }
                                }
                            }
                        }
                        else if (jsnTemplate.itemId > 0)
                        {
                            //这是修改的
                            nn = jsnTemplate.itemId;
                            System.Data.DataTable row = getRow(jsnTemplate.categoryId, jsnTemplate.itemId, gd);
                            logs.Add(new en<string, CyvaVel.WcfCommon.DTO.ListItemValuePair, DataTable>("2,3,5", jsnTemplate, row));
                            UpdateCooItem(jsnTemplate, gd);
                            klist.Add(new KeyValuePair<string, CyvaVel.WcfCommon.DTO.ListItemValuePair>("2,3,5", jsnTemplate));

                            if (jsnTemplate.relatedList != null && jsnTemplate.relatedList.Count > 0)
                            {
                                List<KeyValuePair<int, int>> others1 = new List<KeyValuePair<int, int>>();
                                List<CyvaVel.WcfCommon.DTO.ListItemValuePair> others6 = new List<CyvaVel.WcfCommon.DTO.ListItemValuePair>();
                                foreach (var inner in jsnTemplate.relatedList)
                                {
                                    var ff = viewJoins.Where(x => x.viewId == inner.categoryId).ToList();
                                    if (ff.Count > 0)
                                    {
                                        CyvaVel.WcfCommon.DTO.ItemValuePair vN = new CyvaVel.WcfCommon.DTO.ItemValuePair();
                                        vN.ptyeId = 23;
                                        vN.patternId = ff[0].baseId.Value;
                                        vN.value = jsnTemplate.server_identity;
                                        inner.list = inner.list.Where(p => p.ptyeId != 23).ToList();
                                        inner.list.Add(vN);
                                    }
                                    CyvaVel.WcfCommon.DTO.IdWrap idWrap1 = wrapId(new CyvaVel.WcfCommon.DTO.IdWrap(inner.itemId, inner.server_identity ?? Guid.Empty), inner.categoryId, gd);
                                    if (inner.itemId == 0)
                                    {

                                        idWrap1 = createItem(inner, gd);
                                        inner.itemId = idWrap1.ID;

                                        klist.Add(new KeyValuePair<string, CyvaVel.WcfCommon.DTO.ListItemValuePair>("1,3,5", inner));
                                        logs.Add(new en<string, CyvaVel.WcfCommon.DTO.ListItemValuePair, DataTable>("1,3,5", inner, new DataTable()));
                                    }
                                    else if (inner.itemId > 0) {

                                        System.Data.DataTable row2 = getRow(inner.categoryId, inner.itemId, gd);
                                        logs.Add(new en<string, CyvaVel.WcfCommon.DTO.ListItemValuePair, DataTable>("2,3,5", inner, row2));

                                        UpdateCooItem(inner, gd);
                                        klist.Add(new KeyValuePair<string, CyvaVel.WcfCommon.DTO.ListItemValuePair>("2,3,5", inner));
                                    }
                                    else
                                    {
                                        others1.Add(new KeyValuePair<int, int>(inner.categoryId, -inner.itemId));
                                        others6.Add(inner);
                                    }
                                    if (inner.relatedList != null)
                                    {
                                        List<KeyValuePair<int, int>> others3 = new List<KeyValuePair<int, int>>();
                                        List<CyvaVel.WcfCommon.DTO.ListItemValuePair> others7 = new List<CyvaVel.WcfCommon.DTO.ListItemValuePair>();
                                        foreach (var inner01 in inner.relatedList)
                                        {
                                            var jjj = viewJoins.Where(x => x.productId == inner01.categoryId).ToList();
                                            if (jjj.Count > 0)
                                            {
                                                CyvaVel.WcfCommon.DTO.ItemValuePair vN = new CyvaVel.WcfCommon.DTO.ItemValuePair();
                                                vN.ptyeId = 23;
                                                vN.patternId = jjj[0].baseId.Value;
                                                vN.value = idWrap1.SERVER_IDENTITY;
                                                inner01.list = inner01.list.Where(p => p.ptyeId != 23).ToList();
                                                inner01.list.Add(vN);
                                            }
                                            var f333 = viewJoins.Where(x => x.viewId == inner01.categoryId).ToList();
                                            if (f333.Count > 0)
                                            {
                                                CyvaVel.WcfCommon.DTO.ItemValuePair vN = new CyvaVel.WcfCommon.DTO.ItemValuePair();
                                                vN.ptyeId = 23;
                                                vN.patternId = f333[0].baseId.Value;
                                                vN.value = jsnTemplate.server_identity;
                                                inner01.list = inner01.list.Where(p => p.ptyeId != 23).ToList();
                                                inner01.list.Add(vN);
                                            }
                                            CyvaVel.WcfCommon.DTO.IdWrap idWrap2 = wrapId(new CyvaVel.WcfCommon.DTO.IdWrap(inner01.itemId, inner01.server_identity ?? Guid.Empty), inner01.categoryId, gd);
                                            if (idWrap2.ID == 0) {
                                                idWrap2 = createItem(inner01, gd);
                                                inner01.itemId = idWrap2.ID;
                                                klist.Add(new KeyValuePair<string, CyvaVel.WcfCommon.DTO.ListItemValuePair>("1,3,5", inner01));
                                                logs.Add(new en<string, CyvaVel.WcfCommon.DTO.ListItemValuePair, DataTable>("1,3,5", inner01, new DataTable()));
                                            }
                                            else if (inner01.itemId > 0) {
                                                DataTable row3 = getRow(inner01.categoryId, inner01.itemId, gd);
                                                logs.Add(new en<string, CyvaVel.WcfCommon.DTO.ListItemValuePair, DataTable>("2,3,5", inner01, row3));

                                                UpdateCooItem(inner01, gd);
                                                klist.Add(new KeyValuePair<string, CyvaVel.WcfCommon.DTO.ListItemValuePair>("2,3,5", inner01));
                                            }
                                            else
                                            {
                                                others3.Add(new KeyValuePair<int, int>(inner01.categoryId, -inner01.itemId));
                                                others7.Add(inner01);
                                            }
                                        }
                                        if (others3.Count > 0)
                                        {
                                            string str300 = "";
                                            foreach (var item221 in others3)
                                            {
                                                str300 += string.Format(@" 
                                            select *  from  [dbo].[CyvaVel_{0}]    where ID in ({1}) 
                                            update  [dbo].[CyvaVel_{0}] set [status]=0   where ID in ({1}) ", item221.Key, item221.Value);
                                            }
                                            DataSet dst = DataProvider.GetDataSet(str300, gd.getConfig("db_conn"));
                                            for (int i = 0; i < others7.Count; i++)
                                            {
                                                klist.Add(new KeyValuePair<string, CyvaVel.WcfCommon.DTO.ListItemValuePair>("4,5", others7[i]));
                                                logs.Add(new en<string, CyvaVel.WcfCommon.DTO.ListItemValuePair, DataTable>("4,5", others7[i], dst.Tables[i]));
                                            }
                                        }
                                    }
                                }
                                if (others1.Count > 0)
                                {
                                    string str3060 = "";
                                    foreach (var item2 in others1)
                                    {
                                        str3060 += string.Format(@" 
                                         select  *  from  [dbo].[CyvaVel_{0}]    where ID in ({1})  
                                         update [dbo].[CyvaVel_{0}] set [status]=0   where ID in ({1}) ", item2.Key, item2.Value);
                                    }
                                    DataSet dt = DataProvider.GetDataSet(str3060, gd.getConfig("db_conn"));
                                    for (int i = 0; i < others6.Count; i++)
                                    {
                                        klist.Add(new KeyValuePair<string, CyvaVel.WcfCommon.DTO.ListItemValuePair>("4,5", others6[i]));
                                        logs.Add(new en<string, CyvaVel.WcfCommon.DTO.ListItemValuePair, DataTable>("4,5", others6[i], dt.Tables[i]));
                                    }
                                }
                            }
                        }
                        else if (jsnTemplate.itemId < 0)
                        {
                            list2.Add(new KeyValuePair<CyvaVel.WcfCommon.DTO.ListItemValuePair, List<CyvaVel.WcfCommon.DTO.CooItemPatternDTO>>(jsnTemplate, aspakitem));
                            nn = -jsnTemplate.itemId;
                            Ids = Ids + "," + Regex.Replace((jsnTemplate.itemId).ToString(), @"\D", "");
                            jsnTemplate.itemId = -jsnTemplate.itemId;
                            related(jsnTemplate, gd);
                        }
                    }
                    if (!string.IsNullOrWhiteSpace(Ids))
                    {
                        string strsql = string.Empty;
                        foreach (var item in list2) {
                            strsql += string.Format(@"
                        select  *  from  [dbo].[CyvaVel_{0}]  where ID = {1} 
                        update  [dbo].[CyvaVel_{0}] set status=0  where ID = {1} 
                        ", item.Key.categoryId, item.Key.itemId);
                        }
                        DataSet ds2 = DataProvider.GetDataSet(strsql, gd.getConfig("db_conn"));
                        List<KeyValuePair<int, int>> others2 = new List<KeyValuePair<int, int>>();
                        foreach (var item1 in list2)
                        {
                            others2.Add(new KeyValuePair<int, int>(item1.Key.categoryId, item1.Key.itemId));
                        }
                        int idsss = 0;
                        for (int i = 0; i < list2.Count; i++)
                        {
                            klist.Add(new KeyValuePair<string, CyvaVel.WcfCommon.DTO.ListItemValuePair>("4,5", list2[i].Key));
                            logs.Add(new en<string, CyvaVel.WcfCommon.DTO.ListItemValuePair, DataTable>("4,5", list2[i].Key, ds2.Tables[idsss]));
                            idsss++;
                        }
                    }
                    return nn;
                }
                catch (Exception ex)
                {
                    tool.LOG(ex.Message + ex.Source);
                }
                return 0;
            }

    }
}
