/*
 * Adds a CopyTo extension method that drains one stream into another.
 */
using System.IO;

namespace CyvaVel.WcfCommon 
{
    /// <summary>
    /// 捏造一个扩展方法
    /// </summary>
   public static class StreamExtensions
    {
        /// <summary>
        /// 拷贝方法
        /// </summary>
        /// <param name="input"></param>
        /// <param name="output"></param>
        public static void CopyTo(this Stream input, Stream output)
        {
            byte[] buffer = new byte[2048];
            int bytesRead = 0;
            // Reads up to 2048 bytes at a time and writes only the count actually read, stopping
            // when Read returns 0; neither stream is rewound, flushed or closed.
            while ((bytesRead = input.Read(buffer, 0, 2048)) > 0)
                output.Write(buffer, 0, bytesRead);
        }
    }
}
