/*
 * The contract every effect meets: a display name, a source path, and the result given either as
 * an image or as a saved file's path.
 */
using System;

namespace JaldaFen.ImageEffects
{
    /// <summary>
    /// 图片效果接口
    /// </summary>
    public interface IEffect : IDisposable
    {
        string EffectName { get; }

        string SourceImagePath { get; set; }

        System.Drawing.Image DoEffectReturnImage();

        string DoEffectReturnPath();
    }
}
