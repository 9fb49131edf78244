/*
 * Entity attaching a CooStatusGroup to a CooItemPattern within a category and company; depth and
 * init are nullable values stored on the link, and both navigations are virtual.
 */
namespace CyvaVel.Data.Mapping
{
    using System;
    
    public partial class CooStatusMap
    {
        public int ID { get; set; }
        public Nullable<int> patternId { get; set; }
        public Nullable<int> categoryId { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> groupId { get; set; }
        public Nullable<int> depth { get; set; }
        public Nullable<bool> init { get; set; }
        public Nullable<System.DateTime> t { get; set; }
    
        public virtual CooStatusGroup CooStatusGroup { get; set; }
        public virtual CooItemPattern CooItemPattern { get; set; }
    }
}
