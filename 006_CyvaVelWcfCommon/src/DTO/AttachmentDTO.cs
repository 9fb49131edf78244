/*
 * Carries one attachment record across the service boundary. Every property except ID is nullable,
 * so null means a field was not supplied, not zero or false.
 */
using System;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    /// <summary>
    /// With DataContract and an empty namespace, DataContractSerializer writes only the DataMember
    /// properties, using unqualified element names. Serializable serves the binary and SOAP
    /// formatters.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class AttachmentDTO
    {
        [DataMember]
        public int ID { get; set; }
        [DataMember]
        public string Filename { get; set; }
        [DataMember]
        public string FilePath { get; set; }
        [DataMember]
        public Guid? UserId { get; set; }
        [DataMember]
        public int? ContentSize { get; set; }
        [DataMember]
        public DateTime? UploadDate { get; set; }
        [DataMember]
        public int? companyId { get; set; }
        [DataMember]
        public string ContentType { get; set; }
        [DataMember]
        public string Ext { get; set; }
        [DataMember]
        public int? itemId { get; set; }
        [DataMember]
        public string Filedesc { get; set; }
        [DataMember]
        public string ga { get; set; }
        [DataMember]
        public string gb { get; set; }
        [DataMember]
        public string gc { get; set; }
        [DataMember]
        public string g { get; set; }
        [DataMember]
        public Guid? att_identity { get; set; }
        [DataMember]
        public DateTime? t { get; set; }
    }
}
