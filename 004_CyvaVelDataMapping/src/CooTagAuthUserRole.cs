/*
 * Entity granting a CooTagAuth to a role Guid or a user pattern id at a numeric authLevel, and
 * recording an owner Guid; every column except ID is nullable.
 */
namespace CyvaVel.Data.Mapping
{
    using System;
    
    public partial class CooTagAuthUserRole
    {
        public int ID { get; set; }
        public Nullable<int> tagAuthId { get; set; }
        public Nullable<System.Guid> roleId { get; set; }
        public Nullable<int> userPatternId { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> categoryId { get; set; }
        public Nullable<System.Guid> owner { get; set; }
        public Nullable<int> authLevel { get; set; }
        public Nullable<System.DateTime> t { get; set; }
    
        public virtual CooTagAuth CooTagAuth { get; set; }
    }
}
