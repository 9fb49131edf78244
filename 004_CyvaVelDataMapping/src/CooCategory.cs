/*
 * Holds one category: name, order, status, eName, an optional parent category id, an app id, a
 * CooApp reference, a property string and its group links.
 */
using System;

namespace CyvaVel.Data.Mapping
{
    public partial class CooCategory
    {
        public CooCategory()
        {
            // The group links start empty so a new category can take them at once; CooApp is not
            // set and stays null.
            this.CooGroupInCategories = new System.Collections.Generic.HashSet<CooGroupInCategory>();
        }

        public int ID { get; set; }
        public Nullable<int> companyId { get; set; }
        public string categoryName { get; set; }
        public Nullable<int> cOrder { get; set; }
        public Nullable<bool> status { get; set; }
        public string eName { get; set; }
        /// <summary>
        /// parentId is a plain nullable int with no matching reference or child collection here, so
        /// finding a parent or children takes a lookup by id.
        /// </summary>
        public Nullable<int> parentId { get; set; }
        public Nullable<DateTime> t { get; set; }
        public Nullable<int> appId { get; set; }
        public string property { get; set; }
    
        public virtual CooApp CooApp { get; set; }
        public virtual System.Collections.Generic.ICollection<CooGroupInCategory> CooGroupInCategories { get; set; }
    }
}
