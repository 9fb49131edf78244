/*
 * Reduced form of the item permission row: authStr appears in place of cRole and userPatternId,
 * and there is no t or eDesc. When copying from CooItemAuthDTO, authStr has no same-named
 * counterpart.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooItemAuthView
    {
        public int ID { get; set; }
        public int? companyId { get; set; }
        public int? categoryId { get; set; }
        public string authStr { get; set; }
        public bool? isReadable { get; set; }
        public bool? isEditable { get; set; }
        public Guid? groupId { get; set; }
        public Guid? RoleId { get; set; }
        public string rowRule { get; set; }

        public string pName { get; set; }
        public string eName { get; set; }
        public int? eventType { get; set; }
        public string eventSource { get; set; }
    }
}
