// Stand-in for AForge.Imaging (no registry here serves it): the filters that the effects call,
// written from their callers. They work on 24bpp RGB, 32bpp ARGB and 8bpp grayscale images.
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace AForge.Imaging.Filters
{
    /// <summary>
    /// Returns a new image of the source's size and format in which each colour byte is mapped
    /// by Channel, with the overlay's byte at the same place when there is an overlay. Alpha stays.
    /// </summary>
    public abstract class ChannelFilter
    {
        private readonly Bitmap _overlayImage;

        protected ChannelFilter(Bitmap overlayImage = null)
        {
            _overlayImage = overlayImage;
        }

        public Bitmap Apply(Bitmap image)
        {
            int stride;
            byte[] overlay = null;
            if (_overlayImage != null)
            {
                if (_overlayImage.Size != image.Size || _overlayImage.PixelFormat != image.PixelFormat)
                {
                    throw new ArgumentException("The overlay image must have the size and pixel format of the source image.");
                }
                overlay = Image.GetBytes(_overlayImage, out stride);
            }
            Bitmap result = Image.Clone(image, image.PixelFormat);
            byte[] bytes = Image.GetBytes(result, out stride);
            int pixelSize = System.Drawing.Image.GetPixelFormatSize(image.PixelFormat) / 8;
            for (int y = 0; y < image.Height; y++)
            {
                for (int x = 0; x < image.Width; x++)
                {
                    for (int c = 0; c < Math.Min(pixelSize, 3); c++)
                    {
                        int i = y * stride + x * pixelSize + c;
                        bytes[i] = (byte)Math.Max(0, Math.Min(255, Channel(bytes[i], overlay == null ? 0 : overlay[i])));
                    }
                }
            }
            Image.SetBytes(result, bytes);
            return result;
        }

        /// <summary>
        /// The new value of one colour byte; it is held within 0..255.
        /// </summary>
        protected abstract int Channel(int source, int overlay);
    }

    public class Add : ChannelFilter
    {
        public Add(Bitmap overlayImage) : base(overlayImage) { }

        protected override int Channel(int source, int overlay) { return source + overlay; }
    }

    public class Subtract : ChannelFilter
    {
        public Subtract(Bitmap overlayImage) : base(overlayImage) { }

        protected override int Channel(int source, int overlay) { return source - overlay; }
    }

    public class Difference : ChannelFilter
    {
        public Difference(Bitmap overlayImage) : base(overlayImage) { }

        protected override int Channel(int source, int overlay) { return Math.Abs(source - overlay); }
    }

    public class Intersect : ChannelFilter
    {
        public Intersect(Bitmap overlayImage) : base(overlayImage) { }

        protected override int Channel(int source, int overlay) { return Math.Min(source, overlay); }
    }

    public class Merge : ChannelFilter
    {
        public Merge(Bitmap overlayImage) : base(overlayImage) { }

        protected override int Channel(int source, int overlay) { return Math.Max(source, overlay); }
    }

    public class BrightnessCorrection : ChannelFilter
    {
        public int AdjustValue { get; set; }

        protected override int Channel(int source, int overlay) { return source + AdjustValue; }
    }

    public class Invert : ChannelFilter
    {
        protected override int Channel(int source, int overlay) { return 255 - source; }
    }

    /// <summary>
    /// A new 8bpp grayscale image: 0.2125 R + 0.7154 G + 0.0721 B.
    /// </summary>
    public class GrayscaleBT709
    {
        /// <summary>
        /// An 8bpp source is copied byte for byte in this stub; AForge's GrayscaleBT709 does not
        /// accept 8bpp images and throws UnsupportedImageFormatException.
        /// </summary>
        public Bitmap Apply(Bitmap image)
        {
            int sourceStride, stride;
            byte[] source = Image.GetBytes(image, out sourceStride);
            int pixelSize = System.Drawing.Image.GetPixelFormatSize(image.PixelFormat) / 8;
            Bitmap result = new Bitmap(image.Width, image.Height, PixelFormat.Format8bppIndexed);
            ColorPalette palette = result.Palette;
            for (int i = 0; i < 256; i++)
            {
                palette.Entries[i] = Color.FromArgb(i, i, i);
            }
            result.Palette = palette;
            byte[] bytes = Image.GetBytes(result, out stride);
            for (int y = 0; y < image.Height; y++)
            {
                for (int x = 0; x < image.Width; x++)
                {
                    int s = y * sourceStride + x * pixelSize;
                    bytes[y * stride + x] = pixelSize == 1 ? source[s]
                        : (byte)(0.2125 * source[s + 2] + 0.7154 * source[s + 1] + 0.0721 * source[s]);
                }
            }
            Image.SetBytes(result, bytes);
            return result;
        }
    }

    /// <summary>
    /// A copy of the source in which each pixel under a black mask pixel is black.
    /// </summary>
    public class ApplyMask
    {
        private readonly Bitmap _mask;

        /// <summary>
        /// Any mask format is accepted here; AForge's ApplyMask throws an ArgumentException at once
        /// unless the mask is an 8bpp grayscale image.
        /// </summary>
        public ApplyMask(Bitmap mask)
        {
            _mask = mask;
        }

        /// <summary>
        /// There is no size check here, and the loop reads the mask at the image's coordinates;
        /// AForge throws an ArgumentException when the mask and image sizes differ.
        /// </summary>
        public Bitmap Apply(Bitmap image)
        {
            int maskStride, stride;
            byte[] mask = Image.GetBytes(_mask, out maskStride);
            int maskPixelSize = System.Drawing.Image.GetPixelFormatSize(_mask.PixelFormat) / 8;
            Bitmap result = Image.Clone(image, image.PixelFormat);
            byte[] bytes = Image.GetBytes(result, out stride);
            int pixelSize = System.Drawing.Image.GetPixelFormatSize(image.PixelFormat) / 8;
            for (int y = 0; y < image.Height; y++)
            {
                for (int x = 0; x < image.Width; x++)
                {
                    int m = y * maskStride + x * maskPixelSize;
                    if (mask[m] != 0 || (maskPixelSize > 1 && (mask[m + 1] != 0 || mask[m + 2] != 0))) continue;
                    for (int c = 0; c < Math.Min(pixelSize, 3); c++)
                    {
                        bytes[y * stride + x * pixelSize + c] = 0;
                    }
                }
            }
            Image.SetBytes(result, bytes);
            return result;
        }
    }
}
