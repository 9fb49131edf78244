/*
 * Holds an interface definition as name, return, parameters, description, source and raw strings.
 * It has no Serializable attribute, so BinaryFormatter cannot serialize it; DataContractSerializer
 * maps its public properties.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    public class CooInterfaceDTO
    {
        public int ID { get; set; }
        public int? companyId { get; set; }
        public int? interfaceType { get; set; }
        public string interfaceName { get; set; }
        public string interfaceReturn { get; set; }
        public string interfaceParameters { get; set; }
        public string interfaceDesc { get; set; }
        public string interfaceSource { get; set; }
        public DateTime? t { get; set; }
        public string interfaceRaw { get; set; }
    }
}
