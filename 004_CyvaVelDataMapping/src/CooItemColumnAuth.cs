/*
 * Holds read and edit flags for a pattern id and a user pattern id, scoped by company, category
 * and role, with one CooItemPattern reference. Each flag has three states: true, false or null.
 */
using System;

namespace CyvaVel.Data.Mapping
{
    public partial class CooItemColumnAuth
    {
        public int ID { get; set; }
        public Nullable<int> patternId { get; set; }
        public Nullable<int> userPatternId { get; set; }
        public Nullable<bool> isReadable { get; set; }
        public Nullable<bool> isEditable { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> categoryId { get; set; }
        public Nullable<System.Guid> roleId { get; set; }
        public Nullable<DateTime> t { get; set; }
    
        public virtual CooItemPattern CooItemPattern { get; set; }
    }
}
