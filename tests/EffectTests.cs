/*
 * Checks each image effect against pixel values worked out by hand on tiny PNGs. The PNGs sit in a
 * fresh temp folder, which is also every effect's base folder for its cache and results, and the
 * folder is deleted after each test. SaveImage writes the inputs. PixelOf and LoadImageFromFile
 * read the results back, and AssertRgb compares only R, G and B, so alpha and palette details do
 * not matter. TwoImageEffect lets one theory cover all five two-image effects.
 */
using JaldaFen.ImageEffects;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace ProofsAndAlgorithms.Tests
{
    public class EffectTests : IDisposable
    {
        /// <summary>
        /// Ends with a separator because every path is built by plain concatenation with _dir.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + Path.DirectorySeparatorChar;

        public EffectTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Pixel i goes to column i % width, row i / width, and once the colours run out the last
        /// one repeats, so a single colour fills the image. The file is PNG whatever the name says.
        /// </summary>
        private string SaveImage(string name, PixelFormat format, int width, int height, params Color[] pixels)
        {
            string path = _dir + name;
            using (Bitmap image = new Bitmap(width, height, format))
            {
                for (int i = 0; i < width * height; i++)
                {
                    image.SetPixel(i % width, i / width, pixels[Math.Min(i, pixels.Length - 1)]);
                }
                image.Save(path, ImageFormat.Png);
            }
            return path;
        }

        private static Color PixelOf(string path, int x = 0, int y = 0)
        {
            using (Bitmap image = EffectHelper.LoadImageFromFile(path))
            {
                return image.GetPixel(x, y);
            }
        }

        private static void AssertRgb(int r, int g, int b, Color actual)
        {
            Assert.Equal(new[] { r, g, b }, new int[] { actual.R, actual.G, actual.B });
        }

        /// <summary>
        /// Sets the matching second-image property for each name; any other name, such as "Mask",
        /// gives MaskEffect.
        /// </summary>
        private IEffect TwoImageEffect(string name, string source, string second)
        {
            switch (name)
            {
                case "Add": return new AddEffect(_dir) { SourceImagePath = source, AddImagePath = second };
                case "Subtract": return new SubtractEffect(_dir) { SourceImagePath = source, SubtractImagePath = second };
                case "Difference": return new DifferenceEffect(_dir) { SourceImagePath = source, DifferenceImagePath = second };
                case "Intersect": return new IntersectEffect(_dir) { SourceImagePath = source, IntersectImagePath = second };
                case "Merge": return new MergeEffect(_dir) { SourceImagePath = source, MergeImagePath = second };
                default: return new MaskEffect(_dir) { SourceImagePath = source, MaskImagePath = second };
            }
        }

        // Each row runs the effect twice: with a second image of the source's size and format, and
        // with one of another size and format, which the effect resizes and converts first.
        [Theory]
        [InlineData("Add", "图片相加", 255, 150, 70)]
        [InlineData("Subtract", "图片色彩相消", 100, 50, 0)]
        [InlineData("Difference", "图片差值", 100, 50, 10)]
        [InlineData("Intersect", "图片交叉", 100, 50, 30)]
        [InlineData("Merge", "图片合并", 200, 100, 40)]
        public void TwoImageEffectCombinesEachChannel(string name, string effectName, int r, int g, int b)
        {
            // Per channel, source 200,100,30 with second 100,50,40 gives: Add 300 held to 255,
            // then 150 and 70; Subtract 100, 50, and -10 held to 0; Difference 100, 50, 10;
            // Intersect the smaller value; Merge the larger.
            string source = SaveImage("source.png", PixelFormat.Format24bppRgb, 3, 2, Color.FromArgb(200, 100, 30));
            string sameSize = SaveImage("same.png", PixelFormat.Format24bppRgb, 3, 2, Color.FromArgb(100, 50, 40));
            // 5x4 at 32bpp, so both the resize and the format conversion take place.
            string otherSize = SaveImage("other.png", PixelFormat.Format32bppArgb, 5, 4, Color.FromArgb(100, 50, 40));
            foreach (string second in new[] { sameSize, otherSize })
            {
                using (IEffect effect = TwoImageEffect(name, source, second))
                {
                    Assert.Equal(effectName, effect.EffectName);
                    string result = effect.DoEffectReturnPath();
                    using (Bitmap image = EffectHelper.LoadImageFromFile(result))
                    {
                        // The result keeps the source's 3x2 size and 24bpp format. The last pixel
                        // (2,1) is checked, and a uniform second image still holds 100,50,40 there
                        // after resizing.
                        Assert.Equal(new Size(3, 2), image.Size);
                        Assert.Equal(PixelFormat.Format24bppRgb, image.PixelFormat);
                        AssertRgb(r, g, b, image.GetPixel(2, 1));
                    }
                }
            }
        }

        [Fact]
        public void MaskBlackensPixelsUnderBlackMaskPixelsAfterResizingTheMask()
        {
            string source = SaveImage("source.png", PixelFormat.Format24bppRgb, 2, 1, Color.FromArgb(200, 100, 30));
            // Mask pixels are black, black, white, white because the last colour repeats; shrunk
            // to 2 wide, the left pixel is black and the right white, so only pixel 0 turns black.
            string mask = SaveImage("mask.png", PixelFormat.Format32bppArgb, 4, 1, Color.Black, Color.Black, Color.White);
            using (IEffect effect = TwoImageEffect("Mask", source, mask))
            {
                Assert.Equal("图片遮罩", effect.EffectName);
                string result = effect.DoEffectReturnPath();
                AssertRgb(0, 0, 0, PixelOf(result, 0));
                AssertRgb(200, 100, 30, PixelOf(result, 1));
            }
        }

        [Fact]
        public void BrightnessAddsTheValueHeldWithinRangeAndNamesTheFileByIt()
        {
            string source = SaveImage("source.png", PixelFormat.Format24bppRgb, 1, 1, Color.FromArgb(250, 100, 10));
            using (BrightnessEffect effect = new BrightnessEffect(_dir) { SourceImagePath = source, AjustValue = 20 })
            {
                string brighter = effect.DoEffectReturnPath();
                // The same object run again with a new value writes a second file named by that
                // value.
                effect.AjustValue = -20;
                string darker = effect.DoEffectReturnPath();
                Assert.EndsWith("20.PNG", brighter);
                Assert.EndsWith("-20.PNG", darker);
                // 250+20 is held to 255, then 100+20 and 10+20; going down, 250-20, 100-20, and
                // 10-20 held to 0.
                AssertRgb(255, 120, 30, PixelOf(brighter));
                AssertRgb(230, 80, 0, PixelOf(darker));
            }
        }

        [Fact]
        public void GrayWritesAn8bppImageOfTheBT709Weights()
        {
            string source = SaveImage("source.png", PixelFormat.Format24bppRgb, 1, 1, Color.FromArgb(200, 100, 50));
            using (GrayEffect effect = new GrayEffect(_dir) { SourceImagePath = source })
            {
                string result = effect.DoEffectReturnPath();
                using (Bitmap image = EffectHelper.LoadImageFromFile(result))
                {
                    Assert.Equal(PixelFormat.Format8bppIndexed, image.PixelFormat);
                    // 0.2125*200 + 0.7154*100 + 0.0721*50 = 117.645, truncated to 117; a gray
                    // palette entry gives equal R, G and B.
                    AssertRgb(117, 117, 117, image.GetPixel(0, 0));
                }
            }
        }

        [Fact]
        public void InvertTakesEachChannelFrom255()
        {
            string source = SaveImage("source.png", PixelFormat.Format24bppRgb, 1, 1, Color.FromArgb(200, 100, 30));
            using (InvertEffect effect = new InvertEffect(_dir) { SourceImagePath = source })
            {
                // Each channel is taken from 255: 255-200, 255-100, 255-30.
                AssertRgb(55, 155, 225, PixelOf(effect.DoEffectReturnPath()));
            }
        }

        [Fact]
        public void FlipMirrorsAcrossXOrYIntoItsOwnFile()
        {
            // Green sits top right and blue bottom left, so a left-right mirror puts green at
            // (0,0) and an up-down mirror puts blue there.
            string source = SaveImage("source.png", PixelFormat.Format24bppRgb, 2, 2, Color.Red, Color.Green, Color.Blue, Color.White);
            using (FlipEffect horizontal = new FlipEffect(_dir) { SourceImagePath = source, RotateType = RotateFlipType.RotateNoneFlipX })
            using (FlipEffect vertical = new FlipEffect(_dir) { SourceImagePath = source, RotateType = RotateFlipType.Rotate180FlipX })
            {
                Assert.Equal("水平翻转", horizontal.EffectName);
                Assert.Equal("垂直翻转", vertical.EffectName);
                string x = horizontal.DoEffectReturnPath();
                string y = vertical.DoEffectReturnPath();
                Assert.EndsWith("X.PNG", x);
                Assert.EndsWith("Y.PNG", y);
                // Compared with ToArgb because Color equality also compares the known-colour name,
                // and a pixel read back is never a named colour.
                Assert.Equal(Color.Green.ToArgb(), PixelOf(x, 0, 0).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), PixelOf(y, 0, 0).ToArgb());
            }
        }

        [Fact]
        public void SameInputReturnsTheCachedFileAndDisposeRemovesTheCacheFolder()
        {
            string source = SaveImage("source.png", PixelFormat.Format24bppRgb, 1, 1, Color.FromArgb(200, 100, 30));
            string second = SaveImage("second.png", PixelFormat.Format24bppRgb, 1, 1, Color.FromArgb(100, 50, 40));
            // The cache lies under the base folder given to the constructor, in a folder for each
            // effect type.
            string cacheFolder = _dir + "\\EffectCache\\AddCache\\";
            AddEffect effect = new AddEffect(_dir) { SourceImagePath = source, AddImagePath = second };
            // The swapped inputs must give a different file, so the cache key keeps which image is
            // the source and which is added.
            AddEffect swapped = new AddEffect(_dir) { SourceImagePath = second, AddImagePath = source };
            string first = effect.DoEffectReturnPath();
            Assert.NotEqual(first, swapped.DoEffectReturnPath());
            // With the source emptied, only the cached file can answer.
            File.WriteAllBytes(source, new byte[0]);
            Assert.Equal(first, effect.DoEffectReturnPath());
            Assert.True(Directory.Exists(cacheFolder));
            // Dispose removes the AddCache folder itself, not only the file it returned.
            effect.Dispose();
            Assert.False(Directory.Exists(cacheFolder));
        }
    }
}
