/*
 * Serializable record of one item in a view, linked by viewId and patternId, with a vorder number
 * and an itemProperty string. Every field except ID is nullable.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]    
    public class CooViewItemDTO
    {
        public int ID { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> categoryId { get; set; }
        public Nullable<int> patternId { get; set; }
        public Nullable<int> viewId { get; set; }
        public string itemProperty { get; set; }
        public Nullable<int> vorder { get; set; }
        public Nullable<System.DateTime> t { get; set; }
    }
}
