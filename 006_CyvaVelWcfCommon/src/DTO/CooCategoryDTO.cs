/*
 * Serializable category record. parentId has the same int type as ID, and appId, cOrder and status
 * are nullable, so unset values arrive as null rather than zero.
 */
using System;


namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooCategoryDTO
    {
        public int ID { get; set; }
        public int? companyId { get; set; }
        public string categoryName { get; set; }
        public int? cOrder { get; set; }
        public bool? status { get; set; }
        public string eName { get; set; }
        public int? parentId { get; set; }
        public int? appId { get; set; }
        public string property { get; set; }
        public DateTime? t { get; set; }
    }
}
