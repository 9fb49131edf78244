/*
 * Serializable record tying an attachment to an item and a category within a company, with the
 * free text fields ga, gb, gc and g, two nullable Guids and a nullable time t.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
  [Serializable]
    public class AttachmentMapDTO
    {
        public int ID { get; set; }
        public int? itemId { get; set; }
        public int? attachmentId { get; set; }
        public int? categoryId { get; set; }
        public int? companyId { get; set; }
        public string ga { get; set; }
        public string gb { get; set; }
        public string gc { get; set; }
        public string g { get; set; }
        public Guid? att_identity { get; set; }
        public Guid? server_identity { get; set; }
        public DateTime? t { get; set; }
    }
   
}
