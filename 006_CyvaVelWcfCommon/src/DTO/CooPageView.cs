/*
 * Read form of a page holding CooPageDTO's fields through pageOrder, without t or the later
 * fields. pageType is an int here, so a short from CooPageDTO fits without a cast.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooPageView
    {
        public int ID { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> categoryId { get; set; }
        public string pageName { get; set; }
        public Nullable<int> pageType { get; set; }
        public string pageProperty { get; set; }
        public string UIname { get; set; }
        public Nullable<bool> isEditable { get; set; }
        public Nullable<int> parentId { get; set; }
        public Nullable<int> pageOrder { get; set; }
    }
}
