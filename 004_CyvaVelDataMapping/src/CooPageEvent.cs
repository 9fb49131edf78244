/*
 * Entity describing an event on a CooPage, identified by a source string and a numeric eventType,
 * with two name strings; its only navigation is back to its page.
 */
namespace CyvaVel.Data.Mapping
{
    using System;
    
    public partial class CooPageEvent
    {
        public int ID { get; set; }
        public Nullable<int> companyId { get; set; }
        public string eventSource { get; set; }
        public Nullable<int> pageId { get; set; }
        public Nullable<int> eventType { get; set; }
        public Nullable<System.DateTime> t { get; set; }
        public string eName { get; set; }
        public string pName { get; set; }
    
        public virtual CooPage CooPage { get; set; }
    }
}
