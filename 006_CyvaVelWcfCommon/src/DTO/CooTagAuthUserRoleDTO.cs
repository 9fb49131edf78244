/*
 * Serializable record tying a tagAuthId and an authLevel to a roleId Guid and a userPatternId int,
 * scoped by company and category. It also holds an owner Guid.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooTagAuthUserRoleDTO
    { 
        public int ID { get; set; }
        public Nullable<int> tagAuthId { get; set; }
        public Nullable<Guid> roleId { get; set; }
        public Nullable<int> userPatternId { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> categoryId { get; set; }
        public Nullable<Guid> owner { get; set; }
        public Nullable<int> authLevel { get; set; }
        public Nullable<DateTime> t { get; set; }
    }
}
