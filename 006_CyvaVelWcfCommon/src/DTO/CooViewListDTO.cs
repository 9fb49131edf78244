/*
 * Serializable record of a panel on a page: panelName, a panelProperty string and a vorder number,
 * linked by pageId and scoped by company and category.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]    
    public class CooViewListDTO
    {
        public int ID { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> categoryId { get; set; }
        public string panelName { get; set; }
        public string panelProperty { get; set; }
        public Nullable<int> vorder { get; set; }
        public Nullable<int> pageId { get; set; }
        public Nullable<System.DateTime> t { get; set; }
    }
}
