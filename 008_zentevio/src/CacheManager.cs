/*
 * The company's patterns and view joins, read from the database its configurations name
 * (db_conn, companyId): the rows of CooItemPattern and CooViewJoin, each column filling the DTO
 * member of the same name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using CyvaVel.WcfCommon.DTO;
using MIDALOR.COM.SQLWrap;

namespace zentevio
{
    /// <summary>
    /// Both queries use the connection string and company number fixed at construction, so one
    /// instance reads one company's rows.
    /// </summary>
    public class CacheManager
    {
        private readonly string db_conn;
        private readonly int companyId;

        public CacheManager(List<CooConfigurationDTO> configurations)
        {
            // First throws InvalidOperationException when no configuration has the key, and
            // Convert.ToInt32 throws FormatException when the companyId value is not a number.
            db_conn = configurations.First(x => x.configuration_key == "db_conn").configuration_value;
            companyId = Convert.ToInt32(configurations.First(x => x.configuration_key == "companyId").configuration_value);
        }

        public List<CooItemPatternDTO> allpattern()
        {
            return Read<CooItemPatternDTO>("select * from [dbo].[CooItemPattern] where companyId = @companyId order by ID");
        }

        public List<CooViewJoinDTO> alljoin()
        {
            return Read<CooViewJoinDTO>("select * from [dbo].[CooViewJoin] where companyId = @companyId order by ID");
        }

        /// <summary>
        /// Maps each row to a new T by matching writable property names to column names; that
        /// property list is built once per table, not per row.
        /// </summary>
        private List<T> Read<T>(string sql) where T : new()
        {
            var dt = DataProvider.GetDataTable(sql, db_conn, new SqlParameter("@companyId", companyId));
            var props = typeof(T).GetProperties().Where(p => p.CanWrite && dt.Columns.Contains(p.Name)).ToList();
            var list = new List<T>();
            foreach (DataRow row in dt.Rows)
            {
                var item = new T();
                foreach (var property in props)
                {
                    var value = row[property.Name];
                    // A NULL cell leaves the property at its default value.
                    if (value == DBNull.Value) continue;
                    // Nullable properties convert to their underlying type: a bigint 7 for an int?
                    // property is not an int, so Convert.ChangeType turns it into 7, while a value
                    // already of that type is assigned as it is.
                    var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                    property.SetValue(item, type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type));
                }
                list.Add(item);
            }
            return list;
        }
    }
}
