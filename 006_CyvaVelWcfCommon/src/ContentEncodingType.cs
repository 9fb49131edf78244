/*
 * Names the two content encodings a caller can pick: Text or Binary.
 */
namespace CyvaVel.WcfCommon
{
    public enum ContentEncodingType
    {
        Text,
        Binary
    }
}
