/*
 * Export form of a status. It has CooStatusDTO's fields without data1, data2 or groupId, and adds
 * a parentStatusName string beside the numeric parentId.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooStatusExportDTO
    {
        public int ID { get; set; }
        public string statusName { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> categoryId { get; set; }
        public Nullable<int> statusOrder { get; set; }
        public Nullable<int> patternId { get; set; }
        public Nullable<int> parentId { get; set; }
        public Nullable<int> stype { get; set; }
        public Nullable<System.DateTime> t { get; set; }
        public string parentStatusName { get; set; }
    }
}
