/*
 * Names three encryption choices for content: None, Credentials and All.
 */
namespace CyvaVel.WcfCommon
{
    public enum ContentEncryptionType
    {
        None,
        Credentials,
        All
    }
}
