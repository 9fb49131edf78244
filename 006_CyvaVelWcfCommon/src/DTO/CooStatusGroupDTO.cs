/*
 * Status group with two names and a companyId. Here t is a nullable decimal, not the DateTime used
 * in the other records.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooStatusGroupDTO
    {
        public int ID { get; set; }
        public string name { get; set; }
        public string ename { get; set; }
        public int? companyId { get; set; }
        public decimal? t { get; set; }
    }
}
