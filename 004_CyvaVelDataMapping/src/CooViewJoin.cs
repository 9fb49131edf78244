/*
 * Entity describing a join for a view. joinPatternId and joinCategoryId name the joined side, and
 * viewPatternId and baseId name the view side. nRelation is a nullable int, and only the
 * CooItemPattern navigation is exposed.
 */
namespace CyvaVel.Data.Mapping
{
    using System;
    
    public partial class CooViewJoin
    {
        public int ID { get; set; }
        public Nullable<int> categoryId { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> joinPatternId { get; set; }
        public Nullable<int> joinCategoryId { get; set; }
        public Nullable<System.DateTime> t { get; set; }
        public Nullable<int> nRelation { get; set; }
        public Nullable<int> baseId { get; set; }
        public Nullable<int> viewPatternId { get; set; }
    
        public virtual CooItemPattern CooItemPattern { get; set; }
    }
}
