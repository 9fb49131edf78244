/*
 * Serializable record tying a page to a roleId Guid and a userPatternId int, with isReadable and
 * isEditable flags, scoped by company and category. Every field except ID may be null.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooPageAuthDTO
    {
        public int ID { get; set; }
        public Nullable<int> pageId { get; set; }
        public Nullable<Guid> roleId { get; set; }
        public Nullable<int> userPatternId { get; set; }
        public Nullable<bool> isReadable { get; set; }
        public Nullable<bool> isEditable { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> categoryId { get; set; }
        public Nullable<System.DateTime> t { get; set; }
    }
}
