/*
 * Holds one query result as both an object list and a DataTable, plus an optional main-category
 * filter, with no behaviour of its own.
 */
using System.Collections.Generic;

namespace zentevio {
    /// <summary>
    /// No constructor fills the fields, so list and dt start null and mainCategoryId starts without
    /// a value until the caller assigns them.
    /// </summary>
    public class ZENTEVIOTable {
        /// <summary>
        /// 集合
        /// </summary>
        public List<object> list;

        /// <summary>
        /// 表
        /// </summary>
        public System.Data.DataTable dt;
        #region 分类过滤
        /// <summary>
        /// 分类过滤
        /// </summary>
        public int? mainCategoryId;
        #endregion
    }
}
