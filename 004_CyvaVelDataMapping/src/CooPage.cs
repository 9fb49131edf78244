/*
 * Entity for a page, the hub of the UI model. A page owns elements, events, auth rules, view lists
 * and navigation tags, and it links to other pages through CooPage1 and CooPage2. Each of these is
 * a virtual navigation that Entity Framework can load lazily while its context is alive.
 */
namespace CyvaVel.Data.Mapping
{
    using System;
    using System.Collections.Generic;
    
    public partial class CooPage
    {
        /// <summary>
        /// All six collections are created as empty HashSets, so a newly built page can receive
        /// child rows before it is saved.
        /// </summary>
        public CooPage()
        {
            this.CooPageElements = new HashSet<CooPageElement>();
            this.CooPageEvents = new HashSet<CooPageEvent>();
            this.CooPageAuths = new HashSet<CooPageAuth>();
            this.CooViewLists = new HashSet<CooViewList>();
            this.CooPage1 = new HashSet<CooPage>();
            this.CooNavigateTags = new HashSet<CooNavigateTag>();
        }
    
        public int ID { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> categoryId { get; set; }
        public string pageName { get; set; }
        /// <summary>
        /// pageType is a nullable short, so a page saved without a type reads back as null rather
        /// than 0.
        /// </summary>
        public Nullable<short> pageType { get; set; }
        public string pageProperty { get; set; }
        public string UIname { get; set; }
        public Nullable<bool> isEditable { get; set; }
        public Nullable<int> parentId { get; set; }
        public Nullable<int> pageOrder { get; set; }
        public Nullable<System.DateTime> t { get; set; }
        public string template { get; set; }
        public Nullable<int> dif { get; set; }
    
        public virtual ICollection<CooPageElement> CooPageElements { get; set; }
        public virtual ICollection<CooPageEvent> CooPageEvents { get; set; }
        public virtual ICollection<CooPageAuth> CooPageAuths { get; set; }
        public virtual ICollection<CooViewList> CooViewLists { get; set; }
        public virtual ICollection<CooPage> CooPage1 { get; set; }
        public virtual CooPage CooPage2 { get; set; }
        public virtual ICollection<CooNavigateTag> CooNavigateTags { get; set; }
    }
}
