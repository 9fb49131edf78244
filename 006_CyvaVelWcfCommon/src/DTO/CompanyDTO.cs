/*
 * Serializable company record with no logic: names, the Guid sadmin, a float totalSize, a salt
 * string, an allowRegister flag and a property name/value string pair. Every field except ID may
 * be null.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CompanyDTO
    {
        public int ID { get; set; }
        public string cname { get; set; }
        public string dname { get; set; }
        public Guid? sadmin { get; set; }
        public float? totalSize { get; set; }
        public string salt { get; set; }
        public bool? allowRegister { get; set; }
        public string propertyName { get; set; }
        public string propertyValuesString { get; set; }
    }
}
