/*
 * Standalone entity for one column transform. It maps a source column id to a target column id
 * across source and target categories. The transform itself is given by transform_type and
 * transform_expression, applied in transform_order.
 */
namespace CyvaVel.Data.Mapping
{
    using System;
    
    public partial class CooTransformColumn
    {
        public int ID { get; set; }
        public string include_on { get; set; }
        public Nullable<int> target_column_id { get; set; }
        public Nullable<int> source_column_id { get; set; }
        /// <summary>
        /// pk is a nullable short rather than a bool, so it may hold more than two values, or null.
        /// </summary>
        public Nullable<short> pk { get; set; }
        public Nullable<int> transform_type { get; set; }
        public string transform_expression { get; set; }
        public Nullable<int> transform_order { get; set; }
        public Nullable<System.DateTime> create_time { get; set; }
        public Nullable<System.Guid> last_update_by { get; set; }
        public Nullable<System.DateTime> last_update_time { get; set; }
        public Nullable<int> source_category_id { get; set; }
        public Nullable<int> target_category_id { get; set; }
        public Nullable<int> companyId { get; set; }
    }
}
