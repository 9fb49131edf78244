/*
 * Serializable records describing searches. SearchCondition filters by pattern with one or two
 * values and an operation code, and GroupCondition describes grouping and ordering. SearchView is
 * a condition stated by names and a string value, and LogSearchCondition filters by a pname
 * string.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class SearchCondition
    {
        public int patternId { get; set; }        
        /// <summary>
        /// Typed as object, so any value type fits. val2 is set only by the eight-argument
        /// constructor.
        /// </summary>
        public object val1 { get; set; } 
        public object val2  { get; set; }
        public int findex { get; set; }
        public int operation { get; set; }
        public int pTypeId { get; set; }
        public Nullable<int> orderBy { get; set; }
        public Nullable<int> categoryId { get; set; }
        public Nullable<int> otherCategoryId { get; set; }
        public string pName { get; set; }
        
        public SearchCondition() {        
        }

        /// <summary>
        /// Single-value form that leaves val2 null, findex 0, and otherCategoryId and pName null.
        /// For example, new SearchCondition(5, "x", 1, 2, null, 3) gives patternId 5, val1 "x",
        /// operation 1, pTypeId 2, orderBy null and categoryId 3.
        /// </summary>
        public SearchCondition(int pid, Object v1, int op, int ptid, Nullable<int> order,Nullable<int> cid) 
        {
            this.patternId = pid;
            this.val1 = v1;
            this.operation = op;
            this.pTypeId = ptid;
            this.orderBy = order;
            this.categoryId = cid;
        }

        /// <summary>
        /// Two-value form that also sets findex. otherCategoryId and pName still stay null and can
        /// only be set through their properties.
        /// </summary>
        public SearchCondition(int pid, Object v1, Object v2, int finx, int op, int ptid, Nullable<int> order, Nullable<int> cid)
        {
            this.patternId = pid;
            this.val1 = v1;
            this.val2 = v2;
            this.findex = finx;
            this.operation = op;
            this.pTypeId = ptid;
            this.orderBy = order;
            this.categoryId = cid;
        }
    }

    [Serializable]
    public class GroupCondition
    {
        public int patternId { get; set; }        
        public int findex { get; set; }                      
        public int pTypeId { get; set; }
        /// <summary>
        /// A nullable bool here but a nullable int in SearchCondition, so one cannot be copied into
        /// the other directly.
        /// </summary>
        public Nullable<bool> orderBy { get; set; }
        public int Format { get; set; }
        public int GroupBy { get; set; }
        public int orderType { get; set; }
    }

    [Serializable]
    public class SearchView
    {
        public string categoryName { get; set; }
        public string eName { get; set; }
        /// <summary>
        /// Holds the value as a string, unlike SearchCondition's object values, and names the field
        /// by categoryName and eName rather than by ids.
        /// </summary>
        public string val { get; set; }
        public int operation { get; set; }
        public int findex { get; set; }
        public Nullable<int>  orderBy { get; set; }
    }

    [Serializable]
    public class LogSearchCondition
    {
        /// <summary>
        /// Names the field by the pname string instead of a patternId. Only the default constructor
        /// exists, so every value is set through properties.
        /// </summary>
        public string pname { get; set; }
        public object val1 { get; set; }
        public object val2 { get; set; }
        public int operation { get; set; }
        public Nullable<int> orderBy { get; set; }
    }   
}
