/*
 * Takes the per-pixel absolute difference between a source image and a second image with AForge's
 * Difference filter and caches the result as a PNG in the start path's EffectCache\DifferenceCache
 * folder. The constructor creates the folder. SourceImagePath and DifferenceImagePath are set
 * before DoEffectReturnPath runs. That method builds the result only when no cached file exists,
 * first resizing the second image through ResizeEffect and converting its pixel format if it does
 * not match the source. DoEffectReturnImage loads the file, and Dispose deletes the folder.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing.Imaging;
using System.Drawing;
using JaldaFen.Common.DEncryptUtility;

namespace JaldaFen.ImageEffects
{
    /// <summary>
    /// 图片差值类
    /// </summary>
    public class DifferenceEffect : IEffect
    {
        /// <summary>
        /// Passed to ResizeEffect so the resized copy is cached under the same start path.
        /// </summary>
        private string _appStartPath;

        public string EffectName
        {
            get
            {
                return "图片差值";
            }
        }

        private string TempSavePath { get; set; }

        public string SourceImagePath { get; set; }

        public string DifferenceImagePath { get; set; }

        public DifferenceEffect(string appStartPath)
        {
            _appStartPath = appStartPath;
            // For example C:\App gives C:\App\EffectCache\DifferenceCache\, with no doubled
            // backslash when the start path already ends in one.
            StringBuilder sb = new StringBuilder();
            sb.Append(appStartPath);
            if (!sb.ToString().EndsWith("\\"))
            {
                sb.Append("\\");
            }
            sb.Append("EffectCache\\DifferenceCache\\");
            if (!Directory.Exists(sb.ToString()))
            {
                Directory.CreateDirectory(sb.ToString());
            }
            TempSavePath = sb.ToString();
        }

        /// <summary>
        /// Image.FromFile holds the PNG open until the caller disposes the image, which blocks
        /// Dispose from deleting it.
        /// </summary>
        public System.Drawing.Image DoEffectReturnImage()
        {
            return System.Drawing.Image.FromFile(DoEffectReturnPath());
        }

        public string DoEffectReturnPath()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(TempSavePath);
            // The key hashes only the joined path strings, so a file changed at the same path
            // still returns the earlier result.
            sb.Append(JaldaFen.Common.DEncryptUtility.MD5Helper.GetMD5(SourceImagePath + DifferenceImagePath));
            sb.Append(".PNG");
            if (!File.Exists(sb.ToString()))
            {
                // Dispose on another instance may have removed the shared folder.
                Directory.CreateDirectory(TempSavePath);
                using (Bitmap differenceImg = JaldaFen.ImageEffects.EffectHelper.LoadImageFromFile(DifferenceImagePath))
                {
                    using (Bitmap sourceImg = JaldaFen.ImageEffects.EffectHelper.LoadImageFromFile(SourceImagePath))
                    {
                        // AForge's Difference needs both images to have the same width, height and
                        // pixel format, so any mismatch goes through the resize branch.
                        if (differenceImg.Width != sourceImg.Width || differenceImg.Height != sourceImg.Height || differenceImg.PixelFormat != sourceImg.PixelFormat)
                        {
                            //resize
                            ResizeEffect re = new ResizeEffect(_appStartPath);
                            re.SourceImagePath = DifferenceImagePath;
                            // The second image is scaled to the source's size, and the output
                            // keeps the source's dimensions.
                            re.Width = sourceImg.Width;
                            re.Height = sourceImg.Height;
 
                            using (Bitmap differenceImgResize = JaldaFen.ImageEffects.EffectHelper.LoadImageFromFile(re.DoEffectReturnPath()))
                            {
                                // The resized bitmap is converted into the source's pixel format
                                // before filtering.
                                using (Bitmap differenceImg2 = AForge.Imaging.Image.Clone(differenceImgResize, sourceImg.PixelFormat))
                                {
                                    // Each channel becomes the absolute difference of the two
                                    // values: 120 against 200 gives 80, and equal pixels give 0.
                                    using (Bitmap result = new AForge.Imaging.Filters.Difference(differenceImg2).Apply(sourceImg))
                                    {
                                        result.Save(sb.ToString(), ImageFormat.Png);
                                    }
                                }
                            }
                        }
                        else
                        {
                            using (Bitmap result = new AForge.Imaging.Filters.Difference(differenceImg).Apply(sourceImg))
                            {
                                result.Save(sb.ToString(), ImageFormat.Png);
                            }
                        }
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// This deletes the folder shared by all DifferenceEffect instances on the same start path.
        ///
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (Directory.Exists(TempSavePath))
                {
                    Directory.Delete(TempSavePath, true);
                }
            }
            catch (Exception ex)
            {
                // Rethrows a failed delete, such as one caused by a cached PNG that is still open.
                throw ex;
            }
        }
    }
}
