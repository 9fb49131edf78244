/*
 * Entity for one status value inside a CooStatusGroup. It is ordered by statusOrder and scoped by
 * company, category and pattern, with two spare strings. The group link is a virtual navigation
 * that may load lazily.
 */
namespace CyvaVel.Data.Mapping
{
    using System;
    
    public partial class CooStatu
    {
        public int ID { get; set; }
        public string statusName { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> categoryId { get; set; }
        public Nullable<int> statusOrder { get; set; }
        public Nullable<int> patternId { get; set; }
        public Nullable<int> parentId { get; set; }
        public Nullable<System.DateTime> t { get; set; }
        public Nullable<int> stype { get; set; }
        public string data1 { get; set; }
        public string data2 { get; set; }
        public Nullable<int> groupId { get; set; }
    
        public virtual CooStatusGroup CooStatusGroup { get; set; }
    }
}
