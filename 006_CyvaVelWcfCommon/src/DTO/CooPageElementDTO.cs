/*
 * Serializable record of one page element, linked to a page through pageId and to a pattern
 * through patternId, and scoped by company and category. All links are nullable, so an element can
 * be stored without a page.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooPageElementDTO
    {
        public int ID { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> categoryId { get; set; }
        public Nullable<int> patternId { get; set; }
        public Nullable<int> pageId { get; set; }
        public Nullable<int> eorder { get; set; }
        public Nullable<System.DateTime> t { get; set; }
        public string property { get; set; }
        public Nullable<bool> isRelated { get; set; }
        /// <summary>
        /// Kind of element (the search form reads types 0 and 2).
        /// </summary>
        public Nullable<int> pTypeId { get; set; }
    }
}
