/*
 * Deletes and saves item rows for the current company. Both delete methods run only when one of
 * the user's roles appears in CooItemAuths for the company and category. updateCreateItemExtension
 * checks page access and saves the batch through updateCreateItem, which creates or updates each
 * item and its related items and links new ones through CooItemJoin rows. After a successful save
 * it reads the page's event script, finds a stored procedure named in it, reads that procedure's
 * parameters from the SQL Server catalog, fills them from lst and executes it. recursiveTreeIndex
 * rescales treeIndex and shifts depth for a range of rows. The members share ctx, companyId,
 * DataProvider and dbString().
 */
using CyvaVel.Data.Mapping;
using CyvaVel.WcfCommon;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfServer.ServerCore;
using MIDALOR.COM.SQLWrap;
namespace CyvaVel.WcfServer
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Web.Security;
	
	
    /// <summary>
    /// 表CooItem的WCF通信服务接口  20150426 14:37:32
    /// </summary>
    public partial class CooItemService : BaseService, ICooItemService
    {
        /// <summary>
        /// Sets status=0 on the listed indexIds only when the user holds an allowed role and every
        /// child of those items is also in the list. For example, with [5,7], if item 5 has a child
        /// whose indexId is 9, nothing is updated and the method returns silently.
        /// </summary>
        public void FakeDeleteItemByID(List<int> itemId, int cateId)
        {
            AspNet_changeDb();
            // Returning here is needed: Aggregate without a seed, at the step below, throws on an
            // empty sequence.
            if (itemId.Count == 0)
                return;
            var roles = Roles.GetRolesForUser();
            // These are the cRole values allowed for this company and category; they are compared
            // with the user's roles below.
            var allowedRoles = ctx.CooItemAuths.Where(x => x.companyId == companyId && x.categoryId == cateId).Select(x => x.cRole).ToList();
            List<string> paramNames = new List<string>();
            foreach (var i in itemId)
            {
                // The name uses the current list count, so the names run @itemId0, @itemId1 and so
                // on. They match the k indexes used when the SqlParameters are built. For three
                // ids the joined text is "@itemId0,@itemId1,@itemId2".
                paramNames.Add("@itemId" + paramNames.Count);
            }
            string itemIdParams = paramNames.Aggregate((i, j) => i + "," + j);

            // If no role matches, the method ends without an update or an error.
            if (roles.Any(x => allowedRoles.Contains(x)))
            {
                //判断是否总节点删除
                List<SqlParameter> sqlp = new List<SqlParameter>();
                for (int k = 0; k < itemId.Count; k++)
                    sqlp.Add(new SqlParameter("@itemId" + k, itemId[k]));
                sqlp.Add(new SqlParameter("@cateId", cateId));
                sqlp.Add(new SqlParameter("@companyId", companyId));
                // Returns every row whose parentId is the ID of a listed item in this company and
                // category.
                var children = DataProvider.GetDataSet(
                     @"  select * from  [dbo].[CooItem] where
                        
                                                                 parentId in (select ID from  [dbo].[CooItem]  where indexId in (" + itemIdParams + @") and companyId =@companyId  and categoryId=@cateId )", dbString(), sqlp.ToArray()
                    );
                for (int i = 0; i < children.Tables[0].Rows.Count; i++)
                {
                    // The request list holds indexIds, as the parent lookup above matches them.
                    if (!itemId.Contains(Convert.ToInt32(children.Tables[0].Rows[i]["indexId"])))
                    {
                        // One child outside the request rejects the whole batch, so no row is
                        // soft-deleted.
                        return;
                    }
                }
                // A new list is built because ADO.NET will not add a SqlParameter to a second
                // command's collection while it still belongs to the first.
                sqlp = new List<SqlParameter>();
                for (int k = 0; k < itemId.Count; k++)
                    sqlp.Add(new SqlParameter("@itemId" + k, itemId[k]));
                sqlp.Add(new SqlParameter("@cateId", cateId));
                sqlp.Add(new SqlParameter("@companyId", companyId));
                //删除
                DataProvider.ExecuteSql(@"update  [dbo].[CooItem] set status=0 where indexId in (" + itemIdParams + @") and companyId =@companyId and categoryId=@cateId ",
                dbString(), sqlp.ToArray());
            }
        }

        /// <summary>
        /// Removes the item with this indexId in the company and category for good, along with
        /// every CooItemJoin row that points at its ID from either side. Users without an allowed
        /// role get a silent no-op.
        /// </summary>
        public void DeleteItemByID(
				int itemId, int cateId)
        {
            AspNet_changeDb();
            var roles = Roles.GetRolesForUser();
            var allowedRoles = ctx.CooItemAuths.Where(x => x.companyId == companyId && x.categoryId == cateId).Select(x => x.cRole).ToList();
            if (!roles.Any(x => allowedRoles.Contains(x)))
                return;
            // The join rows are deleted first. Their subqueries find the item's ID through the
            // CooItem row, so deleting the item first would leave the joins in place.
            DataProvider.ExecuteSql(@"delete from [dbo].[CooItemJoin] where companyId=@companyId and (baseId in (select ID from [dbo].[CooItem] where indexId=@itemId and companyId=@companyId and categoryId=@cateId) or joinId in (select ID from [dbo].[CooItem] where indexId=@itemId and companyId=@companyId and categoryId=@cateId))
                delete from [dbo].[CooItem] where indexId=@itemId and companyId=@companyId and categoryId=@cateId", dbString(),
                new SqlParameter("@itemId", itemId), new SqlParameter("@cateId", cateId), new SqlParameter("@companyId", companyId));
        }



		/// <summary>
		/// 递归项目树的结构，目标只为修改须修改的字段
		/// </summary>
		/// <param name="rootId"></param>
		/// <param name="s2"></param>
		/// <param name="s1"></param>
		/// <param name="c1"></param>
		/// <param name="c2"></param>
		private void recursiveTreeIndex(int rootId, double s1, double s2, double c1, double c2, int currentRootId, int lastDepth, int currentDepth)
        {
            // Maps each treeIndex strictly between s1 and s2 under rootId linearly onto the range
            // c1 to c2. It also moves the row to currentRootId and adds currentDepth-lastDepth to
            // depth. For example, with s1=0, s2=10, c1=20 and c2=25, treeIndex 4 becomes
            // (4-0)*(25-20)/(10-0)+20 = 22; with lastDepth 1 and currentDepth 3, depth grows by 2.
            // Rows match only when s2 > s1. The numbers are written into the SQL text in their
            // default string form.
            DataProvider.ExecuteNonQuery(
                @"update  [dbo].[CooItem] set treeIndex=(treeIndex-" + s1 + @") * (" + c2 + @" - " + c1 + @") / (" + s2 + @" - " + s1 + @") +" + c1 + @"
            
            ,rootId=" + currentRootId + @" , depth = (depth + " + (currentDepth - lastDepth) + @")   

            where rootId=" + rootId + @"  and treeIndex>" + s1 + @" and treeIndex<" + s2
                , dbString()
                );

        }




		/// <summary>
		/// 修改新的项目
		/// </summary>
		/// <param name="list"></param>
		public void updateCreateItemExtension(
				List<ListItemValuePair> list, int pageId,List<ItemValuePair>lst)
        {
            // If the page check fails, nothing is saved and no procedure runs.
            if (!CheckPageAuth(pageId))
            {
                return;
            }
            // The save result is kept so the stored procedure runs only after a successful save; a
            // failed save is reported to the caller as a fault.
            var saved= updateCreateItem(list, pageId);
            if (!saved)
                throw new System.ServiceModel.FaultException("保存失败");

            // Only the first event found for this page is used.
            var lstPageEvent = CyvaVel.WcfServer.ServerCore.SCS.ListCompanyPageEvent(companyId).Where(x => x.pageId == pageId).ToList();
            if (lstPageEvent.Count == 0)
                return;

            // Captures the 2 to 20 letters, digits or underscores that follow "__server" and one
            // more character, up to "();". For example, "__server.calc_total();" yields
            // "calc_total".
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(@"__server.([a-z0-9_]{2,20})\(\);", RegexOptions.IgnoreCase);
            // If there is no match, the group value is empty, and the IsNullOrWhiteSpace check
            // skips the procedure step.
            var proName = reg.Match(lstPageEvent[0].eventSource).Groups[1].Value;

            //这里单独执行，考虑保存在一起的过程立马被替换的情况，所以执行存储过程分开执行

            if (!string.IsNullOrWhiteSpace(proName)&&saved)
            {
              
                // A negative patternId anywhere in lst cancels the procedure call.
                if (lst.Any(x=>x.patternId<0 ))
                {
                    return;

                }

                // The procedure is per company: company 12 with "calc_total" gives
                // "12_calc_total".
                var procName = companyId.ToString() + "_" + proName;
                // When the procedure does not exist, the IF branch returns no result set, which
                // the Tables.Count check catches. Otherwise each row holds a parameter's name,
                // type and parameter_id, ordered by id. The type named sysname is filtered out
                // because it shares nvarchar's system_type_id, and without the filter the join
                // would give each nvarchar parameter two rows.
                var procLookup = DataProvider.GetDataSet(
                    @"IF EXISTS ( SELECT  *
                                                            FROM    sys.objects
                                                            WHERE   object_id = OBJECT_ID(@procName)   AND type IN ( N'P', N'PC' ) )
                                                            SELECT parm.name AS Parameter,        
                                                            typ.name AS [Type] , parm.parameter_id as [ID]
                                                            FROM sys.procedures sp
                                                            JOIN sys.parameters parm ON sp.object_id = parm.object_id
                                                            JOIN sys.types typ ON parm.system_type_id = typ.system_type_id
                                                            WHERE sp.name = @procName and typ.name<>N'sysname' order by parm.parameter_id", dbString(),
                    new SqlParameter[] { new SqlParameter("@procName", procName) }
                                );
                if (procLookup.Tables.Count == 0)
                {
                    return;
                }
                var  paramRows = procLookup.Tables[0];
                StringBuilder strPara = new StringBuilder();
                List<SqlParameter> procParas = new List<SqlParameter>();
                if (paramRows.Rows.Count > 0)
                {
                    // Every parameter must have an lst entry whose patternId equals its
                    // parameter_id, which starts at 1. Otherwise the method returns at the else
                    // branch without running the procedure.
                    for (int i = 0; i < paramRows.Rows.Count; i++)
                    {
                        var colType = paramRows.Rows[i]["Type"].ToString();
                        var colPara = paramRows.Rows[i]["Parameter"].ToString();
                        var colId = paramRows.Rows[i]["ID"].ToString();

                        if (lst.Any(x => x.patternId.ToString() == colId))
                        {

                            // A failed conversion of any value is logged and stops the whole call.
                            try
                            {
                                //特性编号在pageid中
                                switch (colType.ToLower())
                                {
                                    // Each case adds "name = @p{i}," plus a line break, and a
                                    // SqlParameter @p{i} of the converted type. A type with no
                                    // case, such as varchar, adds nothing, so that parameter is
                                    // left out of EXEC.
                                    case "nvarchar": var _value_nvarchar = lst.Find(x => x.patternId.ToString() == colId).value.ToString();

                                        strPara.Append(colPara).Append(" = @p").Append(i).Append(@",
                                        ");
                                        procParas.Add(new SqlParameter("@p" + i, _value_nvarchar));

                                        break;
                                    case "int": var _value_int = Convert.ToInt32(lst.Find(x => x.patternId.ToString() == colId).value);

                                        strPara.Append(colPara).Append(" = @p").Append(i).Append(@",
                                        ");
                                        procParas.Add(new SqlParameter("@p" + i, _value_int));

                                        break;
                                    case "decimal": var _value_decimal = Convert.ToDecimal(lst.Find(x => x.patternId.ToString() == colId).value);

                                        strPara.Append(colPara).Append(" = @p").Append(i).Append(@",
                                        ");
                                        procParas.Add(new SqlParameter("@p" + i, _value_decimal));

                                        break;
                                    case "datetime": var _value_datetime = Convert.ToDateTime(lst.Find(x => x.patternId.ToString() == colId).value);

                                        strPara.Append(colPara).Append(" = @p").Append(i).Append(@",
                                        ");
                                        procParas.Add(new SqlParameter("@p" + i, _value_datetime));

                                        break;
                                    case "uniqueidentifier": var _value_guid = new Guid(lst.Find(x => x.patternId.ToString() == colId).value.ToString());

                                        strPara.Append(colPara).Append(" = @p").Append(i).Append(@",
                                        ");
                                        procParas.Add(new SqlParameter("@p" + i, _value_guid));

                                        break;
                                    // Any text other than "0" becomes 1, so "2" is sent as 1.
                                    case "bit": int _value_bit = 0; if (lst.Find(x => x.patternId.ToString() == colId).value.ToString() != "0") { _value_bit = 1; }

                                        strPara.Append(colPara).Append(" = @p").Append(i).Append(@",
                                        ");
                                        procParas.Add(new SqlParameter("@p" + i, _value_bit));

                                        break;
                                }
                            }
                            catch (Exception ex)
                            {
                                SysLog.LogTxt(ex.ToString());
                                return;
                            }

                        }
                        else
                        {
                            return;
                        }
                    }
                }

                // The EXEC is wrapped in its own existence check, so a procedure dropped after the
                // lookup is skipped instead of raising an error.
                var strSql = string.Empty;
                //反射函数结构，自动组合
                strSql = @"IF EXISTS ( SELECT  *
            FROM    sys.objects
            WHERE   object_id = OBJECT_ID(N'"
                                + procName + @"')   AND type IN ( N'P', N'PC' ) )
             EXEC  [dbo].["
                                + procName + @"]       ";
                if (!string.IsNullOrWhiteSpace(strPara.ToString()))
                {

                    // Trims the trailing comma and whitespace: "@a = @p0,\n @b = @p1,\n " becomes
                    // "@a = @p0,\n @b = @p1".
                    strSql = strSql + System.Text.RegularExpressions.Regex.Replace(strPara.ToString(), @"[,\s]+$", "");
                }
                try
                {

                    // A failure here is logged with the SQL text and not rethrown, so the caller
                    // still sees success, because the items were already saved.
                    DataProvider.ExecuteSql(strSql, dbString(), procParas.ToArray());
                }
                catch (Exception ex)
                {
                    SysLog.LogTxt(strSql + "\r\n " + ex.ToString());

                }

            }

        }




		/// <summary>
		/// 修改新的项目
		/// </summary>
		/// <param name="list"></param>
		/// <returns></returns>
		public bool updateCreateItem(
				List<ListItemValuePair> list, int pageId)
        {
            try
            {
                // An item with itemId 0 is created, and all its related items are created and
                // joined to it. Any other item is updated: its related items with itemId 0 are
                // created and joined, and the rest are updated.
                foreach (var item in list)
                {
                    if (item.itemId == 0)
                    {
                        var itemId = createItem(item);

                        //判断有关联内容
                        if (item.relatedList != null && item.relatedList.Count > 0)
                        {

                            foreach (var related in item.relatedList)
                            {
                                var relItemId = createItem(related);

                                CooItemJoin join = new CooItemJoin();
                                join.companyId = companyId;
                                // For a new item the join uses the value that createItem returns;
                                // for an existing item it uses item.itemId.
                                join.baseId = itemId;
                                join.baseCategoryId = item.categoryId;
                                join.joinCategoryId = related.categoryId;
                                join.joinId = relItemId;

                                ctx.CooItemJoins.Add(join);
                                // SaveChanges runs once per join, so each link is stored before
                                // the next related item is handled.
                                ctx.SaveChanges();

                            }
                        }
                    }
                    else
                    {
                        UpdateCooItem(item, pageId);
                        //判断有关联内容
                        if (item.relatedList != null && item.relatedList.Count > 0)
                        {


                            foreach (var related in item.relatedList)
                            {
                                if (related.itemId == 0)
                                {
                                    var relItemId = createItem(related);
                                    CooItemJoin join = new CooItemJoin();
                                    join.companyId = companyId;
                                    join.baseId = item.itemId;
                                    join.baseCategoryId = item.categoryId;
                                    join.joinCategoryId = related.categoryId;
                                    join.joinId = relItemId;

                                    ctx.CooItemJoins.Add(join);
                                    ctx.SaveChanges();
                                }
                                else
                                {
                                    UpdateCooItem(related, pageId);
                                }


                            }
                        }
                    }


                }
                // True is returned only after every item and related item has been processed
                // without an exception.
                return true;
            }
            catch (Exception ex)
            {
                // Any exception is logged and reported as false. Items and joins already saved in
                // earlier iterations are not rolled back.
                SysLog.LogTxt(ex.ToString());
                return false;
            }
        }
       
    }

}
