/*
 * Entity grouping CooStatu rows, together with the CooStatusMap rows that attach the group to item
 * patterns.
 */
namespace CyvaVel.Data.Mapping
{
    using System;
    using System.Collections.Generic;
    
    public partial class CooStatusGroup
    {
        /// <summary>
        /// Both collections start as empty HashSets, so a new group can collect statuses and maps
        /// before it is saved.
        /// </summary>
        public CooStatusGroup()
        {
            this.CooStatus = new HashSet<CooStatu>();
            this.CooStatusMaps = new HashSet<CooStatusMap>();
        }
    
        public int ID { get; set; }
        public string name { get; set; }
        /// <summary>
        /// Here t is a nullable decimal, unlike the nullable DateTime t on the other entities, so
        /// it cannot be read as a timestamp.
        /// </summary>
        public Nullable<decimal> t { get; set; }
        public Nullable<int> companyId { get; set; }
        public string ename { get; set; }
    
        public virtual ICollection<CooStatu> CooStatus { get; set; }
        public virtual ICollection<CooStatusMap> CooStatusMaps { get; set; }
    }
}
