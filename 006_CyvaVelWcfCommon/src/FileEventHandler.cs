/*
 * Delegate type for handlers that take a sender and a FileEventArgs.
 */
namespace CyvaVel.WcfCommon
{
    public delegate void FileEventHandler(object sender, FileEventArgs e); 
}
