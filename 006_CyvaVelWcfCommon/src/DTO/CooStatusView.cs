/*
 * Read form of a status with CooStatusDTO's core fields, without data1, data2, groupId or t. It
 * adds UserId as a string, whereas CyvaVelFlowDTO keeps its userId as a Guid.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooStatusView
    {
        public Nullable<int> stype { get; set; }
        public int ID { get; set; }
        public string statusName { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> categoryId { get; set; } 
        public Nullable<int> statusOrder { get; set; }
        public Nullable<int> patternId { get; set; }
        public Nullable<int> parentId { get; set; }
        public string UserId { get; set; }
    }
}
