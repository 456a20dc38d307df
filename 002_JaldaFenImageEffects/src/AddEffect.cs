/*
 * Adds a second image onto a source image with AForge's Add filter and caches the result as a PNG
 * in the start path's EffectCache\AddCache folder. The constructor builds and creates that folder.
 * Callers set SourceImagePath and AddImagePath before calling DoEffectReturnPath, which builds the
 * result only when no cached file exists; DoEffectReturnImage loads that file. When the two images
 * differ in size or pixel format, the added image goes through ResizeEffect on the same start path
 * and is converted to the source's format. Dispose deletes the folder.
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
    /// 图片相加类
    /// </summary>
    public class AddEffect : IEffect
    {
        /// <summary>
        /// Used to build a ResizeEffect on the same start path when the two images do not match.
        /// </summary>
        private string _appStartPath;

        public string EffectName
        {
            get
            {
                return "图片相加";
            }
        }

        private string TempSavePath { get; set; }

        public string SourceImagePath { get; set; }

        public string AddImagePath { get; set; }

        public AddEffect(string appStartPath)
        {
            _appStartPath = appStartPath;
            // Builds the cache folder path: for example C:\App gives C:\App\EffectCache\AddCache\,
            // and a start path that already ends in a backslash does not get a second one.
            StringBuilder sb = new StringBuilder();
            sb.Append(appStartPath);
            if ( ! sb.ToString().EndsWith("\\"))
            {
                sb.Append("\\");
            }
            sb.Append("EffectCache\\AddCache\\");
            if ( ! Directory.Exists(sb.ToString()))
            {
                Directory.CreateDirectory(sb.ToString());
            }
            TempSavePath = sb.ToString();
        }

        /// <summary>
        /// Image.FromFile keeps the cached PNG open until the returned image is disposed, so
        /// Dispose cannot delete the folder while that image is held.
        /// </summary>
        public System.Drawing.Image DoEffectReturnImage()
        {
            return System.Drawing.Image.FromFile(DoEffectReturnPath());
        }

        public string DoEffectReturnPath()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(TempSavePath);
            // The cache key is the MD5 of the two path strings joined, so the same pair of paths
            // reuses the earlier PNG even if the files on disk have changed since.
            sb.Append(JaldaFen.Common.DEncryptUtility.MD5Helper.GetMD5(SourceImagePath + AddImagePath));
            sb.Append(".PNG");
            if ( ! File.Exists(sb.ToString()))
            {
                // Dispose on another instance may have removed the shared folder.
                Directory.CreateDirectory(TempSavePath);
                using (Bitmap addImg = JaldaFen.ImageEffects.EffectHelper.LoadImageFromFile(AddImagePath))
                {
                    using (Bitmap sourceImg = JaldaFen.ImageEffects.EffectHelper.LoadImageFromFile(SourceImagePath))
                    {
                        // AForge's Add needs the overlay to match the source in width, height and
                        // pixel format, so any one mismatch takes the resize branch.
                        if (addImg.Width != sourceImg.Width || addImg.Height != sourceImg.Height || addImg.PixelFormat != sourceImg.PixelFormat)
                        {
                            //resize
                            ResizeEffect re = new ResizeEffect(_appStartPath);
                            re.SourceImagePath = AddImagePath;
                            // Only the added image is resized, to the source's width and height,
                            // so the result always has the source's size.
                            re.Width = sourceImg.Width;
                            re.Height = sourceImg.Height;

                            using (Bitmap addImgResize = JaldaFen.ImageEffects.EffectHelper.LoadImageFromFile(re.DoEffectReturnPath()))
                            {
                                // Converts the resized bitmap to the source's pixel format,
                                // because the resize step does not fix the format.
                                using (Bitmap addImg2 = AForge.Imaging.Image.Clone(addImgResize, sourceImg.PixelFormat))
                                {
                                    // Add sums matching channel values and caps them at 255, so
                                    // 200 plus 100 gives 255.
                                    using (Bitmap result = new AForge.Imaging.Filters.Add(addImg2).Apply(sourceImg))
                                    {
                                        result.Save(sb.ToString(), ImageFormat.Png);
                                    }
                                }
                            }
                        }
                        else
                        {
                            using (Bitmap result = new AForge.Imaging.Filters.Add(addImg).Apply(sourceImg))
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
        /// This removes the whole folder, which every AddEffect built on the same start path
        /// shares.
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
            catch(Exception ex)
            {
                // Rethrows any failure of the delete, such as a file still held open by an image
                // from DoEffectReturnImage.
                throw ex;
            }
        }
    }
}
