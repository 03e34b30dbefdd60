/*
 * Wraps one volume emitter built on the graphics device and reconfigures it on each evaluation. It
 * copies the transform, colour, comparison reference and tolerance into the emitter's filter
 * constants, then assigns the input and colour 3D textures, emit limits and comparer. The emit
 * offset is either supplied by the caller or drawn fresh from a per-node random generator. Dispose
 * releases the emitter.
 */
using System;
using SharpDX.DXGI;
using SharpDX.Direct3D11;
using System.Runtime.InteropServices;
using System.ComponentModel.Composition;

using SharpDX.Mathematics.Interop;

using SeldaVik.Core;
using SeldaVik.Core.Attributes;

using SharpDX;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;

using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
	[ServiceImporter]
	[ComVisible(false)]
	public class VolumeEmitterNode : IDisposable
	{
		VolumeEmitter emitter;

		/// <summary>
		/// The generator is created once per node and then reused on every evaluation.
		/// </summary>
		Random r = new Random();

		public VolumeEmitterNode(Direct3D11GraphicsDevice graphicsDevice)
		{
			emitter = new VolumeEmitter(graphicsDevice);
		}

		[Metadata(
			"flt.library.graphics.direct3d11.particles.emitters.volume",
			"VolumeEmitter",
			"Particles",
			SubCategory = "Direct3D11",
			Author = "daldetro",
			Help = "",
			HeaderKey = "particleemitter"
		)]
		[Operator(false)]
		public IParticleEmitter This(
			[Default(true)]bool enabled,
			bool emitAll,
			[Default(32)] int maxEmitCount,
			Texture3dReadView inputVolume,
			Texture3dReadView colorVolume,
			Matrix transform,
			[Default(1, 1, 1, 1)]Color4 color,
			VolumeEmitterShaders.Comparer mode = VolumeEmitterShaders.Comparer.Inside,
			float referenceValue = 0,
			float tolerance = 0.0001f,
			bool useCustomEmitOffset = false,
			int customEmitOffset = 0,
			int emitterID = 0
			)
		{
			emitter.Enabled = enabled;
			emitter.EmitterID = emitterID;

			// The transform is stored transposed, as WorldTextureEmitterNode also does for both of
			// its matrices.
			emitter.cbFilterData.Transform = Matrix.Transpose(transform);
			emitter.cbFilterData.Color = color;
			emitter.cbFilterData.ReferenceValue = referenceValue;
			emitter.cbFilterData.Tolerance = tolerance;


			emitter.InputTexture = inputVolume;
			emitter.ColorTexture = colorVolume;

			emitter.MaxEmitCount = maxEmitCount;
			emitter.Comparer = mode;

			emitter.EmitAll = emitAll;

			// Without a custom offset, Random.Next yields a different non-negative value on each
			// evaluation, so the offset changes from frame to frame. A custom offset keeps it
			// fixed.
			if(useCustomEmitOffset)
			{
				emitter.Offset = customEmitOffset;
			}
			else
			{
				emitter.Offset = r.Next();
			}


			return emitter;
		}

		public void Dispose()
		{
			SeldaVik.Core.Utilities.SafeDispose(ref emitter);
		}
	}
}
