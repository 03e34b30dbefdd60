/*
 * Wraps one world-texture emitter built on the graphics device. Each evaluation fills its filter
 * constants with the transposed transforms, a region of interest covering the world texture, emit
 * bounds and a mask reference. It then assigns the world, filter and colour textures and an emit
 * offset. Unlike the other nodes, This returns the concrete WorldTextureEmitter type. Dispose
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
	public class WorldTextureEmitterNode : IDisposable
	{
		WorldTextureEmitter emitter;

		/// <summary>
		/// Seeded once per node and used for a fresh emit offset whenever no custom offset is
		/// requested.
		/// </summary>
		Random r = new Random();


		public WorldTextureEmitterNode(Direct3D11GraphicsDevice graphicsDevice)
		{
			emitter = new WorldTextureEmitter(graphicsDevice);
		}

		#region IDisposable Members

		public void Dispose()
		{
			SeldaVik.Core.Utilities.SafeDispose(ref emitter);
		}

		#endregion IDisposable Members

		[Metadata(
			"flt.library.graphics.direct3d11.particles.emitters.worldtexture",
			"WorldMapEmitter", 
			"Particles", 
			SubCategory = "Direct3D11", 
			Author = "daldetro", 
			Help = "", 
			HeaderKey = "particleemitter"
			)]
		[Operator(false)]
		public WorldTextureEmitter This(
			[Default(true)]bool enabled,
			[Default( 32)] int maxEmitCount,
			[Default(1f)] float emitCoverage,
			Texture2dReadView worldTexture,
			Texture2dReadView filterTexture,
			Texture2dReadView colorTexture,
			Matrix transform,
			Matrix cameraTransform,
			[Default(-10, -10, 0.0001f )]	Vector3 minimumBounds,
			[Default(10, 10, 10)]	Vector3 maximumBounds,

			int filterReference = 0,
			DepthEmitterShaders.MaskComparer filterComparison = DepthEmitterShaders.MaskComparer.NotEquals,

			bool useCustomEmitOffset = false,
			int customEmitOffset = 0,
			int emitterID = 0
			)
		{
			emitter.Enabled = enabled;
			emitter.EmitterID = emitterID;

			emitter.Comparer = filterComparison;
			emitter.EmitCoverage = emitCoverage;

			emitter.cbFilterData.Transform = Matrix.Transpose(transform);
			// The region of interest spans the whole world texture, from (0,0) to its width and
			// height. With a null world texture, Z and W keep whatever values an earlier call
			// stored.
			emitter.cbFilterData.RegionOfInterest.X = 0;
			emitter.cbFilterData.RegionOfInterest.Y = 0;

			if (worldTexture != null)
            {
				emitter.cbFilterData.RegionOfInterest.Z = worldTexture.Size.Width;
				emitter.cbFilterData.RegionOfInterest.W = worldTexture.Size.Height;
			}


			// The filter colour is always white, since this node has no colour input.
			emitter.cbFilterData.Color = Color.White;
			emitter.cbFilterData.MinimumBounds = minimumBounds;
			emitter.cbFilterData.MaximumBounds = maximumBounds;
			// The cast wraps negative references, so -1 becomes 4294967295.
			emitter.cbFilterData.referenceValue = (uint)filterReference;
			emitter.cbFilterData.CameraTransform = Matrix.Transpose(cameraTransform);

			emitter.WorldTexture = worldTexture;
			emitter.ColorTexture = colorTexture;
			emitter.FilterTexture = filterTexture;

			emitter.MaxEmitCount = maxEmitCount;

			// As in VolumeEmitterNode, a random offset is drawn on every call unless a custom one
			// is given.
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
	}
}
