/*
 * Bundles CooItemDTO objects with an itemCount and a statistics string; itemCount is set on its
 * own and is not derived from listItems.
 */
using System;
using System.Collections.Generic;

namespace CyvaVel.Data
{
    [Serializable]
    public class CooItemListDTO
    {
        public List<CooItemDTO> listItems { get; set; }
        public int itemCount { get; set; }
        public string StatisticsSTR { get; set; }
    }
}
