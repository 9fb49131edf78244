/*
 * Procedure record held entirely as strings, including procedure_id, which is separate from the
 * int ID key, and procedure_version. The exta to exte strings have no meaning assigned here. Its
 * timestamp is named t1, where sibling records use t.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooProcedureDTO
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
        public DateTime? t1 { get; set; }
    }
}
