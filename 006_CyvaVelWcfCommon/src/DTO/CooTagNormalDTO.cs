/*
 * Serializable tag record with a name, note, count and color string, scoped by company and
 * category. tagCount is nullable here but a plain int in CooTagNormalListDTO.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooTagNormalDTO
    {
        public int ID { get; set; }
        public string tagName { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> tagCount { get; set; }
        public string tagNote { get; set; }
        public Nullable<int> categoryId { get; set; }
        public string color { get; set; }
        public Nullable<DateTime> t { get; set; }
    }
}
