/*
 * Holds one DateTime value in data for an itemId and patternId. It has the same shape as the int,
 * double and Guid value rows; only the type of data differs.
 */
using System;


namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooItemDateTimeDTO
    {
        public int ID { get; set; }
        public int? companyId { get; set; }
        public int? categoryId { get; set; }
        public DateTime? data { get; set; }
        public int? itemId { get; set; }
        public int? patternId { get; set; }
        public DateTime? t { get; set; }
    }
}
