/*
 * Reads the optional annotations of a volume effect pass into fields that steer how it runs: mips,
 * output format, an optional three-axis scale, repeat counts, and whether to size from the initial
 * volume. A missing annotation leaves its field at the default, which is false, zero, null or
 * Format.Unknown. Apply forwards to the wrapped pass.
 */
using System;
using SharpDX;
using SharpDX.DXGI;

using SeldaVik.Core;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Effects;

namespace SeldaVik.Graphics.Direct3D11.VolumeShaders
{
    public sealed class VolumeShaderPassInfo
    {
        public readonly EffectPass effectPass;

        public readonly bool ApplyMips;
        public readonly Format TextureFormat;
        public readonly Vector3? TextureScale;

        public readonly int RepeatCount;
        public readonly int RepeatNext;

        public bool SizeAsInitial;

        public VolumeShaderPassInfo(EffectPass effectPass)
        {
            this.effectPass = effectPass;

            effectPass.TryGetBoolAnnotationByName("mips", ref this.ApplyMips);

            string format = "";
            if (effectPass.TryGetStringAnnotationByName("format", ref format))
            {
                // The match ignores case, and an unknown name gives Format.Unknown, the same as
                // having no annotation.
                if (!Enum.TryParse<Format>(format, true, out TextureFormat))
                {
                    TextureFormat = Format.Unknown;
                }
            }
            else
            {
                TextureFormat = Format.Unknown;
            }

            Vector3 scale = Vector3.Zero;
            if (effectPass.TryGetVector3AnnotationByName("scale", ref scale))
            {
                // Null means there was no scale annotation, which is distinct from an explicit
                // zero scale.
                TextureScale = scale;
            }

            effectPass.TryGetBoolAnnotationByName("initial", ref this.SizeAsInitial);
            // repeat and repeatnext each stay 0 when their annotation is absent.
            effectPass.TryGetIntAnnotationByName("repeat", ref this.RepeatCount);
            effectPass.TryGetIntAnnotationByName("repeatnext", ref this.RepeatNext);
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext)
        {
            this.effectPass.Apply(graphicsContext);
        }
    }
}
