/*
 * Serializable page record: name, type, properties, UI name, parent link, order, template and uri,
 * scoped by company and category. Every field except ID is nullable or a string.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooPageDTO
    {
        public int ID { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> categoryId { get; set; }
        public string pageName { get; set; }
        /// <summary>
        /// pageType is a short here but an int in CooPageView, so copying into the view widens it,
        /// while copying back needs a cast.
        /// </summary>
        public Nullable<short> pageType { get; set; }
        public string pageProperty { get; set; }
        public string UIname { get; set; }
        public Nullable<bool> isEditable { get; set; }
        public Nullable<int> parentId { get; set; }
        public Nullable<int> pageOrder { get; set; }
        public Nullable<int> dif { get; set; }
        public string template { get; set; }
        public Nullable<System.DateTime> t { get; set; }
        public string uri { get; set; }
        public Nullable<int> mainId { get; set; }
        public Nullable<int> assemble { get; set; }
    }
}
