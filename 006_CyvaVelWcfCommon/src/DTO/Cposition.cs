/*
 * Serializable ID with left and top coordinates held as doubles.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class Cposition
    {
        public int ID { get; set; }
        public double left { get; set; }
        public double top { get; set; }
    }
}
