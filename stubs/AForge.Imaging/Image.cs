// Stand-in for AForge.Imaging (no registry here serves it): the image helpers that the effects call,
// written from their callers.
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace AForge.Imaging
{
    /// <summary>
    /// Image helpers: a copy in another pixel format, and the raw bytes of a bitmap.
    /// </summary>
    public static class Image
    {
        /// <summary>
        /// A copy of the source in the given format (24bpp RGB, 32bpp ARGB, or 8bpp grayscale).
        /// </summary>
        public static Bitmap Clone(Bitmap source, PixelFormat format)
        {
            if (format == PixelFormat.Format8bppIndexed && source.PixelFormat != format)
            {
                return new Filters.GrayscaleBT709().Apply(source);
            }
            Bitmap result = new Bitmap(source.Width, source.Height, format);
            if (source.PixelFormat == format)
            {
                if (format == PixelFormat.Format8bppIndexed) result.Palette = source.Palette;
                int stride;
                SetBytes(result, GetBytes(source, out stride));
            }
            else
            {
                using (Graphics g = Graphics.FromImage(result))
                {
                    g.DrawImage(source, new Rectangle(0, 0, source.Width, source.Height));
                }
            }
            return result;
        }

        internal static byte[] GetBytes(Bitmap image, out int stride)
        {
            BitmapData data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, image.PixelFormat);
            stride = data.Stride;
            byte[] bytes = new byte[data.Stride * image.Height];
            Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
            image.UnlockBits(data);
            return bytes;
        }

        internal static void SetBytes(Bitmap image, byte[] bytes)
        {
            BitmapData data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.WriteOnly, image.PixelFormat);
            Marshal.Copy(bytes, 0, data.Scan0, bytes.Length);
            image.UnlockBits(data);
        }
    }
}
