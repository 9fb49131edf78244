/*
 * Pairs a role Guid with a category id and a company id; all three may be null.
 */
using System;

namespace CyvaVel.Data.Mapping
{
    public partial class CooCategoryAuth
    {
        public int ID { get; set; }
        public Nullable<int> categoryId { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<System.Guid> roleId { get; set; }
        public Nullable<DateTime> t { get; set; }
    }
}
