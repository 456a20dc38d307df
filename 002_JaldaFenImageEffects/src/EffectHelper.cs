using System.Drawing;
using System.IO;

namespace JaldaFen.ImageEffects
{
    /// <summary>
    /// 效果辅助类
    /// </summary>
    public static class EffectHelper
    {
        /// <summary>
        /// A Bitmap of the file in its own pixel format. The file is read into memory first, so it
        /// is not left locked.
        /// </summary>
        public static Bitmap LoadImageFromFile(string path)
        {
            return new Bitmap(new MemoryStream(File.ReadAllBytes(path)));
        }
    }
}
