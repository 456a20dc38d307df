using System;
using System.IO;
using System.Text;
using System.Drawing.Imaging;
using System.Drawing;
using JaldaFen.Common.DEncryptUtility;

namespace JaldaFen.ImageEffects
{
    /// <summary>
    /// 图片缩放类
    /// </summary>
    public class ResizeEffect : IEffect
    {
        public string EffectName
        {
            get
            {
                return "图片缩放";
            }
        }

        private string TempSavePath { get; set; }

        public string SourceImagePath { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        /// <summary>
        /// Results go to &lt;appStartPath&gt;\EffectCache\ResizeCache\. A trailing backslash is
        /// added first so both forms of the start path match.
        /// </summary>
        public ResizeEffect(string appStartPath)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(appStartPath);
            if (!sb.ToString().EndsWith("\\"))
            {
                sb.Append("\\");
            }
            sb.Append("EffectCache\\ResizeCache\\");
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
            // The key is the MD5 of the path with the size, so each size has its own file.
            sb.Append(MD5Helper.GetMD5(SourceImagePath + "_" + Width + "x" + Height));
            sb.Append(".PNG");
            if (!File.Exists(sb.ToString()))
            {
                // Dispose on another instance may have removed the shared folder.
                Directory.CreateDirectory(TempSavePath);
                using (Bitmap srcImg = EffectHelper.LoadImageFromFile(SourceImagePath))
                {
                    using (Bitmap result = new Bitmap(srcImg, Width, Height))
                    {
                        result.Save(sb.ToString(), ImageFormat.Png);
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// This deletes the folder shared by all ResizeEffect instances on the same start path.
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
                throw ex;
            }
        }
    }
}
