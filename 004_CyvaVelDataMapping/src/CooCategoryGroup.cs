/*
 * Holds one group keyed by a non-nullable Guid, with a name, description, category and company ids
 * and an optional parent Guid. It refers to its own type through CooCategoryGroup1 and
 * CooCategoryGroup2, and holds the category links, group sets, auto-group entries and user
 * memberships that point at it.
 */
using System;

namespace CyvaVel.Data.Mapping
{
    public partial class CooCategoryGroup
    {
        public CooCategoryGroup()
        {
            // All five collections start empty; the single CooCategoryGroup2 reference is not set
            // here and stays null.
            this.CooCategoryGroup1 = new System.Collections.Generic.HashSet<CooCategoryGroup>();
            this.CooGroupInCategories = new System.Collections.Generic.HashSet<CooGroupInCategory>();
            this.CooGroupSets = new System.Collections.Generic.HashSet<CooGroupSet>();
            this.CooUsersAutoGroups = new System.Collections.Generic.HashSet<CooUsersAutoGroup>();
            this.CooUsersInGroups = new System.Collections.Generic.HashSet<CooUsersInGroup>();
        }

        public System.Guid groupId { get; set; }
        public string groupName { get; set; }
        public Nullable<int> categoryId { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<DateTime> t { get; set; }
        public string description { get; set; }
        public Nullable<System.Guid> parentId { get; set; }
    
        /// <summary>
        /// Because the type refers to itself, a chain of groups can loop back to a group already
        /// seen; any recursive walk or serializer over these references has to track visited
        /// groups.
        /// </summary>
        public virtual System.Collections.Generic.ICollection<CooCategoryGroup> CooCategoryGroup1 { get; set; }
        public virtual CooCategoryGroup CooCategoryGroup2 { get; set; }
        public virtual System.Collections.Generic.ICollection<CooGroupInCategory> CooGroupInCategories { get; set; }
        public virtual System.Collections.Generic.ICollection<CooGroupSet> CooGroupSets { get; set; }
        public virtual System.Collections.Generic.ICollection<CooUsersAutoGroup> CooUsersAutoGroups { get; set; }
        public virtual System.Collections.Generic.ICollection<CooUsersInGroup> CooUsersInGroups { get; set; }
    }
}
