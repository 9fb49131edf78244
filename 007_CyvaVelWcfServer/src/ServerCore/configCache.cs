/*
 * Holds one serializable record that links a company id to a database id, with an optional count
 * and an optional vip flag.
 */
using System;

namespace CyvaVel.WcfServer.ServerCore
{
    [Serializable]
    public class configCache
    {
        public int ID { get; set; }
        public int companyId { get; set; }
        /// <summary>
        /// 数据库ID
        /// </summary>
        public int dbId { get; set; }
        public System.Nullable<int> icount { get; set; }
        public System.Nullable<bool> vip { get; set; }
    }
}
