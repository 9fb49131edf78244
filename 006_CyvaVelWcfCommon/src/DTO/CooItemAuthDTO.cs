/*
 * Permission row with nullable isReadable and isEditable flags, so null is a third state besides
 * true and false. The flags sit alongside categoryId, groupId, RoleId, cRole, userPatternId and a
 * rowRule string.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooItemAuthDTO
    {
        public int ID { get; set; }
        public int? companyId { get; set; }
        public int? categoryId { get; set; }
        public string cRole { get; set; }
        public int? userPatternId { get; set; }
        public bool? isReadable { get; set; }
        public bool? isEditable { get; set; }
        public Guid? groupId { get; set; }
        public Guid? RoleId { get; set; }
        public DateTime? t { get; set; }
        public string rowRule { get; set; }

        /// <summary>
        /// This second block carries name, event type, event source and description fields in the
        /// same object as the permission fields.
        /// </summary>
        public string pName { get; set; }
        public string eName { get; set; }
        public int? eventType { get; set; }
        public string eventSource { get; set; }
        public string eDesc { get; set; }
    }
}
