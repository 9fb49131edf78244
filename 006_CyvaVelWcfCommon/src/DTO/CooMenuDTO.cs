/*
 * Menu entry with display names, a url, an icon, a morder value and an isMobile flag; parentId has
 * the same int type as ID. The mcExt1 to mcExt3 strings and miExt1 to miExt3 nullable ints carry
 * extra values whose meaning this class does not define.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooMenuDTO
    {
        public int ID { get; set; }
        public string pName { get; set; }
        public string eName { get; set; }
        public string url { get; set; }
        public int? morder { get; set; }
        public string icon { get; set; }
        public int? parentId { get; set; }
        public bool? isMobile { get; set; }
        public int? companyId { get; set; }
        public string property { get; set; }
        public string mcExt1 { get; set; }
        public string mcExt2 { get; set; }
        public string mcExt3 { get; set; }
        public int? miExt1 { get; set; }
        public int? miExt2 { get; set; }
        public int? miExt3 { get; set; }
        public DateTime? t { get; set; }
    }
}
