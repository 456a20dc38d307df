/*
 * Inverts the colours of a source image with AForge's Invert filter and caches the result as a PNG
 * in the start path's EffectCache\InvertCache folder. The constructor creates the folder. After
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
    /// 颜色反转类
    /// </summary>
    public class InvertEffect : IEffect
    {
        public string EffectName
        {
            get
            {
                return "颜色反转";
            }
        }

        private string TempSavePath { get; set; }

        public string SourceImagePath { get; set; }

        public InvertEffect(string appStartPath)
        {
            // For example C:\App becomes C:\App\EffectCache\InvertCache\; an existing trailing
            // backslash is not doubled.
            StringBuilder sb = new StringBuilder();
            sb.Append(appStartPath);
            if (!sb.ToString().EndsWith("\\"))
            {
                sb.Append("\\");
            }
            sb.Append("EffectCache\\InvertCache\\");
            if (!Directory.Exists(sb.ToString()))
            {
                Directory.CreateDirectory(sb.ToString());
            }
            TempSavePath = sb.ToString();
        }

        /// <summary>
        /// The returned image keeps its PNG open until it is disposed.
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
                // For 8-bit channels Invert replaces each value v with 255 minus v, so 200 becomes
                // 55.
                using (Bitmap srcImg = new Bitmap(SourceImagePath))
                using (Bitmap result = new AForge.Imaging.Filters.Invert().Apply(srcImg))
                {
                    result.Save(sb.ToString(), ImageFormat.Png);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// This deletes the folder shared by all InvertEffect instances on the same start path.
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
