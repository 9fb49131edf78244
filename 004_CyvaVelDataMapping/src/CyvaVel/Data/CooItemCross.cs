/*
 * Groups a main id, a related id and a list of CooItem objects; the list is null until assigned.
 */
using System.Collections.Generic;
using CyvaVel.Data.Mapping;

namespace CyvaVel.Data
{
    public class CooItemCross
    {
        public int mainId { get; set; }
        public int relatedId { get; set; }
        public List<CooItem> list { get; set; }
    }
}
