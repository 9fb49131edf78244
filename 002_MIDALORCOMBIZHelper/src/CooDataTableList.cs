using System;
using System.Data;
namespace MIDALOR.COM.BIZHelper
{
    /// <summary>
    /// Coo Table List
    /// </summary>
    public class CooDataTableList
    {
        #region 03 - Properties - Getter/Setter
        public int ID { get; set; }
        /// <summary>
        /// Null when no server identity has been assigned.
        /// </summary>
        public Guid? server_identity { get; set; }
        public int categoryId { get; set; }
        public int? status { get; set; }
        /// <summary> 父Id </summary>
        public Guid? parentId { get; set; }
        /// <summary> treeIndex排序用 索引码 </summary>
        public Nullable<double> treeIndex { get; set; }
        /// <summary> 树根Id </summary>
        public Guid? rootId { get; set; }
        /// <summary> 层级深度 </summary>
        public Nullable<int> depth { get; set; }
        /// <summary> 联合主键 </summary>
        public Guid? joinId { get; set; }
        /// <summary>
        /// Holds a reference to the System.Data row, not its values; it may be null, and edits made
        /// through it change the source DataTable.
        /// </summary>
        public DataRow row { get; set; }
        public string city { get; set; }
        /// <summary>
        /// Nullable so that a row with no position stays null rather than reading as 0,0.
        /// </summary>
        public decimal? longitude { get; set; }
        public decimal? latitude { get; set; }
        public string Label { get; set; }
        public string Notes { get; set; }
        public string Description { get; set; }
        public string Code { get; set; }
        /// <summary> 关联字段类型（pTypeId） </summary>
        public int? pTypeId { get; set; }
        /// <summary> 关联所用的属性名，如 server_identity、nCategoryId </summary>
        public string property { get; set; }
        #endregion 03 - Properties
    }
}
