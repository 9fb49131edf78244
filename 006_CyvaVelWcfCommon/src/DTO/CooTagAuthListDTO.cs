/*
 * Serializable link record pairing a messageId with a tagAuthId within a company. Every field
 * except ID is nullable.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooTagAuthListDTO
    {
        public int ID { get; set; }
        public Nullable<int> messageId { get; set; }
        public Nullable<int> tagAuthId { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<DateTime> t { get; set; }
    }
}
