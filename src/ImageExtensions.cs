/*
 * Converts drawing images for upload and display. Both GetBase64String overloads encode the image
 * as PNG and return its Base64 text. ToBitmapImage hands a System.Drawing image to WPF through a
 * temporary BMP file, which is queued for deletion once read.
 */
using System.Windows.Media.Imaging;
using System.IO;
using System.Drawing;
using System;
using System.Drawing.Imaging;

namespace JaltaZo
{
    public static class ImageExtensions
    {
        public static string GetBase64String(this Image image)
        {
            byte[] bytes;
            using (MemoryStream stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                bytes = stream.ToArray();
            }
            return Convert.ToBase64String(bytes);
        }
        public static string GetBase64String(this BitmapImage image)
        {
            byte[] bytes;
            using (MemoryStream stream = new MemoryStream())
            {
                var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(image));
                encoder.Save(stream);
                bytes = stream.ToArray();
            }
            return Convert.ToBase64String(bytes);
        }
        public static BitmapImage ToBitmapImage(this Image image)
        {
            // GetTempFileName creates an empty file, and Save then overwrites it with the bitmap.
            var filename = Path.GetTempFileName();
            image.Save(filename, ImageFormat.Bmp);
            var r = new BitmapImage();
            // OnLoad reads the whole file during EndInit. Bypassing the image cache keeps a reused
            // temp path from returning stale pixels.
            r.CacheOption = BitmapCacheOption.OnLoad;
            r.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            r.BeginInit();
            r.UriSource = new Uri(filename);
            r.EndInit();
            // The pixels are loaded, so the temp file is queued for the App's deletion pass.
            App.DeleteFile(filename);
            // Freezing makes the image read-only so other threads can use it.
            r.Freeze();
            return r;
        }

    }
}
