/*
 * Wraps a single string property, controlProperty, with no other members.
 */
namespace CyvaVel.Data.Mapping
{
    public partial class ComplexType1
    {
        public string controlProperty { get; set; }
    }
}
