/*
 * Per-column permission row with nullable read and edit flags for a patternId. It is keyed by a
 * roleId or userPatternId within a category and company.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooItemColumnAuthDTO
    {
        public int ID { get; set; }
        public int? patternId { get; set; }
        public Guid? roleId { get; set; }
        public int? userPatternId { get; set; }
        public bool? isReadable { get; set; }
        public bool? isEditable { get; set; }
        public int? companyId { get; set; }
        public int? categoryId { get; set; }
        public DateTime? t { get; set; }
    }
}
