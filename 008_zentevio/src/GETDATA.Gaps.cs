/*
 * Members of GETDATA its other parts call: text protection, list rows, item creation, and the
 * mappingResource form without departments.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using CyvaVel.WcfCommon.DTO;
using MIDALOR.COM.BIZHelper;
using MIDALOR.COM.SQLWrap;

namespace zentevio
{
    public partial class GETDATA : ZENTEVIOBase
    {
        /// <summary>Square brackets in text become their full-width forms, so the text never reads as a "[..]" column reference.</summary>
        protected string protect_square(string s)
        {
            return s == null ? null : s.Replace("[", "［").Replace("]", "］");
        }

        /// <summary>
        /// One CooDataTableList from a CyvaVel_&lt;cat&gt; row: its own columns, Label from the
        /// column named by the category's display item, Notes from the parent's.
        /// </summary>
        protected CooDataTableList dr2dataTableList3(DataRow r, string parentDisplay, string display)
        {
            Func<string, object> v = c => c != null && r.Table.Columns.Contains(c) && r[c] != DBNull.Value ? r[c] : null;
            var o = new CooDataTableList();
            o.row = r;
            o.ID = Convert.ToInt32(v("ID") ?? 0);
            o.server_identity = v("server_identity") as Guid?;
            o.categoryId = Convert.ToInt32(v("categoryId") ?? 0);
            o.status = v("status") == null ? (int?)null : Convert.ToInt32(v("status"));
            o.parentId = v("parentId") as Guid?;
            o.rootId = v("rootId") as Guid?;
            o.treeIndex = v("treeIndex") == null ? (double?)null : Convert.ToDouble(v("treeIndex"));
            o.depth = v("depth") == null ? (int?)null : Convert.ToInt32(v("depth"));
            o.joinId = v("joinId") as Guid?;
            o.Label = Convert.ToString(v(display));
            o.Notes = Convert.ToString(v(parentDisplay));
            return o;
        }

        /// <summary>
        /// Inserts the item as a new row of CyvaVel_&lt;categoryId&gt; (status 1, its values in
        /// c&lt;patternId&gt;, its server_identity or a new one) and answers the row's ID and identity.
        /// </summary>
        protected IdWrap createItem(ListItemValuePair item, GETDATA gd)
        {
            var identity = item.server_identity.HasValue && item.server_identity.Value != Guid.Empty ? item.server_identity.Value : Guid.NewGuid();
            var parameters = new List<SqlParameter> { MakeParameter(0, 0, identity) };
            var cols = string.Empty;
            var vals = string.Empty;
            foreach (var s in (item.list ?? new List<ItemValuePair>()).Where(x => x.ptyeId != 16).GroupBy(x => x.patternId).Select(g => g.First()))
            {
                cols += ",c" + s.patternId;
                vals += ",@c" + s.patternId;
                parameters.Add(MakeParameter(s.ptyeId, s.patternId, s.value));
            }
            var sql = string.Format(@"insert into [dbo].[CyvaVel_{0}] (server_identity,status{1}) values (@server_identity,1{2})
select ID, server_identity from [dbo].[CyvaVel_{0}] where ID = SCOPE_IDENTITY()", item.categoryId, cols, vals);
            var dt = DataProvider.GetDataTable(sql, gd.getConfig("db_conn"), parameters.ToArray());
            return new IdWrap(Convert.ToInt32(dt.Rows[0]["ID"]), (Guid)dt.Rows[0]["server_identity"]);
        }

        public DataTable mappingResource(List<CooItemPatternDTO> viewPats, DataTable sourceTable, ref Dictionary<string, string> attDic, ref Dictionary<string, string> userDic, ref Dictionary<int, string> statusDic)
        {
            var departmentDic = new Dictionary<int, string>();
            return mappingResource(viewPats, sourceTable, ref attDic, ref userDic, ref statusDic, ref departmentDic);
        }

        /// <summary>The record and its sub-lists as the Excel template needs them: issue 12.</summary>
        public DataTable DetailCooItemFull(List<SearchCondition> lsc, int itemId, int? categoryId, int pageId, out List<CooItemJoinDTO> joinList, out Dictionary<int, DataTable> subFullDic)
        {
            throw new NotImplementedException("GETDATA.DetailCooItemFull (issue 12)");
        }
    }
}
