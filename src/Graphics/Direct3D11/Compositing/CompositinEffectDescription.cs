/*
 * Setup for a compositing effect: its name, an optional default constant buffer with its size, an
 * optional mask, and an optional default sampler with its preset.
 */
using SeldaVik.Core.Graphics;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11.Compositing {
    public struct CompositinEffectDescription {
        public string Name;
        public bool EnableDefaultConstantBuffer;
        public int DefaultConstantBufferSize;
        public bool EnableMask;
        public bool EnableDefaultSampler;
        public SamplerStatePreset DefaultSamplerPreset;
    }
}
