/*
 * Associates a nullable familyId Guid with a nullable roleId Guid within a companyId.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooFamilyDTO
    {
        public int ID { get; set; }
        public Guid? familyId { get; set; }
        public Guid? roleId { get; set; }
        public int? companyId { get; set; }
        public DateTime? t { get; set; }
    }
}
