/*
 * Standalone entity describing a trigger on a category by a source string and a numeric type;
 * triggerBefore is nullable, so null, true and false are three distinct states.
 */
namespace CyvaVel.Data.Mapping
{
    using System;
    
    public partial class CooTrigger
    {
        public int ID { get; set; }
        public Nullable<int> categoryId { get; set; }
        public Nullable<int> companyId { get; set; }
        public string triggerSource { get; set; }
        public Nullable<int> triggerType { get; set; }
        public Nullable<System.DateTime> t { get; set; }
        public string eName { get; set; }
        public string pName { get; set; }
        public Nullable<bool> triggerBefore { get; set; }
    }
}
