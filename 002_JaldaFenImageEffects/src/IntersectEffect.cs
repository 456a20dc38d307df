/*
 * Keeps the per-pixel minimum of a source image and a second image with AForge's Intersect filter
 * and caches the result as a PNG in the start path's EffectCache\IntersectCache folder. The
 * constructor creates the folder. SourceImagePath and IntersectImagePath are set before
 * DoEffectReturnPath runs. That method builds the result only when no cached file exists, first
 * resizing the second image through ResizeEffect and converting its pixel format if it does not
 * match the source. DoEffectReturnImage loads the file, and Dispose deletes the folder.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing.Imaging;
using JaldaFen.Common.DEncryptUtility;
using System.Drawing;

namespace JaldaFen.ImageEffects
{
    /// <summary>
    /// 图片交叉类
    /// </summary>
    public class IntersectEffect : IEffect
    {
        /// <summary>
        /// Handed to ResizeEffect so the resized copy is cached under the same start path.
        /// </summary>
        private string _appStartPath;

        public string EffectName
        {
            get
            {
                return "图片交叉";
            }
        }

        private string TempSavePath { get; set; }

        public string SourceImagePath { get; set; }

        public string IntersectImagePath { get; set; }

        public IntersectEffect(string appStartPath)
        {
            _appStartPath = appStartPath;
            // For example C:\App gives C:\App\EffectCache\IntersectCache\, with no doubled
            // backslash.
            StringBuilder sb = new StringBuilder();
            sb.Append(appStartPath);
            if (!sb.ToString().EndsWith("\\"))
            {
                sb.Append("\\");
            }
            sb.Append("EffectCache\\IntersectCache\\");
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
            sb.Append(JaldaFen.Common.DEncryptUtility.MD5Helper.GetMD5(SourceImagePath + IntersectImagePath));
            sb.Append(".PNG");
            if (!File.Exists(sb.ToString()))
            {
                // Dispose on another instance may have removed the shared folder.
                Directory.CreateDirectory(TempSavePath);
                using (Bitmap intersectImg = JaldaFen.ImageEffects.EffectHelper.LoadImageFromFile(IntersectImagePath))
                {
                    using (Bitmap sourceImg = JaldaFen.ImageEffects.EffectHelper.LoadImageFromFile(SourceImagePath))
                    {
                        // AForge's Intersect needs both images to match in width, height and pixel
                        // format, so any difference goes through the resize branch.
                        if (intersectImg.Width != sourceImg.Width || intersectImg.Height != sourceImg.Height || intersectImg.PixelFormat != sourceImg.PixelFormat)
                        {
                            //resize
                            ResizeEffect re = new ResizeEffect(_appStartPath);
                            re.SourceImagePath = IntersectImagePath;
                            // The second image is scaled to the source's size, so the output keeps
                            // the source's dimensions.
                            re.Width = sourceImg.Width;
                            re.Height = sourceImg.Height;

                            using (Bitmap intersectImgResize = JaldaFen.ImageEffects.EffectHelper.LoadImageFromFile(re.DoEffectReturnPath()))
                            {
                                // The resized bitmap is converted into the source's pixel format
                                // before filtering.
                                using (Bitmap intersectImg2 = AForge.Imaging.Image.Clone(intersectImgResize, sourceImg.PixelFormat))
                                {
                                    // Each channel keeps the smaller of the two values: 120
                                    // against 200 gives 120.
                                    using (Bitmap result = new AForge.Imaging.Filters.Intersect(intersectImg2).Apply(sourceImg))
                                    {
                                        result.Save(sb.ToString(), ImageFormat.Png);
                                    }
                                }
                            }
                        }
                        else
                        {
                            using (Bitmap result = new AForge.Imaging.Filters.Intersect(intersectImg).Apply(sourceImg))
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
        /// This removes the folder shared by every IntersectEffect on the same start path.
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
