/*
 * Serializable record assigning a user Guid to a role Guid, with a nullable companyId and time t.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class aspnet_UsersInRolesDTO
    {
        public System.Guid UserId { get; set; }
        public System.Guid RoleId { get; set; }
        public int? companyId { get; set; }

        public DateTime? t { get; set; }     
    }
   
}
