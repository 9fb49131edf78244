/*
 * Holds a named type with a type id, a length and three script strings: cIntScript, cUpdteScript
 * and cDelteScript.
 */
using System;

namespace CyvaVel.Data.Mapping
{
    public partial class CooCloudType
    {
        public int ID { get; set; }
        public Nullable<int> cTypeId { get; set; }
        public string cName { get; set; }
        public Nullable<int> cLength { get; set; }
        public string cIntScript { get; set; }
        public string cUpdteScript { get; set; }
        public string cDelteScript { get; set; }
    }
}
