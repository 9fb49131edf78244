/*
 * Export form of a page. It has CooPageDTO's fields through pageOrder, plus t, but none of dif,
 * template, uri, mainId or assemble. It adds parentPageName and categoryName strings beside the
 * numeric parentId and categoryId.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooPageExportDTO
    {
        public int ID { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> categoryId { get; set; }
        public string pageName { get; set; }
        public Nullable<short> pageType { get; set; }
        public string pageProperty { get; set; }
        public string UIname { get; set; }
        public Nullable<bool> isEditable { get; set; }
        public Nullable<int> parentId { get; set; }
        public Nullable<int> pageOrder { get; set; }
        public Nullable<System.DateTime> t { get; set; }
        public string parentPageName { get; set; }
        public string categoryName { get; set; }
    }
}
