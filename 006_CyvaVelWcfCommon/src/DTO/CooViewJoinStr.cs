/*
 * Holds both sides of a join as strings: ename and categoryName, then joinEname and
 * joinCategoryName.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]    
    public class CooViewJoinStr
    {
        public string ename { get; set; }
        public string categoryName { get; set; }
        public string joinEname { get; set; }
        public string joinCategoryName { get; set; }
    }
}
