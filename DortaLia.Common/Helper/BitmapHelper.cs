/*
 * Converts a GDI+ image to a WPF image by saving it as PNG into memory and decoding it from there.
 */
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace DortaLia.Common.Helper
{
    public static class BitmapHelper
    {
        /// <summary>
        /// A frozen WPF BitmapImage of the image, usable from any thread.
        /// </summary>
        public static BitmapImage ImageToBitmapImage(System.Drawing.Image image)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // Re-encoded as PNG whatever the source format was.
                image.Save(ms, ImageFormat.Png);
                ms.Position = 0;
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                // OnLoad decodes every pixel during EndInit, so the stream can be disposed when
                // the using block ends.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = ms;
                bitmap.EndInit();
                // A frozen bitmap is read-only and can be used on a thread other than the one that
                // made it.
                bitmap.Freeze();
                return bitmap;
            }
        }
    }
}
