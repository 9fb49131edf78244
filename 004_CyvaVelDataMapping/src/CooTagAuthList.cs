/*
 * Join entity linking one CooMessage to one CooTagAuth by messageId and tagAuthId, with
 * navigations for loading either end.
 */
namespace CyvaVel.Data.Mapping
{
    using System;
    
    public partial class CooTagAuthList
    {
        public int ID { get; set; }
        public Nullable<int> messageId { get; set; }
        public Nullable<int> tagAuthId { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<System.DateTime> t { get; set; }
    
        public virtual CooMessage CooMessage { get; set; }
        public virtual CooTagAuth CooTagAuth { get; set; }
    }
}
