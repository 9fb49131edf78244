/*
 * Display form of a page permission with the same read and edit flags and scope as CooPageAuthDTO.
 * It carries authStr and authName strings in place of roleId and userPatternId.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooPageAuthView
    {
        public int ID { get; set; }
        public Nullable<int> pageId { get; set; }
        public Nullable<bool> isReadable { get; set; }
        public Nullable<bool> isEditable { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> categoryId { get; set; }
        public string authStr { get; set; }
        public string authName { get; set; }
    }
}
