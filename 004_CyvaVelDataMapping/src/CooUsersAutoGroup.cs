/*
 * Entity linking an aspnet_Users row to a CooCategoryGroup by Guid keys within a category and
 * company; both navigations are virtual and may load lazily.
 */
namespace CyvaVel.Data.Mapping
{
    using System;
    
    public partial class CooUsersAutoGroup
    {
        public int ID { get; set; }
        public Nullable<System.Guid> userId { get; set; }
        public Nullable<System.Guid> groupId { get; set; }
        public Nullable<int> categoryId { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<System.DateTime> t { get; set; }
    
        public virtual aspnet_Users aspnet_Users { get; set; }
        public virtual CooCategoryGroup CooCategoryGroup { get; set; }
    }
}
