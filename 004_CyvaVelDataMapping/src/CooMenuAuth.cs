/*
 * Entity linking one CooMenu, through menuId and the CooMenu navigation, to a role Guid within a
 * company; every column except ID may be NULL.
 */
namespace CyvaVel.Data.Mapping
{
    using System;
    
    public partial class CooMenuAuth
    {
        public int ID { get; set; }
        public Nullable<int> menuId { get; set; }
        public Nullable<System.Guid> roleId { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<System.DateTime> t { get; set; }
    
        public virtual CooMenu CooMenu { get; set; }
    }
}
