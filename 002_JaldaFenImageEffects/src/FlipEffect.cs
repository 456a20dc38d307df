/*
 * Mirrors a source image with GDI+ RotateFlip and caches the result as a PNG in the start path's
 * EffectCache\FlipCache folder. RotateType chooses both the flip and the suffix of the cached file
 * name, and EffectName gives a label only for RotateNoneFlipX and Rotate180FlipX. The constructor
 * creates the folder. DoEffectReturnPath writes the file, DoEffectReturnImage loads it, and
 * Dispose deletes the folder.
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
    /// 翻转类
    /// </summary>
    public class FlipEffect : IEffect
    {
        public string EffectName
        {
            get
            {
                if (this.RotateType == RotateFlipType.RotateNoneFlipX)
                {
                    return "水平翻转";
                }
                else if (this.RotateType == RotateFlipType.Rotate180FlipX)
                {
                    return "垂直翻转";
                }
                // Any other RotateType has no label.
                return null;
            }
        }

        private string TempSavePath { get; set; }

        public string SourceImagePath { get; set; }

        public RotateFlipType RotateType { get; set; }

        public FlipEffect(string appStartPath)
        {
            // For example C:\App gives C:\App\EffectCache\FlipCache\; an existing trailing
            // backslash is not doubled.
            StringBuilder sb = new StringBuilder();
            sb.Append(appStartPath);
            if (!sb.ToString().EndsWith("\\"))
            {
                sb.Append("\\");
            }
            sb.Append("EffectCache\\FlipCache\\");
            if (!Directory.Exists(sb.ToString()))
            {
                Directory.CreateDirectory(sb.ToString());
            }
            TempSavePath = sb.ToString();
        }

        public System.Drawing.Image DoEffectReturnImage()
        {
            return System.Drawing.Image.FromFile(DoEffectReturnPath());
        }

        public string DoEffectReturnPath()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(TempSavePath);
            sb.Append(JaldaFen.Common.DEncryptUtility.MD5Helper.GetMD5(SourceImagePath));
            // The suffix keeps the cached files for the two flips of one source apart:
            // RotateNoneFlipX gives X, and every other RotateType gives Y.
            if (this.RotateType == RotateFlipType.RotateNoneFlipX)
            {
                sb.Append("X");
            }
            else
            {
                sb.Append("Y");
            }
            sb.Append(".PNG");
            if (!File.Exists(sb.ToString()))
            {
                // Dispose on another instance may have removed the shared folder.
                Directory.CreateDirectory(TempSavePath);
                // RotateFlip changes only the loaded copy in place; the source file is not
                // written, only the new PNG.
                using (Image srcImg = System.Drawing.Image.FromFile(SourceImagePath))
                {
                    srcImg.RotateFlip(RotateType);
                    srcImg.Save(sb.ToString(), ImageFormat.Png);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// This removes the folder shared by every FlipEffect on the same start path.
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
