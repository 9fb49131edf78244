/*
 * Holds one user: application and user Guids, name and lowered name, mobile alias, anonymity flag,
 * last activity time, company and department ids, a family Guid and a groupIds string. It collects
 * the user's role links, auto-group entries and group memberships, each starting as an empty set.
 */
using System;

namespace CyvaVel.Data.Mapping
{
    public partial class aspnet_Users
    {
        public aspnet_Users()
        {
            this.aspnet_UsersInRoles = new System.Collections.Generic.HashSet<aspnet_UsersInRoles>();
            this.CooUsersAutoGroups = new System.Collections.Generic.HashSet<CooUsersAutoGroup>();
            this.CooUsersInGroups = new System.Collections.Generic.HashSet<CooUsersInGroup>();
        }

        public System.Guid ApplicationId { get; set; }
        public System.Guid UserId { get; set; }
        public string UserName { get; set; }
        public string LoweredUserName { get; set; }
        public string MobileAlias { get; set; }
        /// <summary>
        /// IsAnonymous and LastActivityDate are not nullable, so a new object starts with false and
        /// DateTime.MinValue rather than null.
        /// </summary>
        public bool IsAnonymous { get; set; }
        public System.DateTime LastActivityDate { get; set; }
        public Nullable<int> companyId { get; set; }
        public string xingming { get; set; }
        public Nullable<int> departmentId { get; set; }
        public Nullable<DateTime> t { get; set; }
        public Nullable<System.Guid> family { get; set; }
        /// <summary>
        /// groupIds is a plain string kept apart from CooUsersInGroups; changing the memberships
        /// does not rewrite it.
        /// </summary>
        public string groupIds { get; set; }

        public virtual System.Collections.Generic.ICollection<aspnet_UsersInRoles> aspnet_UsersInRoles { get; set; }
        public virtual System.Collections.Generic.ICollection<CooUsersAutoGroup> CooUsersAutoGroups { get; set; }
        public virtual System.Collections.Generic.ICollection<CooUsersInGroup> CooUsersInGroups { get; set; }
    }
}
