/*
 * Entity for a plain display tag with a count, a note and a color; CooNavigateTag rows reference
 * it through the CooNavigateTags collection.
 */
namespace CyvaVel.Data.Mapping
{
    using System;
    using System.Collections.Generic;
    
    public partial class CooTagNormal
    {
        /// <summary>
        /// The CooNavigateTags collection starts as an empty HashSet, so it is non-null on a new
        /// tag.
        /// </summary>
        public CooTagNormal()
        {
            this.CooNavigateTags = new HashSet<CooNavigateTag>();
        }
    
        public int ID { get; set; }
        public string tagName { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> tagCount { get; set; }
        public string tagNote { get; set; }
        public Nullable<int> categoryId { get; set; }
        public Nullable<System.DateTime> t { get; set; }
        public string color { get; set; }
    
        public virtual ICollection<CooNavigateTag> CooNavigateTags { get; set; }
    }
}
