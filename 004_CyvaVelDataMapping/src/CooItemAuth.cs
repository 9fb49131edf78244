/*
 * Holds one permission rule for a category within a company: read and edit flags, a role Guid and
 * role string, a group Guid, a row rule string, pName and eName, and an event type with its source
 * and description. It points to one CooItemPattern and collects the CooApiAuth entries that refer
 * to the rule.
 */
using System;

namespace CyvaVel.Data.Mapping
{
    public partial class CooItemAuth
    {
        public CooItemAuth()
        {
            this.CooApiAuths = new System.Collections.Generic.HashSet<CooApiAuth>();
        }

        public int ID { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> categoryId { get; set; }
        public string cRole { get; set; }
        /// <summary>
        /// userPatternId and the CooItemPattern reference are separate properties; changing one
        /// does not change the other.
        /// </summary>
        public Nullable<int> userPatternId { get; set; }
        /// <summary>
        /// Both flags are nullable, so each can be true, false or unset, and callers must decide
        /// how null is treated.
        /// </summary>
        public Nullable<bool> isReadable { get; set; }
        public Nullable<bool> isEditable { get; set; }
        public Nullable<System.Guid> RoleId { get; set; }
        public Nullable<DateTime> t { get; set; }
        public Nullable<System.Guid> groupId { get; set; }
        public string rowRule { get; set; }
        public string pName { get; set; }
        public string eName { get; set; }
        public Nullable<int> eventType { get; set; }
        public string eventSource { get; set; }
        public string eDesc { get; set; }
    
        public virtual CooItemPattern CooItemPattern { get; set; }
        public virtual System.Collections.Generic.ICollection<CooApiAuth> CooApiAuths { get; set; }
    }
}
