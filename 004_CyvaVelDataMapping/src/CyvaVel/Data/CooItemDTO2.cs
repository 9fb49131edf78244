/*
 * Carries a smaller serializable item: ID, parent, root, depth, index and treeIndex values,
 * status, category, workflow and company ids, seven of the SET strings and t. It leaves out the
 * numbered slots, intSET, datetimeSET, floatSET, userSET, bkSessionId, isPublic, groupId, family
 * and any list.
 */
using System;

namespace CyvaVel.Data
{
    [Serializable]
    public class CooItemDTO2
    {
        public int ID { get; set; }
        public Nullable<int> parentId { get; set; }
        public Nullable<int> status { get; set; }
        public Nullable<int> depth { get; set; }
        public Nullable<int> companyId { get; set; }
        public string stringSET { get; set; }
        public string wikiSET { get; set; }
        public Nullable<int> categoryId { get; set; }
        public Nullable<int> workflowId { get; set; }
        public string boolSET { get; set; }
        public string attachmentSET { get; set; }
        public string statGroupSET { get; set; }
        public string userGroupSET { get; set; }
        public string tagSET { get; set; }
        public Nullable<int> indexId { get; set; }
        public Nullable<int> rootId { get; set; }
        public Nullable<double> treeIndex { get; set; }
        public Nullable<System.DateTime> t { get; set; }
    }
}
