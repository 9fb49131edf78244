/*
 * Entity granting read and edit flags on one CooPage to a role Guid or a user pattern id, within a
 * company and category; each flag is nullable, so a missing value is distinct from false.
 */
namespace CyvaVel.Data.Mapping
{
    using System;
    
    public partial class CooPageAuth
    {
        public int ID { get; set; }
        public Nullable<int> pageId { get; set; }
        public Nullable<System.Guid> roleId { get; set; }
        public Nullable<int> userPatternId { get; set; }
        public Nullable<bool> isReadable { get; set; }
        public Nullable<bool> isEditable { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> categoryId { get; set; }
        public Nullable<System.DateTime> t { get; set; }
    
        public virtual CooPage CooPage { get; set; }
    }
}
