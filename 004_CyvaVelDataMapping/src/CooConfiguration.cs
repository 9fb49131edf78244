/*
 * Stores one configuration entry as key and value strings, with a title, description, group id,
 * sort order, use_function and set_function strings and a company id.
 */
using System;

namespace CyvaVel.Data.Mapping
{
    public partial class CooConfiguration
    {
        public int ID { get; set; }
        public string configuration_title { get; set; }
        public string configuration_key { get; set; }
        public string configuration_value { get; set; }
        public string configuration_description { get; set; }
        public Nullable<int> configuration_group_id { get; set; }
        public Nullable<int> sort_order { get; set; }
        /// <summary>
        /// last_modified and date_added are plain settable values; nothing in this class fills or
        /// updates them.
        /// </summary>
        public Nullable<DateTime> last_modified { get; set; }
        public Nullable<DateTime> date_added { get; set; }
        public string use_function { get; set; }
        public string set_function { get; set; }
        public Nullable<int> companyId { get; set; }
    }
}
