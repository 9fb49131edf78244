/*
 * Extension methods the zentevio code calls: PUSH/GETVAL on an item's value list, and a
 * DataTable's rows as dynamic objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using CyvaVel.WcfCommon.DTO;

namespace zentevio
{
    public static class ListItemValuePairExt
    {
        /// <summary>Adds one value to the item's list (creating the list when there is none).</summary>
        public static ListItemValuePair PUSH(this ListItemValuePair item, int patternId, int ptyeId, object value)
        {
            if (item.list == null) item.list = new List<ItemValuePair>();
            item.list.Add(new ItemValuePair(patternId, ptyeId, value));
            return item;
        }

        /// <summary>The value of the first entry for patternId, or null.</summary>
        public static object GETVAL(this ListItemValuePair item, int patternId)
        {
            var entry = item.list == null ? null : item.list.FirstOrDefault(x => x.patternId == patternId);
            return entry == null ? null : entry.value;
        }
    }

    public static class DataTableExt
    {
        /// <summary>Each row as an object whose members are the columns (DBNull as null).</summary>
        public static IEnumerable<dynamic> AsDynamicEnumerable(this DataTable table)
        {
            foreach (DataRow row in table.Rows)
            {
                IDictionary<string, object> members = new ExpandoObject();
                foreach (DataColumn column in table.Columns)
                {
                    members[column.ColumnName] = row[column] == DBNull.Value ? null : row[column];
                }
                yield return members;
            }
        }
    }
}
