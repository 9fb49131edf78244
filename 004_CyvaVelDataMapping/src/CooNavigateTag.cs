/*
 * Entity placing a navigation entry on a CooPage, optionally tied to a CooTagNormal. Its virtual
 * navigations to other CooNavigateTag rows let entries reference one another, for example to nest.
 */
namespace CyvaVel.Data.Mapping
{
    using System;
    using System.Collections.Generic;
    
    public partial class CooNavigateTag
    {
        /// <summary>
        /// The CooNavigateTag1 collection starts as an empty HashSet, so linked entries can be
        /// added to a new instance.
        /// </summary>
        public CooNavigateTag()
        {
            this.CooNavigateTag1 = new HashSet<CooNavigateTag>();
        }
    
        public int ID { get; set; }
        public Nullable<int> pageId { get; set; }
        public string MetaData { get; set; }
        public Nullable<int> vorder { get; set; }
        public string navigateName { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> categoryId { get; set; }
        public Nullable<int> tagId { get; set; }
        public Nullable<System.DateTime> t { get; set; }
        public Nullable<int> parentId { get; set; }
    
        public virtual CooPage CooPage { get; set; }
        public virtual CooTagNormal CooTagNormal { get; set; }
        public virtual ICollection<CooNavigateTag> CooNavigateTag1 { get; set; }
        public virtual CooNavigateTag CooNavigateTag2 { get; set; }
    }
}
