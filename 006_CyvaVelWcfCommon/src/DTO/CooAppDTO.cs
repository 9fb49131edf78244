/*
 * Serializable app record holding two name strings, a nullable status flag and a nullable
 * companyId.
 */
using System;


namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooAppDTO
    {
        public int ID { get; set; }
        public string pName { get; set; }
        public string eName { get; set; }
        public bool? status { get; set; }
        public int? companyId { get; set; }
    }
}
