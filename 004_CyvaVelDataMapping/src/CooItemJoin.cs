/*
 * Pairs a base id and a join id, each with its own category id, in one company, and carries a
 * single CooItem reference that neither id updates.
 */
using System;

namespace CyvaVel.Data.Mapping
{
    public partial class CooItemJoin
    {
        public int ID { get; set; }
        public Nullable<int> baseId { get; set; }
        public Nullable<int> joinId { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> joinCategoryId { get; set; }
        public Nullable<DateTime> t { get; set; }
        public Nullable<int> baseCategoryId { get; set; }
    
        public virtual CooItem CooItem { get; set; }
    }
}
