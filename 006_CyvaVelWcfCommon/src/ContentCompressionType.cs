/*
 * Lists the compression choices for content: None or GZip.
 */
namespace CyvaVel.WcfCommon
{
    public enum ContentCompressionType
    {
        None,
        GZip
    }
}
