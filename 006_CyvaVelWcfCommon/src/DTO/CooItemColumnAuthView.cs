/*
 * Display variant of the column permission row. The authStr and authName strings stand where
 * roleId and userPatternId would be, and there is no t field.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooItemColumnAuthView
    {
        public int ID { get; set; }
        public int? patternId { get; set; }
        public string authStr { get; set; }
        public string authName { get; set; }
        public bool? isReadable { get; set; }
        public bool? isEditable { get; set; }
        public int? companyId { get; set; }
        public int? categoryId { get; set; }
    }
}
