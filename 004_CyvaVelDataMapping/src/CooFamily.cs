/*
 * Pairs a family Guid with a role Guid and a company id, each of them nullable.
 */
using System;

namespace CyvaVel.Data.Mapping
{
    public partial class CooFamily
    {
        public int ID { get; set; }
        public Nullable<System.Guid> familyId { get; set; }
        public Nullable<System.Guid> roleId { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<DateTime> t { get; set; }
    }
}
