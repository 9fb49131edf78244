// Stands in for Alachisoft.NCache.Runtime.CacheItemPriority of the NCache client.
namespace Alachisoft.NCache.Runtime
{
    public enum CacheItemPriority
    {
        Low,
        BelowNormal,
        Normal,
        AboveNormal,
        High,
        NotRemovable,
        Default
    }
}
