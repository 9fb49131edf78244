/*
 * Holds one attachment record: file name, path, size, content type, upload time, user and company
 * ids, an item id and a description, plus the AttachmentMap objects that each carry one Attachment
 * reference. Every scalar except ID is a string or nullable, so an unset value reads as null.
 */
using System;

namespace CyvaVel.Data.Mapping
{
    public partial class Attachment
    {
        public Attachment()
        {
            // The set starts empty rather than null, so code can add maps to a new Attachment at
            // once; the public setter can still replace it, even with null.
            this.AttachmentMaps = new System.Collections.Generic.HashSet<AttachmentMap>();
        }

        public int ID { get; set; }
        public string Filename { get; set; }
        public string FilePath { get; set; }
        public Nullable<Guid> UserId { get; set; }
        public Nullable<int> ContentSize { get; set; }
        public Nullable<DateTime> UploadDate { get; set; }
        public Nullable<int> companyId { get; set; }
        public string ContentType { get; set; }
        public string Ext { get; set; }
        public Nullable<int> itemId { get; set; }
        public string Filedesc { get; set; }
        public Nullable<DateTime> t { get; set; }
        public Nullable<System.Guid> att_identity { get; set; }
        public string ga { get; set; }
        public string gb { get; set; }
        public string gc { get; set; }
        public string g { get; set; }
    
        public virtual System.Collections.Generic.ICollection<AttachmentMap> AttachmentMaps { get; set; }
    }
}
