/*
 * Pairs mainGroup and subGroup Guids within a company, with one CooCategoryGroup reference that
 * neither Guid property updates.
 */
using System;

namespace CyvaVel.Data.Mapping
{
    public partial class CooGroupSet
    {
        public int ID { get; set; }
        public Nullable<System.Guid> mainGroup { get; set; }
        public Nullable<System.Guid> subGroup { get; set; }
        public Nullable<DateTime> t { get; set; }
        public Nullable<int> companyId { get; set; }
    
        public virtual CooCategoryGroup CooCategoryGroup { get; set; }
    }
}
