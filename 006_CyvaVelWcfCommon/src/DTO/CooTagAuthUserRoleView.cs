/*
 * Display form of CooTagAuthUserRoleDTO. authStr and authName strings take the place of roleId,
 * userPatternId and owner, and a non-nullable isRole bool, false by default, is added.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]    
    public class CooTagAuthUserRoleView
    {
        public int ID { get; set; }
        public Nullable<int> tagAuthId { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> categoryId { get; set; }
        public Nullable<int> authLevel { get; set; }
        public string authStr { get; set; }
        public string authName { get; set; }

        public bool isRole { get; set; }
    }
}
