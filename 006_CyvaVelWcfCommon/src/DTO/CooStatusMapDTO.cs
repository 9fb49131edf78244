/*
 * Serializable record tying a pattern to a groupId, with a depth number and an init flag, scoped
 * by company and category. Every field except ID is nullable.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooStatusMapDTO
    {
        public int ID { get; set; }
        public Nullable<int> patternId { get; set; }
        public Nullable<int> groupId { get; set; }
        public Nullable<int> depth { get; set; }
        public Nullable<int> categoryId { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<System.DateTime> t { get; set; }
        public Nullable<bool> init { get; set; }
    }
}
