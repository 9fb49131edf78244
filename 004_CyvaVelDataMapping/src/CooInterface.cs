/*
 * Describes one interface for a company with a type number, name, return, parameter, description
 * and source strings, an optional time and a raw string, all stored as given.
 */
using System;

namespace CyvaVel.Data.Mapping
{
    public partial class CooInterface
    {
        public int ID { get; set; }
        public Nullable<int> companyId { get; set; }
        public Nullable<int> interfaceType { get; set; }
        public string interfaceName { get; set; }
        public string interfaceReturn { get; set; }
        public string interfaceParameters { get; set; }
        public string interfaceDesc { get; set; }
        public string interfaceSource { get; set; }
        public Nullable<DateTime> t { get; set; }
        public string interfaceRaw { get; set; }
    }
}
