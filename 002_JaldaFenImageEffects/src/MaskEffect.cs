/*
 * Masks a source image with a second image through AForge's ApplyMask filter and caches the result
 * as a PNG in the start path's EffectCache\MaskCache folder. The constructor creates the folder.
 * SourceImagePath and MaskImagePath are set before DoEffectReturnPath builds or reuses the file.
 * If the mask's size differs from the source's, the mask is first resized through ResizeEffect on
 * the same start path. DoEffectReturnImage loads the file, and Dispose deletes the folder.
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
    /// 图片遮罩类
    /// </summary>
    public class MaskEffect : IEffect
    {
        /// <summary>
        /// Handed to ResizeEffect so the resized mask is cached under the same start path.
        /// </summary>
        private string _appStartPath;

        public string EffectName
        {
            get
            {
                return "图片遮罩";
            }
        }

        private string TempSavePath { get; set; }

        public string SourceImagePath { get; set; }

        public string MaskImagePath { get; set; }

        public MaskEffect(string appStartPath)
        {
            _appStartPath = appStartPath;
            // For example C:\App gives C:\App\EffectCache\MaskCache\; a trailing backslash on the
            // start path is not doubled.
            StringBuilder sb = new StringBuilder();
            sb.Append(appStartPath);
            if (!sb.ToString().EndsWith("\\"))
            {
                sb.Append("\\");
            }
            sb.Append("EffectCache\\MaskCache\\");
            if ( ! Directory.Exists(sb.ToString()))
            {
                Directory.CreateDirectory(sb.ToString());
            }
            TempSavePath = sb.ToString();
        }

        /// <summary>
        /// Image.FromFile holds the PNG open until the image is disposed, so Dispose cannot delete
        /// it until then.
        /// </summary>
        public System.Drawing.Image DoEffectReturnImage()
        {
            return System.Drawing.Image.FromFile(DoEffectReturnPath());
        }

        public string DoEffectReturnPath()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(TempSavePath);
            // The key hashes only the joined path strings, so a changed file at the same path
            // still returns the earlier result.
            sb.Append(JaldaFen.Common.DEncryptUtility.MD5Helper.GetMD5(SourceImagePath + MaskImagePath));
            sb.Append(".PNG");
            if ( ! File.Exists(sb.ToString()))
            {
                // Dispose on another instance may have removed the shared folder.
                Directory.CreateDirectory(TempSavePath);
                using (Bitmap maskImg = JaldaFen.ImageEffects.EffectHelper.LoadImageFromFile(MaskImagePath))
                {
                    using (Bitmap sourceImg = JaldaFen.ImageEffects.EffectHelper.LoadImageFromFile(SourceImagePath))
                    {
                        // Only width and height are compared here; pixel format does not choose
                        // the branch, and the mask is not converted to another format.
                        if (maskImg.Width != sourceImg.Width || maskImg.Height != sourceImg.Height)
                        {
                            //resize
                            ResizeEffect re = new ResizeEffect(_appStartPath);
                            re.SourceImagePath = MaskImagePath;
                            re.Width = sourceImg.Width;
                            // The mask is scaled to the source's size, so every source pixel has a
                            // matching mask pixel.
                            re.Height = sourceImg.Height;

                            using (Bitmap maskImgResize = JaldaFen.ImageEffects.EffectHelper.LoadImageFromFile(re.DoEffectReturnPath()))
                            {
                                // ApplyMask sets to black each source pixel whose mask pixel is
                                // zero and keeps the others.
                                using (Bitmap result = new AForge.Imaging.Filters.ApplyMask(maskImgResize).Apply(sourceImg))
                                {
                                    result.Save(sb.ToString(), ImageFormat.Png);
                                }
                            }
                        }
                        else
                        {
                            using (Bitmap result = new AForge.Imaging.Filters.ApplyMask(maskImg).Apply(sourceImg))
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
        /// This removes the folder shared by every MaskEffect on the same start path.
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
