/*
 * Serializable record of a join used by a view. It names the joined categories and patterns
 * through categoryId, joinCategoryId, joinPatternId and baseId, and the view through viewId,
 * viewPatternId and viewMainId. Every field except ID is nullable, so any of these links can be
 * absent.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]    
    public class CooViewJoinDTO
    {
        public int ID { get; set; }
        public Nullable<int> categoryId { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> joinPatternId { get; set; }
        public Nullable<int> joinCategoryId { get; set; }
        public Nullable<int> baseId { get; set; }
        public Nullable<int> viewPatternId { get; set; }    
        public Nullable<System.DateTime> t { get; set; }

        public Nullable<int> nRelation { get; set; }
        /// <summary>The two joined sides: category and field type of each.</summary>
        public Nullable<int> categoryId1 { get; set; }
        public Nullable<int> categoryId2 { get; set; }
        public Nullable<int> pTypeId1 { get; set; }
        public Nullable<int> pTypeId2 { get; set; }
        /// <summary>
        /// isOneToOne and compoundJoin are nullable bools, so readers must handle null apart from
        /// false.
        /// </summary>
        public Nullable<bool> isOneToOne { get; set; }
        public Nullable<bool> compoundJoin { get; set; }
        public Nullable<int> viewId { get; set; }
        public Nullable<int> productId { get; set; }
        public Nullable<int> v_categoryId { get; set; }
        public Nullable<int> linkId { get; set; }
        public Nullable<int> viewMainId { get; set; }
        public Nullable<int> mainCateId { get; set; }
        public Nullable<int> childCateId { get; set; }
    }
}
