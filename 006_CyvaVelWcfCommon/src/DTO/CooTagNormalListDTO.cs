/*
 * Serializable link from an itemId to a tagNormalId that repeats tagName and tagCount. Because
 * tagCount is a plain int, it reads 0 when unset.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]    
    public class CooTagNormalListDTO
    {       
        public int ID { get; set; }
        public Nullable<int> itemId { get; set; }
        public Nullable<int> tagNormalId { get; set; }
        public string tagName { get; set; }
        public int tagCount { get; set; }
        public Nullable<DateTime> t { get; set; }
    }
}
