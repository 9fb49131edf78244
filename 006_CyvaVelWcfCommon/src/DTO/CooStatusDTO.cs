/*
 * Serializable status record: statusName, statusOrder, an optional parentId and groupId, stype,
 * and data1 and data2 strings, scoped by company, category and pattern. Every field except ID is
 * nullable or a string, so a record can hold only its ID.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooStatusDTO
    {
        public int ID { get; set; }
        public string statusName { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> categoryId { get; set; }        
        public Nullable<int> statusOrder { get; set; }
        public Nullable<int> patternId { get; set; }
        public Nullable<int> parentId { get; set; }
        public Nullable<int> stype { get; set; }
        public string data1 { get; set; }
        public string data2 { get; set; }
        public Nullable<int> groupId { get; set; }
        public Nullable<System.DateTime> t { get; set; }
    }
}
