/*
 * Fills immutable structured buffers with seeded random data: floats, Vector2 values or Vector3
 * values built from an input and a width, or barycentric Vector3 triples. Each method releases the
 * previous view, generates count elements only when count is positive, uploads them and returns
 * the new read view. One field holds the single current view for all four methods, so calling any
 * of them replaces what another produced.
 */
using System;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Maths.Generators;
using SeldaVik.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter]
	[ComVisible(false)]
	public class RandomBuffer : IDisposable
	{
		Direct3D11GraphicsDevice graphicsDevice;
		StructuredBufferReadView readView;
		
		public RandomBuffer(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");
			this.graphicsDevice = graphicsDevice;
		}
		
		[Operator(false)]
		[Metadata("flt.library.graphics.direct3d11.buffers.random1d", "RandomBuffer1d", "Direct3D11", SubCategory = "", Author = "daldetro", Help = "")]
		[IfAnyChanged]
		public StructuredBufferReadView Random1d(
			float input,
			[Default(1f)]float width,
			int seed,
			[Default(1)]int count)
		{
			Dispose();
			
			// A count of zero or below skips generation and upload, leaving the field as Dispose
			// left it.
			if (count > 0) {
				// The generator receives count, seed, width and input in that order. arr.Length
				// sets the buffer's element count, so a count of 4 yields a four-element buffer.
				var arr = RandomGenerator.GenerateFloat(count, seed, width, input);
				// Only the acquired read view outlives the using block; the buffer object is
				// disposed when the block ends.
				using (var buffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer(arr, arr.Length))
					this.readView = buffer.AcquireReadView();
			}
			
			return this.readView;
		}
		
		[Operator(false)]
		[Metadata("flt.library.graphics.direct3d11.buffers.random2d", "RandomBuffer2d", "Direct3D11", SubCategory = "", Author = "daldetro", Help = "")]
		[IfAnyChanged]
		public StructuredBufferReadView Random2d(
			Vector2 input,
			[Default(1f)]Vector2 width,
			int seed,
			[Default(1)]int count)
		{
			Dispose();
			
			if (count > 0) {
				var arr = RandomGenerator.GenerateVector2(count, seed, width, input);
				using (var buffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer(arr, arr.Length))
					this.readView = buffer.AcquireReadView();
			}
			
			return this.readView;
		}
		
		[Operator(false)]
		[Metadata("flt.library.graphics.direct3d11.buffers.random3d", "RandomBuffer3d", "Direct3D11", SubCategory = "", Author = "daldetro", Help = "")]
		[IfAnyChanged]
		public StructuredBufferReadView Random3d(
			Vector3 input,
			[Default(1f)]Vector3 width,
			int seed,
			[Default(1)]int count)
		{
			Dispose();
			
			if (count > 0) {
				var arr = RandomGenerator.GenerateVector3(count, seed, width, input);
				using (var buffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer(arr, arr.Length))
					this.readView = buffer.AcquireReadView();
			}
			
			return this.readView;
		}
		
		[Operator(false)]
		[Metadata("flt.library.graphics.direct3d11.buffers.randombarycentric", "BarycentricBuffer", "Direct3D11", SubCategory = "", Author = "daldetro", Help = "")]
		[IfAnyChanged]
		public StructuredBufferReadView RandomBarycentric(
			int seed,
			[Default(1)]int count)
		{
			Dispose();
			
			if (count > 0) {
				var arr = BarycentricGenerator.Generate(seed, count);
				// The element type is given explicitly as Vector3 here, whereas the other three
				// methods infer it from arr.
				using (var buffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer<Vector3>(arr, arr.Length))
					this.readView = buffer.AcquireReadView();
			}
			
			return this.readView;
		}
		
		public void Dispose()
		{
			Utilities.SafeDispose(ref readView);
		}
	}
}
