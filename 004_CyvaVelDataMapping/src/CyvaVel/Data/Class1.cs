/*
 * Declares an empty public class in the CyvaVel.Data namespace.
 */
namespace CyvaVel.Data
{
    public class Class1
    {
    }
}
