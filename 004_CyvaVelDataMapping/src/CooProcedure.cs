/*
 * Standalone entity for a procedure record. It has no navigation properties, and every column
 * except ID is nullable. procedure_id is a string of its own, separate from the int key ID. The
 * name, code, version, input, reference and category fields are all strings, alongside five spare
 * text columns and the t1 timestamp.
 */
namespace CyvaVel.Data.Mapping
{
    using System;
    
    public partial class CooProcedure
    {
        public int ID { get; set; }
        public string procedure_name { get; set; }
        public string procedure_id { get; set; }
        public string procedure_desc { get; set; }
        public string procedure_code { get; set; }
        public string procedure_version { get; set; }
        public string procedure_input { get; set; }
        public string procedure_reference { get; set; }
        public string procedure_category { get; set; }
        public string exta { get; set; }
        public string extb { get; set; }
        public string extc { get; set; }
        public string extd { get; set; }
        public string exte { get; set; }
        public Nullable<System.DateTime> t1 { get; set; }
    }
}
