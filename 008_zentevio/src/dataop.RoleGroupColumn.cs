/*
 * dataop's role name of a company ("companyId:role"), the grouped statistics of AnalyticGroup
 * (ListCooItemGroup), and an Excel column of a given width.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using CyvaVel.WcfCommon.DTO;
using DocumentFormat.OpenXml.Spreadsheet;
using MIDALOR.COM.SQLWrap;

namespace zentevio
{
    public partial class dataop
    {
        /// <summary>A role of the company as the membership store names it, "companyId:role".</summary>
        public static string ConvertRoleGid(int? companyId, string role)
        {
            return companyId + ":" + role.Trim();
        }

        /// <summary>
        /// Reads the search form xkey (as GetReportSearchCondition; a condition takes its field's
        /// category), filters the main category's rows by it and counts them per value of the group columns, the largest groups first,
        /// at most top groups.
        /// </summary>
        public static DataTable ListCooItemGroup(string xkey, List<CooItemPatternDTO> items, List<CooPageDTO> views, List<CooPageElementDTO> pages, List<CooViewJoinDTO> joins, List<CooConfigurationDTO> cfgs, cUser cur, int top)
        {
            List<GroupCondition> lgc;
            var lsc = GetReportSearchCondition(xkey, views, items, pages, out lgc);
            var gd = new GETDATA(new object[] { new Dictionary<string, object> { { "configurations", cfgs }, { "zentevioCrossProcessInit", false }, { "user", cur } } });
            gd.pats = items;
            gd.viewJoins = joins;
            foreach (var sc in lsc.Where(x => !x.categoryId.HasValue))
            {
                sc.categoryId = items.Where(p => p.ID == sc.patternId).Select(p => p.categoryId).FirstOrDefault();
            }
            var groupPats = lgc.Select(g => items.FirstOrDefault(p => p.ID == g.patternId)).Where(p => p != null).ToList();
            int? mainCategoryId = lsc.Select(x => x.categoryId).FirstOrDefault(x => x > 0) ?? groupPats.Select(p => p.categoryId).FirstOrDefault();
            var parameters = new List<SqlParameter>();
            int parameterIndex = 0;
            string orderby = string.Empty;
            var filter = lsc.Count > 0 ? gd.filterBuilding(lsc, mainCategoryId, ref parameters, ref parameterIndex, ref orderby) : " where CyvaVel_" + mainCategoryId + ".status > 0 ";
            var cols = string.Join(",", groupPats.Select(p => "CyvaVel_" + mainCategoryId + ".c" + p.ID));
            var sql = string.Format("select top {0} {1}{2}count(*) as [count] from CyvaVel_{3} {4}{5} order by count(*) desc",
                top, cols, cols.Length > 0 ? "," : "", mainCategoryId, filter, cols.Length > 0 ? " group by " + cols : "");
            return DataProvider.GetDataTable(sql, gd.getConfig("db_conn"), parameters.ToArray());
        }

        /// <summary>Width of the columns min..max of a worksheet.</summary>
        public static Column CreateColumnData(uint min, uint max, double width)
        {
            return new Column { Min = min, Max = max, Width = width, CustomWidth = true };
        }
    }
}
