/*
 * Entity for a permission tag. CooTagAuthList rows attach it to messages, and CooTagAuthUserRole
 * rows grant it to roles or user patterns. Both sides are virtual collections that Entity
 * Framework can load lazily.
 */
namespace CyvaVel.Data.Mapping
{
    using System;
    using System.Collections.Generic;
    
    public partial class CooTagAuth
    {
        /// <summary>
        /// Empty HashSets let a new tag collect message links and role grants before it is saved.
        /// </summary>
        public CooTagAuth()
        {
            this.CooTagAuthLists = new HashSet<CooTagAuthList>();
            this.CooTagAuthUserRoles = new HashSet<CooTagAuthUserRole>();
        }
    
        public int ID { get; set; }
        public string tagName { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> tagGroupId { get; set; }
        public string tagNote { get; set; }
        public Nullable<int> tagCount { get; set; }
        public Nullable<int> categoryId { get; set; }
        public Nullable<System.DateTime> t { get; set; }
    
        public virtual ICollection<CooTagAuthList> CooTagAuthLists { get; set; }
        public virtual ICollection<CooTagAuthUserRole> CooTagAuthUserRoles { get; set; }
    }
}
