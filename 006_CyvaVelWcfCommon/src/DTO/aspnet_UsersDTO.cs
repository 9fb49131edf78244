/*
 * Serializable user record: application and user Guids, the name as given and in lowered form, a
 * mobile alias, an anonymity flag and the last activity time, plus nullable companyId,
 * departmentId, family Guid and t, and xingming.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
        [Serializable]
    public class aspnet_UsersDTO
    {
        public System.Guid ApplicationId { get; set; }
        public System.Guid UserId { get; set; }
        public string UserName { get; set; }
        public string LoweredUserName { get; set; }
         public string MobileAlias { get; set; }
        
        public bool IsAnonymous { get; set; }
        public DateTime LastActivityDate { get; set; }
        public int? companyId { get; set; }
        public string xingming { get; set; }
        public int? departmentId { get; set; }
        public Guid? family { get; set; }  
        public DateTime? t { get; set; }  
    }
   
}
