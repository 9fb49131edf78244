/*
 * Declares an empty public class, with no members, in the core namespace.
 */
namespace CyvaVel.Core
{
    public class Placeholder
    {
    }
}
