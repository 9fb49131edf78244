/*
 * Holds one serializable record describing a database: a full connection string, its separate
 * parts, and an optional count.
 */
using System;

namespace CyvaVel.WcfServer.ServerCore
{
    [Serializable]
    public class configCacheDb
    {
        public int ID { get; set; }
        public string dbString { get; set; }
        public Nullable<int> icount { get; set; }
        public string initialCatalog { get; set; }
        public string userId { get; set; }
        public string password { get; set; }
        public string dataSource { get; set; }
    }
}
