/*
 * Standalone entity describing a template file by name, checksum, content size and update time,
 * with no navigation properties.
 */
namespace CyvaVel.Data.Mapping
{
    using System;
    
    public partial class CooTemplateFile
    {
        public int ID { get; set; }
        public string filename { get; set; }
        public string checkSum { get; set; }
        public Nullable<System.DateTime> updateTime { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> ContentSize { get; set; }
        public Nullable<System.DateTime> t { get; set; }
    }
}
