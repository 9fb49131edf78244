/*
 * Serializable log entry pairing tagId1 and tagId2 with an itemId. It records logUser and logTime,
 * is scoped by category and company, and also holds t.
 */
using System;
namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CyvaVelFlowLogDTO
    {
        public int ID { get; set; }
        public Nullable<int> tagId1 { get; set; }
        public Nullable<int> tagId2 { get; set; }
        public Nullable<Guid> logUser { get; set; }
        public Nullable<DateTime> logTime { get; set; }
        public Nullable<int> categoryId { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> itemId { get; set; }
        public Nullable<System.DateTime> t { get; set; }
    }
}
