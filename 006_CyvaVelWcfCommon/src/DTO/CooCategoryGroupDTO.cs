/*
 * Group record keyed by a non-nullable Guid groupId rather than an int ID. Its parentId is a
 * nullable Guid, and categoryId and companyId are optional.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooCategoryGroupDTO
    {
        public Guid groupId { get; set; }
        public string groupName { get; set; }
        public int? categoryId { get; set; }
        public int? companyId { get; set; }
        public DateTime? t { get; set; }
        public string description { get; set; }
        public Guid? parentId { get; set; }
    }
}
