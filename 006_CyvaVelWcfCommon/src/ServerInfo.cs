/*
 * Serializable pair of a DateTime and an XmlKey string.
 */
using System;

namespace CyvaVel.WcfCommon
{
    [Serializable]
    public class ServerInfo
    {
        public DateTime DateTime { get; set; }
        public string XmlKey { get; set; }
    }
}
