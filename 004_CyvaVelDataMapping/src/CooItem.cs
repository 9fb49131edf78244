/*
 * Holds one item record: parent, root, depth and treeIndex values, status, category, workflow,
 * index and company ids, eleven strings whose names end in SET, thirty-five numbered slots, a
 * public flag and group and family Guids. It refers to other CooItem objects through two
 * collections and two single references, and holds its joins and messages. CooItemDTO repeats
 * every scalar here under the same name and type.
 */
using System;

namespace CyvaVel.Data.Mapping
{
    public partial class CooItem
    {
        public CooItem()
        {
            // Four collections start empty; CooItem2 and CooItem3 are single references and remain
            // null until assigned.
            this.CooItem1 = new System.Collections.Generic.HashSet<CooItem>();
            this.CooItem11 = new System.Collections.Generic.HashSet<CooItem>();
            this.CooItemJoins = new System.Collections.Generic.HashSet<CooItemJoin>();
            this.CooMessages = new System.Collections.Generic.HashSet<CooMessage>();
        }

        public int ID { get; set; }
        /// <summary>
        /// parentId, rootId and depth are independent values; nothing in this class keeps depth
        /// consistent with the chain of parents.
        /// </summary>
        public Nullable<int> parentId { get; set; }
        public Nullable<int> status { get; set; }
        public Nullable<int> depth { get; set; }
        public Nullable<int> companyId { get; set; }
        /// <summary>
        /// The SET properties are plain strings; this class neither parses nor checks them, so
        /// their contents are whatever writers store.
        /// </summary>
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
        public Nullable<DateTime> t { get; set; }
        public string intSET { get; set; }
        public string datetimeSET { get; set; }
        public string floatSET { get; set; }
        public string userSET { get; set; }
        public Nullable<int> bkSessionId { get; set; }
        /// <summary>
        /// The numbered slots come in four runs, ten nullable ints, ten nullable decimals, ten
        /// nullable DateTimes and five nullable Guids, and CooItemDTO declares the same runs, so a
        /// slot added here must be added there too to travel with it.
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
        public Nullable<DateTime> d0 { get; set; }
        public Nullable<DateTime> d1 { get; set; }
        public Nullable<DateTime> d2 { get; set; }
        public Nullable<DateTime> d3 { get; set; }
        public Nullable<DateTime> d4 { get; set; }
        public Nullable<DateTime> d5 { get; set; }
        public Nullable<DateTime> d6 { get; set; }
        public Nullable<DateTime> d7 { get; set; }
        public Nullable<DateTime> d8 { get; set; }
        public Nullable<DateTime> d9 { get; set; }
        public Nullable<System.Guid> g0 { get; set; }
        public Nullable<System.Guid> g1 { get; set; }
        public Nullable<System.Guid> g2 { get; set; }
        public Nullable<System.Guid> g3 { get; set; }
        public Nullable<System.Guid> g4 { get; set; }

        public Nullable<bool> isPublic { get; set; }
        public Nullable<System.Guid> groupId { get; set; }
        public Nullable<System.Guid> family { get; set; }
    
        /// <summary>
        /// CooItem1 and CooItem11 hold CooItem objects and CooItem2 and CooItem3 are single CooItem
        /// references, so an item graph can loop back to itself; code that walks or serializes
        /// these references recursively has to track items already seen.
        /// </summary>
        public virtual System.Collections.Generic.ICollection<CooItem> CooItem1 { get; set; }
        public virtual CooItem CooItem2 { get; set; }
        public virtual System.Collections.Generic.ICollection<CooItem> CooItem11 { get; set; }
        public virtual CooItem CooItem3 { get; set; }
        /// <summary>
        /// Joins and messages are held as objects; nothing in this class ties them to the int ids
        /// above.
        /// </summary>
        public virtual System.Collections.Generic.ICollection<CooItemJoin> CooItemJoins { get; set; }
        public virtual System.Collections.Generic.ICollection<CooMessage> CooMessages { get; set; }
    }
}
