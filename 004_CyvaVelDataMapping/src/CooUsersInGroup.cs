/*
 * Entity linking a user Guid to a group Guid within a company, with navigations to aspnet_Users
 * and CooCategoryGroup; unlike CooUsersAutoGroup, it has no categoryId.
 */
namespace CyvaVel.Data.Mapping
{
    using System;
    
    public partial class CooUsersInGroup
    {
        public int ID { get; set; }
        public Nullable<System.Guid> userId { get; set; }
        public Nullable<System.Guid> groupId { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<System.DateTime> t { get; set; }
    
        public virtual aspnet_Users aspnet_Users { get; set; }
        public virtual CooCategoryGroup CooCategoryGroup { get; set; }
    }
}
