/*
 * Turns a source image to grayscale with AForge's GrayscaleBT709 filter and caches the result as a
 * PNG in the start path's EffectCache\GrayCache folder. The constructor creates the folder. After
 * SourceImagePath is set, DoEffectReturnPath builds or reuses the file, DoEffectReturnImage loads
 * it, and Dispose deletes the folder.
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
    /// 黑白效果类
    /// </summary>
    public class GrayEffect : IEffect
    {
        public string EffectName
        {
            get
            {
                return "黑白图片";
            }
        }

        private string TempSavePath { get; set; }

        public string SourceImagePath { get; set; }

        public GrayEffect(string appStartPath)
        {
            // For example C:\App becomes C:\App\EffectCache\GrayCache\; a trailing backslash on
            // the start path is not doubled.
            StringBuilder sb = new StringBuilder();
            sb.Append(appStartPath);
            if (!sb.ToString().EndsWith("\\"))
            {
                sb.Append("\\");
            }
            sb.Append("EffectCache\\GrayCache\\");
            if (!Directory.Exists(sb.ToString()))
            {
                Directory.CreateDirectory(sb.ToString());
            }
            TempSavePath = sb.ToString();
        }

        /// <summary>
        /// The returned image keeps the PNG open until it is disposed.
        /// </summary>
        public System.Drawing.Image DoEffectReturnImage()
        {
            return System.Drawing.Image.FromFile(DoEffectReturnPath());
        }

        public string DoEffectReturnPath()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(TempSavePath);
            // The effect has no settings, so the hash of the source path alone names the cached
            // file.
            sb.Append(JaldaFen.Common.DEncryptUtility.MD5Helper.GetMD5(SourceImagePath));
            sb.Append(".PNG");
            if (!File.Exists(sb.ToString()))
            {
                // Dispose on another instance may have removed the shared folder.
                Directory.CreateDirectory(TempSavePath);
                // GrayscaleBT709 weights red, green and blue with the BT.709 luma weights and
                // returns a new 8-bit grayscale bitmap.
                using (Bitmap srcImg = new Bitmap(SourceImagePath))
                using (Bitmap result = new AForge.Imaging.Filters.GrayscaleBT709().Apply(srcImg))
                {
                    result.Save(sb.ToString(), ImageFormat.Png);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// This deletes the folder shared by all GrayEffect instances on the same start path.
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
                // Rethrows a failed delete, such as one caused by a PNG that is still open.
                throw ex;
            }
        }
    }
}
