using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace CyvaVel.Core
{
    public static class util
    {
        /// <summary>Appends the time and the exception to the log file at path.</summary>
        public static void LOG(Exception e, string path)
        {
            File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + e + Environment.NewLine);
        }

        /// <summary>
        /// Writes a thumbnail of the image at path, its longer side at most size pixels, into the
        /// thumbnail folder "100" beside it (a\b.png gives a\100\b.png), where attachment URLs
        /// point for thumbnails.
        /// </summary>
        public static void MakeThumbImg(string path, int size)
        {
            var folder = Path.Combine(Path.GetDirectoryName(path), "100");
            Directory.CreateDirectory(folder);
            using (var img = Image.FromFile(path))
            {
                double scale = Math.Min(1.0, (double)size / Math.Max(img.Width, img.Height));
                int w = Math.Max(1, (int)(img.Width * scale)), h = Math.Max(1, (int)(img.Height * scale));
                using (var thumb = new Bitmap(w, h))
                {
                    using (var g = Graphics.FromImage(thumb))
                    {
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.DrawImage(img, 0, 0, w, h);
                    }
                    thumb.Save(Path.Combine(folder, Path.GetFileName(path)), img.RawFormat);
                }
            }
        }
    }
}
