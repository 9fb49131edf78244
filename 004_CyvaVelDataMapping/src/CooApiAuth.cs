/*
 * Ties a role Guid and company id to one CooItemAuth; itemAuthId and the CooItemAuth reference are
 * set independently.
 */
using System;

namespace CyvaVel.Data.Mapping
{
    public partial class CooApiAuth
    {
        public int ID { get; set; }
        public Nullable<int> itemAuthId { get; set; }
        public Nullable<System.Guid> roleId { get; set; }
        public Nullable<int> companyId { get; set; }
    
        public virtual CooItemAuth CooItemAuth { get; set; }
    }
}
