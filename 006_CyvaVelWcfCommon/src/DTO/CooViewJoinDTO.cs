using System;

namespace CyvaVel.WcfCommon.DTO
{
    /// <summary>
    /// Joins a pattern from another category into a view built on baseId.
    /// </summary>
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

        /// <summary>
        /// Nullable; its values are not defined by this type.
        /// </summary>
        public Nullable<int> nRelation { get; set; }
    }
}
