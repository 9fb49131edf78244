/*
 * Entity Framework entity for a menu row. Scalar properties map columns, and the nullable types
 * let those columns hold NULL. The virtual navigation properties link a menu to other CooMenu rows
 * and to its CooMenuAuth grants, and Entity Framework loads them on first access when lazy loading
 * is on.
 */
namespace CyvaVel.Data.Mapping
{
    using System;
    using System.Collections.Generic;
    
    public partial class CooMenu
    {
        /// <summary>
        /// Both collections start as empty HashSets, so code can add linked menus or auth rows to a
        /// new instance before it is saved or loaded.
        /// </summary>
        public CooMenu()
        {
            this.CooMenu1 = new HashSet<CooMenu>();
            this.CooMenuAuths = new HashSet<CooMenuAuth>();
        }
    
        /// <summary>
        /// ID is the only non-nullable scalar, so it reads 0 on a new instance until a value is
        /// assigned or loaded.
        /// </summary>
        public int ID { get; set; }
        public string pName { get; set; }
        public string eName { get; set; }
        public string url { get; set; }
        public Nullable<int> morder { get; set; }
        public string icon { get; set; }
        public Nullable<int> parentId { get; set; }
        public Nullable<bool> isMobile { get; set; }
        public Nullable<int> companyId { get; set; }
        public string mcExt1 { get; set; }
        public string mcExt2 { get; set; }
        public string mcExt3 { get; set; }
        public Nullable<int> miExt1 { get; set; }
        public Nullable<int> miExt2 { get; set; }
        public Nullable<int> miExt3 { get; set; }
        public Nullable<System.DateTime> t { get; set; }
        public string property { get; set; }
    
        public virtual ICollection<CooMenu> CooMenu1 { get; set; }
        public virtual CooMenu CooMenu2 { get; set; }
        public virtual ICollection<CooMenuAuth> CooMenuAuths { get; set; }
    }
}
