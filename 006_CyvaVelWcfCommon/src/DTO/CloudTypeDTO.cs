/*
 * Plain serializable holder for a type record with no behaviour: an int key, nullable numeric
 * fields, a name and three script strings.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class CloudTypeDTO
    {
        public int ID { get; set; }
        public int? cTypeId { get; set; }
        public string cName { get; set; }
        public int? cLength { get; set; }
        public string cIntScript { get; set; }
        public string cUpdteScript { get; set; }
        public string cDelteScript { get; set; }
    }
}
