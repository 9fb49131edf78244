/*
 * Carries a serializable form of an item: every scalar of CooItem under the same name and type,
 * plus lists of AttachmentDTO and CooItemJoinDTO objects in place of CooItem's related-object
 * collections. It has no constructor, so both lists stay null until assigned. CooItemListDTO holds
 * a list of these.
 */
using System;
using System.Collections.Generic;
using CyvaVel.WcfCommon.DTO;

namespace CyvaVel.Data
{
    /// <summary>
    /// Serializable marks the type for formatter-based serialization, which writes the backing
    /// field of every auto-property; a referenced object whose type lacks the mark makes that
    /// serialization fail.
    /// </summary>
    [Serializable]
    public class CooItemDTO
    {
        public int ID { get; set; }
        public Nullable<int> parentId { get; set; }
        public Nullable<int> status { get; set; }
        public Nullable<int> depth { get; set; }
        public Nullable<int> companyId { get; set; }
        public string stringSET { get; set; }
        public string wikiSET { get; set; }
        public string statGroupSET { get; set; }
        public Nullable<int> categoryId { get; set; }
        public Nullable<int> workflowId { get; set; }
        public string userGroupSET { get; set; }
        public string boolSET { get; set; }
        public string attachmentSET { get; set; }
        public string tagSET { get; set; }
        public Nullable<int> indexId { get; set; }
        public Nullable<int> rootId { get; set; }
        public Nullable<double> treeIndex { get; set; }
        public Nullable<System.DateTime> t { get; set; }
        public string intSET { get; set; }
        public string datetimeSET { get; set; }
        public string floatSET { get; set; }
        public string userSET { get; set; }
        public Nullable<int> bkSessionId { get; set; }
        /// <summary>
        /// The numbered slots match CooItem one for one: ten ints, ten decimals, ten DateTimes and
        /// five Guids, all nullable.
        /// </summary>
        public Nullable<int> i0 { get; set; }
        public Nullable<int> i1 { get; set; }
        public Nullable<int> i2 { get; set; }
        public Nullable<int> i3 { get; set; }
        public Nullable<int> i4 { get; set; }
        public Nullable<int> i5 { get; set; }
        public Nullable<int> i6 { get; set; }
        public Nullable<int> i7 { get; set; }
        public Nullable<int> i8 { get; set; }
        public Nullable<int> i9 { get; set; }
        public Nullable<decimal> f0 { get; set; }
        public Nullable<decimal> f1 { get; set; }
        public Nullable<decimal> f2 { get; set; }
        public Nullable<decimal> f3 { get; set; }
        public Nullable<decimal> f4 { get; set; }
        public Nullable<decimal> f5 { get; set; }
        public Nullable<decimal> f6 { get; set; }
        public Nullable<decimal> f7 { get; set; }
        public Nullable<decimal> f8 { get; set; }
        public Nullable<decimal> f9 { get; set; }
        public Nullable<System.DateTime> d0 { get; set; }
        public Nullable<System.DateTime> d1 { get; set; }
        public Nullable<System.DateTime> d2 { get; set; }
        public Nullable<System.DateTime> d3 { get; set; }
        public Nullable<System.DateTime> d4 { get; set; }
        public Nullable<System.DateTime> d5 { get; set; }
        public Nullable<System.DateTime> d6 { get; set; }
        public Nullable<System.DateTime> d7 { get; set; }
        public Nullable<System.DateTime> d8 { get; set; }
        public Nullable<System.DateTime> d9 { get; set; }
        public Nullable<System.Guid> g0 { get; set; }
        public Nullable<System.Guid> g1 { get; set; }
        public Nullable<System.Guid> g2 { get; set; }
        public Nullable<System.Guid> g3 { get; set; }
        public Nullable<System.Guid> g4 { get; set; }

        public Nullable<bool> isPublic { get; set; }
        public Nullable<System.Guid> groupId { get; set; }
        public Nullable<System.Guid> family { get; set; }

        /// <summary>
        /// Attachments travel as AttachmentDTO objects rather than Attachment objects, so for a
        /// non-empty list to be serialized AttachmentDTO must be serializable too.
        /// </summary>
        public List<AttachmentDTO> listAttachmentDTOs { get; set; }

        /// <summary>
        /// Joins travel as CooItemJoinDTO objects; like the attachment list this is null on a new
        /// object, so readers must check before iterating.
        /// </summary>
        public List<CooItemJoinDTO> listCooItemJoinDTOs { get; set; }
    }
}
