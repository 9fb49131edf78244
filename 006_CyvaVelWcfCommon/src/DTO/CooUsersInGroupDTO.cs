/*
 * Membership row pairing a non-nullable userId Guid with an optional groupId and companyId.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooUsersInGroupDTO
    {
        public int ID { get; set; }
        public Guid userId { get; set; }
        public Guid? groupId { get; set; }
        public int? companyId { get; set; }
        public DateTime? t { get; set; }
    }
}
