/*
 * Serializable record linking tagId1 and tagId2 to a role, pattern and user, scoped by company and
 * category. The cc, inform and content targets are held as single strings, not lists, so their
 * format is fixed by the code that writes them. departmentInherit and notifyFlag are nullable
 * bools.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CyvaVelFlowDTO
    {
        public int ID { get; set; }
        public Nullable<int> tagId1 { get; set; }
        public Nullable<int> tagId2 { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> categoryId { get; set; }
        public Nullable<int> patternId { get; set; }
        public Nullable<Guid> roleId { get; set; }
        public Nullable<DateTime> t { get; set; }
        public Nullable<bool> departmentInherit { get; set; }
        public string ccUserPats { get; set; }
        public string informUserPats { get; set; }
        public string contentPats { get; set; }
        public string ccUsers { get; set; }
        public Nullable<int> createUserPat { get; set; }
        public Nullable<bool> notifyFlag { get; set; }
        public Nullable<Guid> userId { get; set; }
    }
}
