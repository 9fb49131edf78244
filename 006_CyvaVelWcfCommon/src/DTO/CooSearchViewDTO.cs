/*
 * Serializable record tying a patternId to a controlProperty string, scoped by company and
 * category. Every field except ID may be null.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooSearchViewDTO
    {
        public int ID { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> categoryId { get; set; }
        public Nullable<int> patternId { get; set; }        
        public string controlProperty { get; set; }
    }
}
