/*
 * Declares an empty internal class with no members or behavior.
 */
namespace CyvaVel.WcfServer.ServerCore
{
    class CacheObjs
    {
    }
}
