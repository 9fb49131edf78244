/*
 * Links one category id to one group Guid, with references to a CooCategory and a
 * CooCategoryGroup; the ids and the references are set independently.
 */
using System;

namespace CyvaVel.Data.Mapping
{
    public partial class CooGroupInCategory
    {
        public int ID { get; set; }
        public Nullable<int> categoryId { get; set; }
        public Nullable<System.Guid> groupId { get; set; }
        public Nullable<DateTime> t { get; set; }
        public Nullable<int> companyId { get; set; }
    
        public virtual CooCategory CooCategory { get; set; }
        public virtual CooCategoryGroup CooCategoryGroup { get; set; }
    }
}
