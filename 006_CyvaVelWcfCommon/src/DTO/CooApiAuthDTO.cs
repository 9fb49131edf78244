/*
 * Serializable record pairing a nullable itemAuthId with a nullable roleId and a nullable
 * companyId.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooApiAuthDTO
    {

        public int ID { get; set; }
        public int? itemAuthId { get; set; }
        public System.Guid? roleId { get; set; }
        public int? companyId { get; set; }

    }
   
}
