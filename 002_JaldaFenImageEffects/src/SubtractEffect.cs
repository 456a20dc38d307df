/*
 * Subtracts one image's pixel values from another's with the AForge Subtract filter and caches the
 * result as a PNG under EffectCache\SubtractCache in the application start path. The constructor
 * builds and creates that folder. Callers set SourceImagePath and SubtractImagePath before calling
 * DoEffectReturnPath, which DoEffectReturnImage wraps. Each instance uses the same folder, and
 * Dispose deletes the whole folder.
 */
using AForge.Imaging.Filters;
using JaldaFen.Common.DEncryptUtility;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace JaldaFen.ImageEffects
{
    /// <summary>
    /// 图片源相消图片
    /// </summary>
    public class SubtractEffect : IEffect, IDisposable
    {
        /// <summary>
        /// Kept so that a ResizeEffect can be created with the same start path when the two images
        /// don't match.
        /// </summary>
        private string _appStartPath;
        public string EffectName
        {
            get
            {
                return "图片色彩相消";
            }
        }

        private string TempSavePath { get; set; }

        /// <summary>
        /// 源图片，或图片路径
        /// </summary>
        public string SourceImagePath { get; set; }
        /// <summary>
        /// 相消的图片，或图片路径
        /// </summary>
        public string SubtractImagePath { get; set; }
        public SubtractEffect(string appStartPath) 
        {
            _appStartPath = appStartPath;
            StringBuilder tempPath = new StringBuilder();
            tempPath.Append(appStartPath);
            // The backslash is added only when it is missing, so "C:\App" and "C:\App\" both give
            // "C:\App\EffectCache\SubtractCache\".
            if (!tempPath.ToString().EndsWith("\\"))
            {
                tempPath.Append("\\");
            }
            tempPath.Append("EffectCache\\SubtractCache\\");
            if (!Directory.Exists(tempPath.ToString())) 
            {
                Directory.CreateDirectory(tempPath.ToString());
            }
            TempSavePath = tempPath.ToString();
        }
        /// <summary>
        /// 处理效果
        /// </summary>
        /// <returns></returns>
        public Image DoEffectReturnImage()
        {
            // Image.FromFile keeps the cached PNG locked until the caller disposes the returned
            // image.
            return Image.FromFile(DoEffectReturnPath());
        }
        /// <summary>
        /// 处理效果并返回图片路径
        /// </summary>
        /// <returns></returns>
        public string DoEffectReturnPath()
        {
            StringBuilder saveFileName = new StringBuilder();
            saveFileName.Append(TempSavePath);
            // The cache key is the MD5 of the two paths joined together, not of the file contents.
            // A later call with the same pair of paths returns the existing file without
            // recomputing it.
            saveFileName.Append(MD5Helper.GetMD5(SourceImagePath + SubtractImagePath));
            saveFileName.Append(".PNG");
            if (!File.Exists(saveFileName.ToString()))
            {
                // Dispose on another instance may have removed the shared folder.
                Directory.CreateDirectory(TempSavePath);
                using (Bitmap subtractImg = EffectHelper.LoadImageFromFile(SubtractImagePath))
                using (Bitmap sourceImg = EffectHelper.LoadImageFromFile(SourceImagePath))
                {   
                    // The filter needs both images to have equal size and pixel format. On any
                    // mismatch, the subtract image is resized to the source's width and height,
                    // then cloned into the source's pixel format.
                    if (subtractImg.Width !=sourceImg.Width||
                        subtractImg.Height != sourceImg.Height||
                        subtractImg.PixelFormat != sourceImg.PixelFormat) 
                    {
                        ResizeEffect reEffect = new ResizeEffect(_appStartPath);
                        reEffect.SourceImagePath = SubtractImagePath;
                        reEffect.Width = sourceImg.Width;
                        reEffect.Height = sourceImg.Height;
                        using (Bitmap subtractImgResize= EffectHelper.LoadImageFromFile(reEffect.DoEffectReturnPath()))
                        using (Bitmap subtractImg2 = AForge.Imaging.Image.Clone(subtractImgResize, sourceImg.PixelFormat)) 
                        using (Bitmap result = new Subtract(subtractImg2).Apply(sourceImg))
                        {
                            result.Save(saveFileName.ToString(), ImageFormat.Png);
                        }
                    }
                    else
                    {
                        // Each channel becomes the source value minus the subtract value, floored
                        // at zero. For example, a source of 200 minus 250 gives 0.
                        using (Bitmap result = new Subtract(subtractImg).Apply(sourceImg))
                        {
                            result.Save(saveFileName.ToString(), ImageFormat.Png);
                        }
                    }
                }
            }
            return saveFileName.ToString();
        }

        #region
        /// <summary>
        /// 销毁效果，暂存文件管理
        /// </summary>
        public void Dispose()
        {
            try
            {
                // The existence check lets a second Dispose pass quietly, and any failure from
                // Delete reaches the caller.
                if (Directory.Exists(TempSavePath)) 
                {
                    Directory.Delete(TempSavePath, true);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion
    }
}
