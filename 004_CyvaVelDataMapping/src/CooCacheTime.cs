/*
 * Records a cache name with an optional time and company id; nothing here updates cacheTime.
 */
using System;

namespace CyvaVel.Data.Mapping
{
    public partial class CooCacheTime
    {
        public int ID { get; set; }
        public string cacheName { get; set; }
        public Nullable<DateTime> cacheTime { get; set; }
        public Nullable<int> companyId { get; set; }
    }
}
