/*
 * Ties a non-nullable userId Guid, which therefore always holds a value, to an optional groupId,
 * categoryId and companyId.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooUsersAutoGroupDTO
    {
        public int ID { get; set; }
        public Guid userId { get; set; }
        public Guid? groupId { get; set; }
        public int? categoryId { get; set; }
        public int? companyId { get; set; }
        public DateTime? t { get; set; }
    }

}
