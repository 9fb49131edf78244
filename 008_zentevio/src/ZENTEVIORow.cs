/*
 * One row of a query result (GETDATA.GetRow / GetRow3): the row as an object and as a DataRow,
 * plus the main-category filter it was read with.
 */
using System.Data;

namespace zentevio {
    public class ZENTEVIORow {
        /// <summary>
        /// 行（null when nothing matched）
        /// </summary>
        public object row;

        public DataRow dr;

        public int? mainCategoryId;
    }
}
