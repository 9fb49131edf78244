/*
 * Links a mainGroup Guid to a subGroup Guid for a companyId. Both Guids are nullable.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooGroupSetDTO
    {
        public int ID { get; set; }
        public Guid? mainGroup { get; set; }
        public Guid? subGroup { get; set; }
        public DateTime? t { get; set; }
        public int? companyId { get; set; }
    }
}
