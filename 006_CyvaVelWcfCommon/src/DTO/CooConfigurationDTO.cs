/*
 * Serializable configuration entry holding a key/value string pair with its title and description.
 * It also has an optional group id and sort order, two nullable timestamps, the use_function and
 * set_function strings, and a companyId. Every member except ID can be null.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooConfigurationDTO
    {
        public int ID { get; set; }
        public string configuration_title { get; set; }
        public string configuration_key { get; set; }
        public string configuration_value { get; set; }
        public string configuration_description { get; set; }
        public int? configuration_group_id { get; set; }
        public int? sort_order { get; set; }
        public DateTime? last_modified { get; set; }
        public DateTime? date_added { get; set; }
        public string use_function { get; set; }
        public string set_function { get; set; }
        public int? companyId { get; set; }
    }
}
