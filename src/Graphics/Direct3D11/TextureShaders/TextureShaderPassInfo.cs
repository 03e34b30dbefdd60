/*
 * Reads the optional annotations of one effect pass into fields that describe how the pass is run:
 * mips, output format, an optional scale, repeat counts, whether to size from the initial texture,
 * and group size. A missing annotation leaves its field at the default, which is false, zero, null
 * or Format.Unknown. IsCompute mirrors the pass's own compute flag. Apply forwards to the wrapped
 * pass.
 */
using System;
using SharpDX;
using SharpDX.DXGI;

using SeldaVik.Core;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Effects;

namespace SeldaVik.Graphics.Direct3D11.TextureShaders
{
    public sealed class TextureShaderPassInfo
    {
        public readonly EffectPass effectPass;

        public readonly bool ApplyMips;
        public readonly Format TextureFormat;
        public readonly Vector2? TextureScale;

        public readonly int RepeatCount;
        public readonly int RepeatNext;

        public bool SizeAsInitial;

        public Size2 groupSize;

        public bool IsCompute = false;

        public TextureShaderPassInfo(EffectPass effectPass)
        {
            this.effectPass = effectPass;
           
            if (this.effectPass.IsCompute)
            {
                IsCompute = true;
            }

            this.ApplyMips = false;
            // ApplyMips is set to false before the lookup, so it has a defined value when the pass
            // has no "mips" annotation.
            effectPass.TryGetBoolAnnotationByName("mips", ref this.ApplyMips);

            string format = "";
            if (effectPass.TryGetStringAnnotationByName("format", ref format))
            {
                // The parse ignores case, and an unrecognized name becomes Format.Unknown, the
                // same as having no format annotation.
                if (!Enum.TryParse<Format>(format, true, out TextureFormat))
                {
                    TextureFormat = Format.Unknown;
                }
            }
            else
            {
                TextureFormat = Format.Unknown;
            }

            Vector2 scale = Vector2.Zero;
            if (effectPass.TryGetVector2AnnotationByName("scale", ref scale))
            {
                // TextureScale stays null unless the annotation exists, so callers can tell "no
                // scale" apart from an explicit (0,0).
                TextureScale = scale;
            }

            effectPass.TryGetBoolAnnotationByName("initial", ref this.SizeAsInitial);
            effectPass.TryGetIntAnnotationByName("repeat", ref this.RepeatCount);
            effectPass.TryGetIntAnnotationByName("repeatnext", ref this.RepeatNext);
            // tx and ty fill the width and height of groupSize; each stays 0 when its annotation
            // is absent.
            effectPass.TryGetIntAnnotationByName("tx", ref this.groupSize.Width);
            effectPass.TryGetIntAnnotationByName("ty", ref this.groupSize.Height);
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext)
        {
            this.effectPass.Apply(graphicsContext);
        }
    }
}
