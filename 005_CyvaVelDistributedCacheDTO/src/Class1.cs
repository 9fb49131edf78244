/*
 * Declares an empty class with no fields, properties or methods.
 */
namespace CyvaVel.Distributed.CacheDTO
{
    public class Class1
    {
    }
}
