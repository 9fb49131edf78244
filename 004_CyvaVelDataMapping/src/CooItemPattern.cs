/*
 * Describes one pattern within a category and company: pName and eName, a type id and order, a
 * validator string, required, disabled and uniqueness flags, a sort statistic number and a
 * property string. It collects the column rules, page elements, view items, flows, view joins,
 * item rules and status maps that refer to it.
 */
using System;

namespace CyvaVel.Data.Mapping
{
    public partial class CooItemPattern
    {
        public CooItemPattern()
        {
            // All seven collections start empty so a new pattern can take related objects at once;
            // each setter stays public and can still set null.
            this.CooItemColumnAuths = new System.Collections.Generic.HashSet<CooItemColumnAuth>();
            this.CooPageElements = new System.Collections.Generic.HashSet<CooPageElement>();
            this.CooViewItems = new System.Collections.Generic.HashSet<CooViewItem>();
            this.CyvaVelFlows = new System.Collections.Generic.HashSet<CyvaVelFlow>();
            this.CooViewJoins = new System.Collections.Generic.HashSet<CooViewJoin>();
            this.CooItemAuths = new System.Collections.Generic.HashSet<CooItemAuth>();
            this.CooStatusMaps = new System.Collections.Generic.HashSet<CooStatusMap>();
        }

        public int ID { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> categoryId { get; set; }
        public string pName { get; set; }
        public Nullable<int> pTypeId { get; set; }
        /// <summary>
        /// pOrder is a nullable int and nothing here orders patterns, so code that sorts by it must
        /// handle null.
        /// </summary>
        public Nullable<int> pOrder { get; set; }
        public string eName { get; set; }
        public string validator { get; set; }
        public Nullable<bool> required { get; set; }
        public Nullable<bool> disabled { get; set; }
        public Nullable<bool> isUnique { get; set; }
        public Nullable<DateTime> t { get; set; }
        /// <summary>
        /// isSortStatistic is a nullable int rather than a bool, so it can hold values other than 0
        /// and 1.
        /// </summary>
        public Nullable<int> isSortStatistic { get; set; }
        public string property { get; set; }
    
        public virtual System.Collections.Generic.ICollection<CooItemColumnAuth> CooItemColumnAuths { get; set; }
        public virtual System.Collections.Generic.ICollection<CooPageElement> CooPageElements { get; set; }
        public virtual System.Collections.Generic.ICollection<CooViewItem> CooViewItems { get; set; }
        public virtual System.Collections.Generic.ICollection<CyvaVelFlow> CyvaVelFlows { get; set; }
        public virtual System.Collections.Generic.ICollection<CooViewJoin> CooViewJoins { get; set; }
        public virtual System.Collections.Generic.ICollection<CooItemAuth> CooItemAuths { get; set; }
        public virtual System.Collections.Generic.ICollection<CooStatusMap> CooStatusMaps { get; set; }
    }
}
