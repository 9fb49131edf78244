/*
 * Holds one company record: two name strings, a nullable Guid, a nullable float total, a salt
 * string, a register flag, and one property name with a string of values.
 */
using System;

namespace CyvaVel.Data.Mapping
{
    public partial class Company
    {
        public int ID { get; set; }
        public string cname { get; set; }
        public string dname { get; set; }
        public Nullable<System.Guid> sadmin { get; set; }
        public Nullable<float> totalSize { get; set; }
        public string salt { get; set; }
        public Nullable<bool> allowRegister { get; set; }
        public string propertyName { get; set; }
        public string propertyValuesString { get; set; }
    }
}
