/*
 * Entity placing a CooItemPattern on a CooPage, ordered by eorder, with a free-text property
 * string; both navigations are virtual, so reading them may trigger a query when lazy loading is
 * enabled.
 */
namespace CyvaVel.Data.Mapping
{
    using System;
    
    public partial class CooPageElement
    {
        public int ID { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> categoryId { get; set; }
        public Nullable<int> patternId { get; set; }
        public Nullable<int> pageId { get; set; }
        public Nullable<int> eorder { get; set; }
        public Nullable<System.DateTime> t { get; set; }
        public Nullable<bool> isRelated { get; set; }
        public string property { get; set; }
    
        public virtual CooPage CooPage { get; set; }
        public virtual CooItemPattern CooItemPattern { get; set; }
    }
}
