/*
 * Combines a source image and a second image by keeping the larger value per pixel with AForge's
 * Merge filter, and caches the result as a PNG in the start path's EffectCache\MergeCache folder.
 * The constructor creates the folder. SourceImagePath and MergeImagePath are set before
 * DoEffectReturnPath builds or reuses the file. If the second image differs in size or pixel
 * format, it is first resized through ResizeEffect and converted to the source's format.
 * DoEffectReturnImage loads the file, and Dispose deletes the folder.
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
    /// 合并类
    /// </summary>
    public class MergeEffect:IEffect
    {
        /// <summary>
        /// Handed to ResizeEffect so the resized copy is cached under the same start path.
        /// </summary>
        private string _appStartPath;

        public string EffectName
        {
            get
            {
                return "图片合并";
            }
        }

        private string TempSavePath { get; set; }

        public string SourceImagePath { get; set; }

        public string MergeImagePath { get; set; }

        public MergeEffect(string appStartPath)
        {
            _appStartPath = appStartPath;

            // For example C:\App gives C:\App\EffectCache\MergeCache\, with no doubled backslash.
            StringBuilder sb = new StringBuilder();
            sb.Append(appStartPath);
            if ( ! sb.ToString().EndsWith("\\"))
            {
                sb.Append("\\");
            }
            sb.Append("EffectCache\\MergeCache\\");
            if ( ! Directory.Exists(sb.ToString()))
            {
                Directory.CreateDirectory(sb.ToString());
            }
            TempSavePath = sb.ToString();
        }

        /// <summary>
        /// The returned image keeps the PNG open until disposed, which blocks Dispose from deleting
        /// it.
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
            sb.Append(JaldaFen.Common.DEncryptUtility.MD5Helper.GetMD5(SourceImagePath + MergeImagePath));
            sb.Append(".PNG");
            if ( ! File.Exists(sb.ToString()))
            {
                // Dispose on another instance may have removed the shared folder.
                Directory.CreateDirectory(TempSavePath);
                using (Bitmap mergeImg = JaldaFen.ImageEffects.EffectHelper.LoadImageFromFile(MergeImagePath))
                {
                    using (Bitmap sourceImg = JaldaFen.ImageEffects.EffectHelper.LoadImageFromFile(SourceImagePath))
                    {
                        // AForge's Merge needs both images to match in width, height and pixel
                        // format, so any one difference takes the resize branch.
                        if (mergeImg.Width != sourceImg.Width || mergeImg.Height != sourceImg.Height || mergeImg.PixelFormat != sourceImg.PixelFormat)
                        {
                            //resize
                            ResizeEffect re = new ResizeEffect(_appStartPath);
                            re.SourceImagePath = MergeImagePath;
                            re.Width = sourceImg.Width;
                            // The second image is scaled to the source's size, so the output keeps
                            // the source's dimensions.
                            re.Height = sourceImg.Height;

                            using (Bitmap mergeImgResize = JaldaFen.ImageEffects.EffectHelper.LoadImageFromFile(re.DoEffectReturnPath()))
                            {
                                // The resized bitmap is converted into the source's pixel format
                                // before filtering.
                                using (Bitmap mergeImg2 = AForge.Imaging.Image.Clone(mergeImgResize, sourceImg.PixelFormat) )
                                {
                                    // Each channel keeps the larger of the two values: 120 against
                                    // 200 gives 200.
                                    using (Bitmap result = new AForge.Imaging.Filters.Merge(mergeImg2).Apply(sourceImg))
                                    {
                                        result.Save(sb.ToString(), ImageFormat.Png);
                                    }
                                }
                            }
                        }
                        else
                        {
                            using (Bitmap result = new AForge.Imaging.Filters.Merge(mergeImg).Apply(sourceImg))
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
        /// This deletes the folder shared by all MergeEffect instances on the same start path.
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
                // Rethrows a failed delete, for example while a returned image still holds its
                // PNG.
                throw ex;
            }
        }
    }
}
