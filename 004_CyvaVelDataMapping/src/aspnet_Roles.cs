/*
 * Holds one role: application and role Guids, the role name and its lowered form, a description,
 * optional company and category ids, and the user-role links that point at the role.
 */
using System;

namespace CyvaVel.Data.Mapping
{
    public partial class aspnet_Roles
    {
        public aspnet_Roles()
        {
            this.aspnet_UsersInRoles = new System.Collections.Generic.HashSet<aspnet_UsersInRoles>();
        }

        public System.Guid ApplicationId { get; set; }
        public System.Guid RoleId { get; set; }
        public string RoleName { get; set; }
        /// <summary>
        /// LoweredRoleName is stored apart from RoleName, so changing one leaves the other as it
        /// was.
        /// </summary>
        public string LoweredRoleName { get; set; }
        public string Description { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> categoryId { get; set; }
        public Nullable<DateTime> t { get; set; }
    
        public virtual System.Collections.Generic.ICollection<aspnet_UsersInRoles> aspnet_UsersInRoles { get; set; }
    }
}
