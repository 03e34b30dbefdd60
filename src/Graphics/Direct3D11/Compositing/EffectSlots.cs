/*
 * Named binding slot numbers for compositing effects. Code uses these names for the mask texture,
 * mask sampler, dry/wet buffer and texture-size buffer instead of literal indices.
 */
using SeldaVik.Core.Graphics;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System.CodeDom.Compiler;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11.Compositing {
	public static class EffectSlots {
		public const int MaskTextureSlot = 32;
		public const int DryWetBufferSlot = 10;
		public const int TextureSizeBufferSlot = 9;
		public const int MaskSamplerSlot = 1;
	}
}
