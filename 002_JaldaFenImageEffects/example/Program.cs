/*
 * A command-line demo that takes exactly two image paths and builds eleven effects, each with the
 * program's base directory as its working folder. It then prints each effect's name beside the
 * file that its DoEffectReturnPath wrote.
 */
using System;
using System.Drawing;
using System.IO;

namespace JaldaFen.ImageEffects.Example
{
    /// <summary>
    /// Runs every effect on a source image and a second image, and prints each result's path.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Any other argument count prints the usage line and returns exit code 1; 0 means
            // every effect ran.
            if (args.Length != 2)
            {
                Console.WriteLine("用法：EffectsExample.exe <源图片> <第二张图片>");
                return 1;
            }
            string appStartPath = AppDomain.CurrentDomain.BaseDirectory;
            // Made absolute against the current directory, so the effects, which work under
            // appStartPath, still find relative inputs.
            string source = Path.GetFullPath(args[0]);
            string second = Path.GetFullPath(args[1]);
            // Two FlipEffects: RotateNoneFlipX mirrors left to right, and Rotate180FlipX, which
            // equals a top-to-bottom flip, mirrors up and down; the tests expect their files to
            // end in X and Y.
            IEffect[] effects =
            {
                new AddEffect(appStartPath) { SourceImagePath = source, AddImagePath = second },
                new SubtractEffect(appStartPath) { SourceImagePath = source, SubtractImagePath = second },
                new DifferenceEffect(appStartPath) { SourceImagePath = source, DifferenceImagePath = second },
                new IntersectEffect(appStartPath) { SourceImagePath = source, IntersectImagePath = second },
                new MergeEffect(appStartPath) { SourceImagePath = source, MergeImagePath = second },
                new MaskEffect(appStartPath) { SourceImagePath = source, MaskImagePath = second },
                new BrightnessEffect(appStartPath) { SourceImagePath = source, AjustValue = 40 },
                new GrayEffect(appStartPath) { SourceImagePath = source },
                new InvertEffect(appStartPath) { SourceImagePath = source },
                new FlipEffect(appStartPath) { SourceImagePath = source, RotateType = RotateFlipType.RotateNoneFlipX },
                new FlipEffect(appStartPath) { SourceImagePath = source, RotateType = RotateFlipType.Rotate180FlipX },
            };
            foreach (IEffect effect in effects)
            {
                Console.WriteLine("{0}: {1}", effect.EffectName, effect.DoEffectReturnPath());
            }
            return 0;
        }
    }
}
