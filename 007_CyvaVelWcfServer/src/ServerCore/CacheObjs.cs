using System.Web;
using System.Runtime.Caching;
using CyvaVel.Data;

namespace CyvaVel.WcfServer.ServerCore
{
    /// <summary>
    /// Holds no members yet.
    /// </summary>
    class CacheObjs
    {
    }
}
