/*
 * Entity placing one CooItemPattern inside a CooViewList, ordered by vorder, with a free-text
 * itemProperty; viewId and patternId are nullable, so an item may exist without either link set.
 */
namespace CyvaVel.Data.Mapping
{
    using System;
    
    public partial class CooViewItem
    {
        public int ID { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> categoryId { get; set; }
        public Nullable<int> patternId { get; set; }
        public Nullable<int> viewId { get; set; }
        public string itemProperty { get; set; }
        public Nullable<int> vorder { get; set; }
        public Nullable<System.DateTime> t { get; set; }
    
        public virtual CooViewList CooViewList { get; set; }
        public virtual CooItemPattern CooItemPattern { get; set; }
    }
}
