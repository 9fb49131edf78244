/*
 * Pairs a cache name with a nullable time and a companyId, as a serializable record with no
 * behaviour.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooCacheTimeDTO
    {
        public int ID { get; set; }
        public string cacheName { get; set; }
        public DateTime? cacheTime { get; set; }
        public int? companyId { get; set; }
    }
}
