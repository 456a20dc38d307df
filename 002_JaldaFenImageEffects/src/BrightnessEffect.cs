/*
 * Brightens or darkens a source image with AForge's BrightnessCorrection filter and caches the
 * result as a PNG in the start path's EffectCache\BrightnessCache folder. The constructor creates
 * the folder. SourceImagePath and AjustValue are set before DoEffectReturnPath builds or reuses
 * the file; DoEffectReturnImage loads it, and Dispose deletes the folder.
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
    /// 美白效果类
    /// </summary>
    public class BrightnessEffect : IEffect
    {
        public string EffectName
        {
            get
            {
                return "美白效果";
            }
        }

        private string TempSavePath { get; set; }

        public string SourceImagePath { get; set; }

        public int AjustValue { get; set; }

        public BrightnessEffect(string appStartPath)
        {
            // For example C:\App becomes C:\App\EffectCache\BrightnessCache\; a start path that
            // already ends in a backslash does not get a second one.
            StringBuilder sb = new StringBuilder();
            sb.Append(appStartPath);
            if (!sb.ToString().EndsWith("\\"))
            {
                sb.Append("\\");
            }
            sb.Append("EffectCache\\BrightnessCache\\");
            if (!Directory.Exists(sb.ToString()))
            {
                Directory.CreateDirectory(sb.ToString());
            }
            TempSavePath = sb.ToString();
        }

        /// <summary>
        /// The returned image keeps its PNG open until disposed, which stops Dispose from deleting
        /// the folder.
        /// </summary>
        public System.Drawing.Image DoEffectReturnImage()
        {
            return System.Drawing.Image.FromFile(DoEffectReturnPath());
        }

        public string DoEffectReturnPath()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(TempSavePath);
            sb.Append(JaldaFen.Common.DEncryptUtility.MD5Helper.GetMD5(SourceImagePath));
            // The adjust value is part of the file name, so each value gets its own cached PNG: 20
            // gives the hash then 20.PNG, and -20 gives the hash then -20.PNG.
            sb.Append(AjustValue);
            sb.Append(".PNG");
            if (!File.Exists(sb.ToString()))
            {
                // Dispose on another instance may have removed the shared folder.
                Directory.CreateDirectory(TempSavePath);
                // The source is read straight from its path, and the filter writes a new bitmap;
                // both are disposed once the PNG is saved.
                using (Bitmap srcImg = new Bitmap(SourceImagePath))
                using (Bitmap result = new AForge.Imaging.Filters.BrightnessCorrection() { AdjustValue = AjustValue }.Apply(srcImg))
                {
                    result.Save(sb.ToString(), ImageFormat.Png);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// This removes the folder shared by every BrightnessEffect on the same start path.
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
                // Rethrows a failed delete, for example when a cached PNG is still open.
                throw ex;
            }
        }
    }
}
