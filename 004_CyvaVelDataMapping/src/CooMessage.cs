/*
 * Entity for a message row tied to a CooItem. It owns per-user CooMessageOp rows and
 * CooTagAuthList links. All three are virtual navigations, which Entity Framework can load lazily
 * while the context is alive.
 */
namespace CyvaVel.Data.Mapping
{
    using System;
    using System.Collections.Generic;
    
    public partial class CooMessage
    {
        /// <summary>
        /// Empty HashSets keep both collections non-null on a new message, so ops and tag links can
        /// be added before the message is saved.
        /// </summary>
        public CooMessage()
        {
            this.CooMessageOps = new HashSet<CooMessageOp>();
            this.CooTagAuthLists = new HashSet<CooTagAuthList>();
        }
    
        public int ID { get; set; }
        public Nullable<int> itemId { get; set; }
        public Nullable<System.Guid> creator { get; set; }
        public Nullable<int> parentId { get; set; }
        public string mContent { get; set; }
        public Nullable<System.DateTime> updateTime { get; set; }
        public Nullable<System.DateTime> createTime { get; set; }
        public Nullable<bool> isRoot { get; set; }
        public Nullable<int> status { get; set; }
        public Nullable<int> mCount { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<System.Guid> replyUser { get; set; }
        /// <summary>
        /// needFeedBack is a nullable short rather than a bool, so it may carry values other than 0
        /// and 1, or null.
        /// </summary>
        public Nullable<short> needFeedBack { get; set; }
        public Nullable<int> categoryId { get; set; }
    
        public virtual ICollection<CooMessageOp> CooMessageOps { get; set; }
        public virtual ICollection<CooTagAuthList> CooTagAuthLists { get; set; }
        public virtual CooItem CooItem { get; set; }
    }
}
