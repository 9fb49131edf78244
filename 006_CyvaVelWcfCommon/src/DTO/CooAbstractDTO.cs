/*
 * Serializable record with no behaviour of its own: an integer ID, the abstract_* text fields,
 * procedure_list, five spare text fields exta to exte, and a nullable DateTime t1; every field
 * except ID may be null.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CooAbstractDTO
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
        public DateTime? t1 { get; set; }

    }
   
}
