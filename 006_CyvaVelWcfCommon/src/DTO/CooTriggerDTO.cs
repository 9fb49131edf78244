/*
 * Trigger definition for a categoryId, with names, a triggerSource string and a nullable
 * triggerType. triggerBefore is a nullable flag, so null is a separate state from false.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooTriggerDTO
    {
        public int ID { get; set; }
        public int? categoryId { get; set; }
        public string pName { get; set; }
        public string eName { get; set; }
        public int? companyId { get; set; }
        public string triggerSource { get; set; }
        public int? triggerType { get; set; }
        public DateTime? t { get; set; }
        public bool? triggerBefore { get; set; }
    }
}
