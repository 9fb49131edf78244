/*
 * Department record with a name, a description, a leader Guid and a parentId of the same int type
 * as ID. Every member except ID is optional.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class DepartmentDTO
    {
        public int ID { get; set; }
        public string departmentName { get; set; }
        public int? parentId { get; set; }
        public string departmentDesc { get; set; }
        public Guid? leader { get; set; }
        public int? companyId { get; set; }
        public DateTime? t { get; set; }
    }
}
