/*
 * Serializable record of an event on a page. eventSource, pName and eName are strings, and
 * eventType is a nullable int, all scoped by company.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooPageEventDTO
    {
        public int ID { get; set; }
        public Nullable<int> companyId { get; set; }
        public string eventSource { get; set; }
        public string pName { get; set; }        
        public string eName { get; set; }
        public Nullable<int> pageId { get; set; }        
        public Nullable<int> eventType { get; set; }
        public Nullable<System.DateTime> t { get; set; }
    }
}
