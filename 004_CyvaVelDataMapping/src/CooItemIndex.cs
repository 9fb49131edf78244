/*
 * Relates an item id to an index id within a category and company; every id is nullable.
 */
using System;

namespace CyvaVel.Data.Mapping
{
    public partial class CooItemIndex
    {
        public int ID { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> categoryId { get; set; }
        public Nullable<int> indexId { get; set; }
        public Nullable<int> itemId { get; set; }
    }
}
