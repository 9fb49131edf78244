/*
 * Turns spreadsheet rows into ListItemValuePair items for one category, and wraps SQL calls and
 * Excel reading for the rest of dataop. DataTable2ListItem matches sheet columns to that
 * category's patterns and collects every user and status name in a first pass over the rows. It
 * then resolves all of those names with a single database round trip, and builds the items in a
 * second pass. The SQL helpers take their connection string from the "db_conn" entry in
 * gd.configurations. When that entry is missing they return an empty DataTable, an empty DataSet
 * or 0 instead of querying.
 */
using MIDALOR.COM.SQLWrap;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using CyvaVel.WcfCommon.DTO;
 

using System.Text.RegularExpressions;
using CyvaVel.Core;
using Excel;
using System.IO;

namespace zentevio
{
    public partial class dataop
    {

        public static List<ListItemValuePair> DataTable2ListItem(GETDATA gd,DataTable dt, int? mainCategoryId)
        {
            // Only patterns of the main category are candidates, so a sheet column named after
            // another category's pattern is ignored.
            List<CooItemPatternDTO> pats = gd.pats.Where(c => c.categoryId == mainCategoryId).ToList();
            Dictionary<string, CooItemPatternDTO> columnPats = new Dictionary<string, CooItemPatternDTO>();
            foreach (DataColumn dc in dt.Columns)
            {
                // Column names are trimmed and compared with pName without regard to case.
                CooItemPatternDTO pat = pats.FirstOrDefault(c => string.Equals(c.pName, dc.ColumnName.Trim(), StringComparison.OrdinalIgnoreCase));
                // Columns with no matching pattern are dropped here and never read in either pass.
                if (pat != null)
                {
                    // Keyed by the column's own name, so its cells are read as the sheet names them.
                    columnPats.Add(dc.ColumnName, pat);
                }
            }
            // Both name lists may hold duplicates and empty strings, because they feed only the
            // SQL IN lists below.
            List<string> statusNames = new List<string>();
            List<string> userNames = new List<string>();
            Dictionary<string, string> userDic = new Dictionary<string, string>();
            Dictionary<string, int> statusDic = new Dictionary<string, int>();
            var result = new List<ListItemValuePair>();

            // The first pass only gathers names so that one query can resolve the whole sheet; no
            // items are built yet.
            foreach (DataRow row in dt.Rows)
            {
                foreach (var columnPat in columnPats)
                {
                    // These three types hold status names, which are resolved against cooStatus.
                    if (columnPat.Value.pTypeId == (int)CyvaVel.EnumComponentType.AccountLogin || columnPat.Value.pTypeId == (int)CyvaVel.EnumComponentType.cMultiAccountsLogin || columnPat.Value.pTypeId == (int)CyvaVel.EnumComponentType.cMultiEpicPhaseStatus)
                    {
                        if (!string.IsNullOrWhiteSpace(row[columnPat.Key].ToString()))
                        {
                            // Splits on ASCII and full-width periods and commas, so "A,B。C" gives
                            // A, B and C. Parts are not trimmed, so "A, B" yields " B", which will
                            // not match a stored name.
                            string[] names = Regex.Split(row[columnPat.Key].ToString(), "[.。，,]");
                            statusNames.AddRange(names);
                        }
                        
                    }
                    // Single-user and multi-user cells hold names, which are resolved against
                    // aspnet_users.XingMing.
                    if (columnPat.Value.pTypeId == (int)CyvaVel.EnumComponentType.姓名 || columnPat.Value.pTypeId == (int)CyvaVel.EnumComponentType.cMultiUsers)
                    {
                        if (!string.IsNullOrWhiteSpace(row[columnPat.Key].ToString()))
                        {
                            string[] names = Regex.Split(row[columnPat.Key].ToString(), "[.。，,]");
                            userNames.AddRange(names);
                        }
                    }
                }
            }

            // Requires a "db_conn" entry, unlike the helpers below, which fall back to empty
            // results.
            string dbConn = gd.configurations.FirstOrDefault(x => x.configuration_key == "db_conn").configuration_value;
            // Two selects in one batch give ds.Tables[0] for users and ds.Tables[1] for statuses.
            // Single quotes are doubled so names embed as SQL literals, and an empty list produces
            // in ('').
            DataSet ds = MIDALOR.COM.SQLWrap.DataProvider.GetDataSet(string.Format(@"
				 
					select * from aspnet_users  where XingMing in ('{0}')
					select *  from cooStatus where statusName in ('{1}')
					", string.Join("','", userNames.Select(x => x.Replace("'", "''"))), string.Join("','", statusNames.Select(x => x.Replace("'", "''")))), dbConn);

            // One XingMing with several UserIds takes the first of them. Keys match
            // case-sensitively against the cell text.
            userDic = ds.Tables[0].AsEnumerable().Select(c => new  { UserId = c.Field<Guid?>("UserId").ToString().ToLower(), XingMing = c.Field<string>("XingMing") }).ToList().GroupBy(x => x.XingMing).ToDictionary((x=>x.Key),(x=>x.First().UserId));
            // A null ID makes .Value throw. One statusName with several IDs takes the first of
            // them.
            statusDic = ds.Tables[1].AsEnumerable().Select(c =>  new  { ID = c.Field<int?>("ID").Value, statusName =c.Field<string>("statusName") }).ToList().GroupBy(x => x.statusName).ToDictionary((x => x.Key), (x => x.First().ID));

            // The second pass builds one item per row, including rows where no field gets pushed.
            foreach (DataRow row in dt.Rows)
            {
                ListItemValuePair item = new ListItemValuePair();
                // Throws if mainCategoryId is null while dt has rows, so callers must pass a
                // category.
                item.categoryId = mainCategoryId.Value;
                foreach (var columnPat in columnPats)
                {
                    switch (columnPat.Value.pTypeId)
                    {
                        // Account and relation types are matched to a pattern but deliberately
                        // push nothing.
                        case (int)CyvaVel.EnumComponentType.cAccount:
                            break;
                        case (int)CyvaVel.EnumComponentType.cAutoAllocateAccount:
                            break;
                        case (int)CyvaVel.EnumComponentType.cFilledAccount:
                            break;
                        case (int)CyvaVel.EnumComponentType.AccountRelation:
                            break;
                        case (int)CyvaVel.EnumComponentType.cAutoIdentity:
                            // A numeric cell sets itemId rather than becoming a pushed field;
                            // other text leaves itemId at its default.
                            if (row[columnPat.Key].ToString()!=null && row[columnPat.Key].ToString().IsInt())
                            {
                                item.itemId = Convert.ToInt32(row[columnPat.Key]);
                            }
                            break;
                        case (int)CyvaVel.EnumComponentType.AccountLogin:
                           
                            
                            if (!string.IsNullOrWhiteSpace(row[columnPat.Key].ToString()))
                            {
                                // The whole cell text is the lookup key here, without splitting.
                                if (statusDic.ContainsKey(row[columnPat.Key].ToString()))
                                {
                                    item.PUSH(columnPat.Value.ID, (int)columnPat.Value.pTypeId, statusDic[row[columnPat.Key].ToString()]);
                                }                                
                            }
                            break;
                        // A name that is not found pushes nothing, so the field is left out of the
                        // item rather than cleared.
                        case (int)CyvaVel.EnumComponentType.姓名:
                            if (!string.IsNullOrWhiteSpace(row[columnPat.Key].ToString()))
                            {

                                if (userDic.ContainsKey(row[columnPat.Key].ToString()))
                                {
                                    item.PUSH(columnPat.Value.ID, (int)columnPat.Value.pTypeId, userDic[row[columnPat.Key].ToString()]);
                                }
                                                                 
                            }
                            break;
                        case (int)CyvaVel.EnumComponentType.cMultiUsers:
                            if (!string.IsNullOrWhiteSpace(row[columnPat.Key].ToString()))
                            {
                                // Uses the same separators as the first pass, so every part was
                                // part of the query.
                                string[] cellUsers = Regex.Split(row[columnPat.Key].ToString(), "[.。，,]");
                                // All or nothing: if any one name is unknown, the whole field is
                                // skipped.
                                bool allFound = true;
                                foreach (var name in cellUsers)
                                {
                                    if (!userDic.ContainsKey(name))
                                    {
                                        allFound = false;
                                        break;
                                    }
                                }
                                if (allFound)
                                {
                                    // userDic holds lowercase Guid strings. Re-parsing and joining
                                    // them gives, for a cell "Li,Wang", a value like "guid1,guid2"
                                    // in the Guid default format.
                                    item.PUSH(columnPat.Value.ID, (int)columnPat.Value.pTypeId, string.Join<Guid>(",", cellUsers.Select(x => new Guid(userDic[x]))));
                                }
                            }
                            
                            break;
                        case (int)CyvaVel.EnumComponentType.cMultiAccountsLogin:
                        case (int)CyvaVel.EnumComponentType.cMultiEpicPhaseStatus:
                            if (!string.IsNullOrWhiteSpace(row[columnPat.Key].ToString()))
                            {
                                // The same all-or-nothing rule applies. For example, "Open,Done",
                                // with IDs 3 and 7, pushes "3,7".
                                string[] cellStatuses = Regex.Split(row[columnPat.Key].ToString(), "[.。，,]");
                                bool allFound = true;
                                foreach(var status in cellStatuses)
                                {
                                    if (!statusDic.ContainsKey(status))
                                    {
                                        allFound = false;
                                        break;
                                    }
                                }
                                if (allFound)
                                {
                                    item.PUSH(columnPat.Value.ID, (int)columnPat.Value.pTypeId, string.Join<int>(",", cellStatuses.Select(x => statusDic[x])));
                                }
                            }
                            break;
                        default:
                            // Any other component type receives the raw cell text unchanged,
                            // including an empty string.
                            item.PUSH(columnPat.Value.ID, (int)columnPat.Value.pTypeId, row[columnPat.Key].ToString());
                            break;

                    }

                }
                // Items keep the row order of dt.
                result.Add(item);
            }            
                        
            return result;

        }


        /// <summary>
        /// An all-digits id is treated as a row ID in CyvaVel_{categoryId} and mapped to that row's
        /// server_identity. Any other non-blank id is parsed directly as a Guid.
        /// </summary>
        public static Guid? correctGuid(string id, int? categoryId,GETDATA gd)
        {
            Guid? result = null;
            // Null, empty and whitespace ids all give null without touching the database.
            if (string.IsNullOrWhiteSpace(id))
            {
                return result;
            }
            // Only pure digit strings count as row IDs, so "-5" or "12a" go to the Guid parser.
            bool isNumber = System.Text.RegularExpressions.Regex.IsMatch(id, @"^\d+$");
            if(!isNumber)
            {
                // Throws FormatException when the text is neither digits nor a parsable Guid.
                result = new Guid(id);
            }
            else
            {
                // The id is embedded directly, which the digits-only check above keeps to a plain
                // number. The table name is built from categoryId.
                DataTable matches = GetDataTable($"select top 1 * from CyvaVel_{categoryId} where ID = {id}", gd);

                // No matching row leaves the result null.
                if (matches.Rows.Count > 0)
                {
                    result = new Guid(matches.Rows[0]["server_identity"].ToString());
                }

            }
            return result;
        }



        public static DataTable GetDataTable(string sql, GETDATA gd)
        {
            // Returned as-is when no db_conn setting exists, so callers see zero rows instead of
            // an error.
            DataTable table = new DataTable();

            CooConfigurationDTO dbConnSetting = gd.configurations
                   .FirstOrDefault(x => x.configuration_key == "db_conn");

            if (dbConnSetting != null)
            {
                // Only the first configuration with the key "db_conn" is used.
                table = DataProvider.GetDataTable(sql, dbConnSetting.configuration_value);
            }

            return table;
        }


        public static DataSet GetDataSet(string sql, GETDATA gd)
        {
            // An empty DataSet with no tables comes back when db_conn is absent, so indexing
            // Tables[0] on it would throw.
            DataSet dataSet = new DataSet();

            CooConfigurationDTO dbConnSetting = gd.configurations
                   .FirstOrDefault(x => x.configuration_key == "db_conn");

            if (dbConnSetting != null)
            {
                dataSet = DataProvider.GetDataSet(sql, dbConnSetting.configuration_value);
            }

            return dataSet;
        }

        /// <summary>
        /// 执行SQL语句，返回DataSet
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns>DataSet</returns>
        public static DataSet GetDataSet(string sql, GETDATA gd, params SqlParameter[] cmdParms)
        {
            // Same fallback as the overload above, but the parameters are passed through to
            // DataProvider rather than formatted into the text.
            DataSet dataSet = new DataSet();

            CooConfigurationDTO dbConnSetting = gd.configurations
                   .FirstOrDefault(x => x.configuration_key == "db_conn");

            if (dbConnSetting != null)
            {
                dataSet = DataProvider.GetDataSet(sql, dbConnSetting.configuration_value, cmdParms);
            }

            return dataSet;
        }

        /// <summary>
        /// 执行SQL语句，返回结果（int）。
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns>结果（int）</returns>
        public static int ExecuteSql(string sql, GETDATA gd, params SqlParameter[] cmdParms)
        {
            // 0 is returned both when nothing was affected and when no db_conn setting exists, so
            // callers cannot tell the two apart.
            int affected = 0;

            CooConfigurationDTO dbConnSetting = gd.configurations
                   .FirstOrDefault(x => x.configuration_key == "db_conn");

            if (dbConnSetting != null)
            {
                affected = DataProvider.ExecuteSql(sql, dbConnSetting.configuration_value, cmdParms);
            }

            return affected;
        }

        /// <summary>
        /// Reads every worksheet into its own DataTable. Any exception, such as a missing file or
        /// an unreadable format, is swallowed and gives an empty DataSet.
        /// </summary>
        public static DataSet dataSetFromExcel(string excelPath, bool IsFirstRowAsColumnNames)
        {
            DataSet source;
            try
            {
                // The path is passed through osPath before opening, while the extension check
                // below uses the path as given.
                FileStream stream = File.Open(osPath(excelPath), FileMode.Open, FileAccess.Read);
                IExcelDataReader reader;
                // Only a lowercase ".xls" ending selects the binary reader. Anything else,
                // including ".XLS", is read as Open XML.
                if (excelPath.EndsWith(".xls"))
                {
                     reader = ExcelReaderFactory.CreateBinaryReader(stream);
                }
                else
                {
                    reader = ExcelReaderFactory.CreateOpenXmlReader(stream);
                }
                // With true, the first row of each sheet supplies the column names that
                // DataTable2ListItem matches against pName.
                reader.IsFirstRowAsColumnNames = IsFirstRowAsColumnNames;
                // The whole workbook is materialised before the reader is closed.
                source = reader.AsDataSet();
                reader.Close();

            }
            catch (Exception)
            {
                return new DataSet();
            }
            return source;
        }

        public static DataSet dataSetFromExcel(string excelPath)
        {
            // The default treats the first row as headers, which is the layout DataTable2ListItem
            // expects.
            return zentevio.dataop.dataSetFromExcel(excelPath, true);
        }

    }


    
}
