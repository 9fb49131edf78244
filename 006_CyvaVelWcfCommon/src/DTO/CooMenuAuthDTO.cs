/*
 * Links a menuId to a roleId Guid within a companyId. All three links are nullable.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooMenuAuthDTO
    {
        public int ID { get; set; }
        public int? menuId { get; set; }
        public Guid? roleId { get; set; }
        public int? companyId { get; set; }
        public DateTime? t { get; set; }
    }
}
