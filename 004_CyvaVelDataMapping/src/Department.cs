/*
 * Entity for a department with a leader Guid, plus virtual navigations to other Department rows
 * that let departments link to one another, for example into a hierarchy alongside parentId.
 */
namespace CyvaVel.Data.Mapping
{
    using System;
    using System.Collections.Generic;
    
    public partial class Department
    {
        /// <summary>
        /// Department1 starts as an empty HashSet, so linked departments can be added to a new
        /// instance before it is saved.
        /// </summary>
        public Department()
        {
            this.Department1 = new HashSet<Department>();
        }
    
        public int ID { get; set; }
        public string departmentName { get; set; }
        public Nullable<int> parentId { get; set; }
        public string departmentDesc { get; set; }
        public Nullable<System.Guid> leader { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<System.DateTime> t { get; set; }
    
        public virtual ICollection<Department> Department1 { get; set; }
        public virtual Department Department2 { get; set; }
    }
}
