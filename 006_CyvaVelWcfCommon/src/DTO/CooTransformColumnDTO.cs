/*
 * Pairs source and target category ids with source and target column ids, together with a
 * transform type, expression and order, and an include_on string. pk is a nullable short.
 * create_time, last_update_time and the Guid last_update_by are all optional.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooTransformColumnDTO
    {
        public int ID { get; set; }
        public string include_on { get; set; }
        public int? target_column_id { get; set; }
        public int? source_column_id { get; set; }
        public short? pk { get; set; }
        public int? transform_type { get; set; }
        public string transform_expression { get; set; }
        public int? transform_order { get; set; }
        public DateTime? create_time { get; set; }
        public System.Guid? last_update_by { get; set; }
        public DateTime? last_update_time { get; set; }
        public int? source_category_id { get; set; }
        public int? target_category_id { get; set; }
        public int? companyId { get; set; }
    }
}
