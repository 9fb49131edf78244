/*
 * Serializable tag record with tagName, tagNote, tagCount and a tagGroupId, scoped by company and
 * category. Every field except ID may be null.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooTagAuthDTO
    {
        public int ID { get; set; }
        public string tagName { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> tagGroupId { get; set; }
        public string tagNote { get; set; }
        public Nullable<int> tagCount { get; set; }
        public Nullable<int> categoryId { get; set; }
        public Nullable<DateTime> t { get; set; }
    }
}
