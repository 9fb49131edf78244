/*
 * Links a categoryId to a roleId Guid within a companyId. Each link is nullable, so a row can
 * carry partial data.
 */
using System;


namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooCategoryAuthDTO
    {
        public int ID { get; set; }
        public int? categoryId { get; set; }
        public int? companyId { get; set; }
        public Guid? roleId { get; set; }
        public DateTime? t { get; set; }
    }
}
