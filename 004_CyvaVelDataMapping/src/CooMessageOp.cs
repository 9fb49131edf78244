/*
 * Entity recording, for one user Guid and one CooMessage, whether that user has read or replied;
 * both flags are nullable, so an unset flag is distinct from false.
 */
namespace CyvaVel.Data.Mapping
{
    using System;
    
    public partial class CooMessageOp
    {
        public int ID { get; set; }
        public Nullable<int> messageId { get; set; }
        public Nullable<System.Guid> mUser { get; set; }
        public Nullable<bool> isRead { get; set; }
        public Nullable<bool> isReply { get; set; }
        public Nullable<int> companyId { get; set; }
    
        public virtual CooMessage CooMessage { get; set; }
    }
}
