/*
 * Entity for a panel on a CooPage, ordered by vorder among that page's panels; it holds its
 * CooViewItem rows in a collection with a singular name.
 */
namespace CyvaVel.Data.Mapping
{
    using System;
    using System.Collections.Generic;
    
    public partial class CooViewList
    {
        /// <summary>
        /// The CooViewItem collection starts as an empty HashSet, so items can be added to a new
        /// panel before it is saved.
        /// </summary>
        public CooViewList()
        {
            this.CooViewItem = new HashSet<CooViewItem>();
        }
    
        public int ID { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> categoryId { get; set; }
        public string panelName { get; set; }
        public string panelProperty { get; set; }
        public Nullable<int> vorder { get; set; }
        public Nullable<int> pageId { get; set; }
        public Nullable<System.DateTime> t { get; set; }
    
        public virtual ICollection<CooViewItem> CooViewItem { get; set; }
        public virtual CooPage CooPage { get; set; }
    }
}
