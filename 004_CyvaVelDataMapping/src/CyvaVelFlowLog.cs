namespace CyvaVel.Data.Mapping
{
    using System;
    
    public partial class CyvaVelFlowLog
    {
        /// <summary>
        /// One row per transition applied to an item; it is written separately from CyvaVelFlow,
        /// and no navigation properties enforce the link.
        /// </summary>
        public int ID { get; set; }
        public Nullable<int> tagId1 { get; set; }
        public Nullable<int> tagId2 { get; set; }
        public Nullable<System.Guid> logUser { get; set; }
        /// <summary>
        /// Stored as its own column next to t.
        /// </summary>
        public Nullable<System.DateTime> logTime { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> categoryId { get; set; }
        public Nullable<int> itemId { get; set; }
        public Nullable<System.DateTime> t { get; set; }
    }
}
