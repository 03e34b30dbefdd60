/*
 * Configures a RawBufferSpriteSource from node inputs: the raw buffer, the particle count, which
 * attributes are present and their byte offsets. It also computes the per-particle stride from the
 * enabled attributes. The source is created in the constructor, returned as the same instance on
 * every call and disposed by Dispose.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Core.Collections;

using SharpDX;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ComVisible(false)]
    [ServiceImporter]
    public class RawBufferSpriteSourceNode : IDisposable
    {
        RawBufferSpriteSource source;

        public RawBufferSpriteSourceNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }

            source = new RawBufferSpriteSource(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.layers.rawbufferspritesource", "RawBufferSource", "Direct3D11", SubCategory = "Sprites", Author ="daldetro", Help = "")]
        [Operator(false)]
        public ISpriteSource This(
                                RawBufferReadView input,
                                int particleCount,
                                bool enableColor,
                                bool enableNormal,
                                bool enableSize,
                                int colorOffset,
                                int normalOffset,
                                int sizeOffset
                                )
        {
            source.Buffer = input;
            // The int is cast to uint without a check, so a negative count becomes a very large
            // unsigned value.
            source.Options.ParticleCount= (uint)particleCount;
            source.Options.EnableColor  = enableColor;
            source.Options.EnableNormal = enableNormal;
            source.Options.EnableSize   = enableSize;

            source.OffsetBuffer.colorStartOffset    = (uint)colorOffset;
            source.OffsetBuffer.normalStartOffset   = (uint)normalOffset;
            source.OffsetBuffer.sizeStartOffset     = (uint)sizeOffset;

            // The stride starts from a 12-byte base and adds 16, 12 and 4 bytes for color, normal
            // and size. All enabled gives 12+16+12+4 = 44, and color alone gives 28. The offsets
            // are stored as given and not checked against this stride.
            int rsize = 12;
            if(enableColor) rsize+=16;
            if(enableNormal) rsize+=12;
            if(enableSize) rsize+=4;

            source.OffsetBuffer.particleStride = (uint)rsize;

            return source;
        }

        public void Dispose()
        {
            source.Dispose();
        }
    }
}
