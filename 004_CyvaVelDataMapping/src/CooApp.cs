/*
 * Holds one app with two name strings, a nullable status flag and company id, and a collection of
 * CooCategory objects.
 */
using System;

namespace CyvaVel.Data.Mapping
{
    public partial class CooApp
    {
        public CooApp()
        {
            // Starts empty rather than null, so a new CooApp can take categories at once.
            this.CooCategories = new System.Collections.Generic.HashSet<CooCategory>();
        }

        public int ID { get; set; }
        public string pName { get; set; }
        public string eName { get; set; }
        public Nullable<bool> status { get; set; }
        public Nullable<int> companyId { get; set; }
    
        public virtual System.Collections.Generic.ICollection<CooCategory> CooCategories { get; set; }
    }
}
