/*
 * Links an attachment id to item, category and company ids and carries one Attachment reference.
 * attachmentId and the Attachment reference are separate properties: setting one leaves the other
 * unchanged.
 */
using System;

namespace CyvaVel.Data.Mapping
{
    public partial class AttachmentMap
    {
        public int ID { get; set; }
        public Nullable<int> itemId { get; set; }
        public Nullable<int> attachmentId { get; set; }
        public Nullable<int> categoryId { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<DateTime> t { get; set; }
        public Nullable<System.Guid> att_identity { get; set; }
        public Nullable<System.Guid> server_identity { get; set; }
        public string ga { get; set; }
        public string gb { get; set; }
        public string gc { get; set; }
        public string g { get; set; }
    
        public virtual Attachment Attachment { get; set; }
    }
}
