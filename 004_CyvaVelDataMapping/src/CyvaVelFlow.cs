/*
 * Entity for a flow rule pairing two tags, tagId1 and tagId2, on a CooItemPattern, scoped by
 * company, category and role. It also carries string fields for cc, inform and content user
 * patterns, a creator pattern id, a notify flag and a user Guid.
 */
namespace CyvaVel.Data.Mapping
{
    using System;
    
    public partial class CyvaVelFlow
    {
        public int ID { get; set; }
        public Nullable<int> tagId1 { get; set; }
        public Nullable<int> tagId2 { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> categoryId { get; set; }
        public Nullable<int> patternId { get; set; }
        public Nullable<System.Guid> roleId { get; set; }
        public Nullable<System.DateTime> t { get; set; }
        public Nullable<bool> departmentInherit { get; set; }
        /// <summary>
        /// ccUserPats, informUserPats, contentPats and ccUsers are single string columns, so any
        /// list they hold is stored and read back as one value.
        /// </summary>
        public string ccUserPats { get; set; }
        public string informUserPats { get; set; }
        public string contentPats { get; set; }
        public string ccUsers { get; set; }
        public Nullable<int> createUserPat { get; set; }
        public Nullable<bool> notifyFlag { get; set; }
        public Nullable<System.Guid> userId { get; set; }
    
        public virtual CooItemPattern CooItemPattern { get; set; }
    }
}
