/*
 * Holds one record with an integer ID, strings for name, id, route, description, version and
 * reference, a procedure list string, five strings exta to exte and one optional timestamp. Apart
 * from ID, every value may be null.
 */
using System;

namespace CyvaVel.Data.Mapping
{
    public partial class CooAbsctract
    {
        public int ID { get; set; }
        public string abstract_name { get; set; }
        public string abstract_id { get; set; }
        public string abstract_route { get; set; }
        public string abstract_desc { get; set; }
        public string abstract_version { get; set; }
        public string abstract_reference { get; set; }
        public string procedure_list { get; set; }
        public string exta { get; set; }
        public string extb { get; set; }
        public string extc { get; set; }
        public string extd { get; set; }
        public string exte { get; set; }
        public Nullable<System.DateTime> t1 { get; set; }
    }
}
