/*
 * Reads the rows of one category table into a typed list and supplies helpers that build
 * SqlParameter objects for its columns. GetCooDataTableList assembles the select text, runs it
 * through DataProvider with the "db_conn" setting of the passed GETDATA, and hands the DataTable
 * to dataTable3List. MakeParameter picks a parameter name and SQL type from a column type code and
 * delegates to the MakePara* helpers, which send null as DBNull.Value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIDALOR.COM.BIZHelper;
using System.Data.SqlClient;
using System.Data;
using MIDALOR.COM.SQLWrap;

namespace zentevio {
    public partial class GETDATA : ZENTEVIOBase {

        public List<CooDataTableList> GetCooDataTableList(int? categoryId, string whereClause, GETDATA gd) {
            // isCooItem is true when any pattern in gd.pats belongs to the requested category.
            // categoryId must have a value, because categoryId.Value is read once the query has
            // run.
            var isCooItem = gd.pats.Any(a => a.categoryId == categoryId);
            // The extra joinId column gives every row a constant uniqueidentifier value next to
            // the table's own columns.
            var sql = $"select *,CAST(CAST(0 as BINARY) AS UNIQUEIDENTIFIER) as joinId from  [dbo].[CyvaVel_{categoryId}] ";
            if (!string.IsNullOrWhiteSpace(whereClause)) {
                // A leading "where" keyword is stripped, ignoring case and leading spaces, so
                // callers may pass the clause with or without it. For example, "WHERE status > 0"
                // becomes " status > 0" before " where " is put in front.
                whereClause = System.Text.RegularExpressions.Regex.Replace(whereClause, @"^\s*where\b", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                sql += " where " + whereClause;
            }
            var dt = DataProvider.GetDataTable(sql, gd.getConfig("db_conn"));
            return dataTable3List(dt, categoryId.Value, isCooItem);
        }

        private SqlParameter MakeParameter(int cTypeId, int patternId, object value) {
            var parameter = new SqlParameter();
            switch (cTypeId) {
                case -1:
                    // A non-null value is turned into a Guid from its string form, so a value that
                    // is not GUID text throws FormatException here. Null passes through and
                    // becomes DBNull.Value.
                    parameter = MakeParaGuid("@global_identity", value == null ? value : new Guid(value.ToString()));
                    break;
                case 0:
                    parameter = MakeParaGuid("@server_identity", value == null ? value : new Guid(value.ToString()));
                    break;
                case 1:
                case 21:
                    parameter = MakeParaBool("@c" + patternId, value);
                    break;
                case 2:
                case 3:
                case 13:
                case 26:
                    parameter = MakeParaInt("@c" + patternId, value);
                    break;
                case 4:
                    parameter = MakeParaDecimal("@c" + patternId, value);
                    break;
                case 5:
                case 7:
                case 10:
                case 11:
                case 17:
                case 19:
                case 20:
                case 24:
                    // These codes get no explicit SqlDbType, so the type is inferred from the
                    // value's runtime type.
                    if (value == null)
                        parameter = new SqlParameter("@c" + patternId, DBNull.Value);
                    else
                        parameter = new SqlParameter("@c" + patternId, value);
                    break;
                case 6:
                    parameter = MakeParaDateTime("@c" + patternId, value);
                    break;
                case 12:
                case 18:
                case 22:
                case 23:
                    parameter = MakeParaGuid("@c" + patternId, value == null ? value : new Guid(value.ToString()));
                    break;
            }
            return parameter;
        }

        /// <summary>
        /// The Bit parameter is marked nullable, and null is sent as DBNull.Value, the same mapping
        /// every MakePara* helper uses.
        /// </summary>
        public SqlParameter MakeParaBool(string name, object val) {
            //注意2013这里很坑，需要指定size等信息
            return new SqlParameter(name, SqlDbType.Bit, 1, ParameterDirection.Input, true, 0, 0, String.Empty, DataRowVersion.Current, val ?? DBNull.Value);
        }

        // 2013 需要指定size 大于等于255
        public SqlParameter MakePara2(string name, object val) {
            return new SqlParameter(name, SqlDbType.NVarChar, 255, ParameterDirection.Input, true, 0, 0, String.Empty, DataRowVersion.Current, val ?? DBNull.Value);
        }

        public SqlParameter MakeParaInt(string name, object val) {
            return new SqlParameter(name, SqlDbType.Int, 32, ParameterDirection.Input, true, 0, 0, String.Empty, DataRowVersion.Current, val ?? DBNull.Value);
        }
        public SqlParameter MakeParaDecimal(string name, object val) {
            return new SqlParameter(name, SqlDbType.Decimal, 32, ParameterDirection.Input, true, 0, 0, String.Empty, DataRowVersion.Current, val ?? DBNull.Value);
        }

        public SqlParameter MakeParaDateTime(string name, object val) {
            return new SqlParameter(name, SqlDbType.DateTime, 8, ParameterDirection.Input, true, 0, 0, String.Empty, DataRowVersion.Current, val ?? DBNull.Value);
        }

        public SqlParameter MakeParaGuid(string name, object val) {
            return new SqlParameter(name, SqlDbType.UniqueIdentifier, 32, ParameterDirection.Input, true, 0, 0, String.Empty, DataRowVersion.Current, val ?? DBNull.Value);
        }
        
    }
}
