/*
 * Links one user Guid to one role Guid with an optional company id, and references both an
 * aspnet_Users and an aspnet_Roles object; the ids and the references are set separately.
 */
using System;

namespace CyvaVel.Data.Mapping
{
    public partial class aspnet_UsersInRoles
    {
        public System.Guid UserId { get; set; }
        public System.Guid RoleId { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<DateTime> t { get; set; }
    
        public virtual aspnet_Users aspnet_Users { get; set; }
        public virtual aspnet_Roles aspnet_Roles { get; set; }
    }
}
