/*
 * Serializable record linking a nullable category ID to a nullable group Guid, with a nullable
 * time t and companyId.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooGroupInCategoryDTO
    {
        public int ID { get; set; }

        public int? categoryId { get; set; }
        public Guid? groupId { get; set; }
        public DateTime? t { get; set; }
        public int? companyId { get; set; }
      
    }
   
}
