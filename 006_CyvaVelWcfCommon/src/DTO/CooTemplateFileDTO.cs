/*
 * Serializable metadata for a stored file: filename, a checkSum string, updateTime, ContentSize
 * and company. Every field except ID is nullable.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooTemplateFileDTO
    {
        public int ID { get; set; }
        public string filename { get; set; }
        public string checkSum { get; set; }
        public Nullable<DateTime> updateTime { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> ContentSize { get; set; }
        public Nullable<DateTime> t { get; set; }

    }
}
