/*
 * Generates Poisson-disc point sets in a rectangle, circle or ellipse, lifts them into 3D on a
 * chosen plane, and uploads them as an immutable Vector3 structured buffer. All three methods
 * follow the same path: release the previous view, sample with a Random seeded from the input,
 * remap the points, upload them if there are any, and report the point count. Only the read view
 * is kept between calls, and each call uses Dispose to drop the old one.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Maths.Generators;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter]
	[ComVisible(false)]
	public class DiscBuffers : IDisposable
	{
		Direct3D11GraphicsDevice graphicsDevice;
		StructuredBufferReadView readView;
		
		public DiscBuffers(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");
			this.graphicsDevice = graphicsDevice;
		}
		
		[Operator(false)]
		[Metadata("flt.library.graphics.direct3d11.buffers.discbox", "PoissonDisc", "Direct3D11", SubCategory = "Box", Author = "daldetro", Help = "")]
		[IfAnyChanged]
		[Order(-1)]
		public StructuredBufferReadView DiscBox(
			RectangleF rectangle,
			[Default(1f)]float minDistance,
			PlaneAxis plane,
			float elevation,
			int seed,
			out int count)
		{
			Dispose();
			
			// Seeding from the input means the same seed gives System.Random the same sequence on
			// every call.
			var rnd = new Random(seed);
			var points = PoissonDiscGenerator.SampleRectangle(rectangle, minDistance, null, rnd).ToArray();
			// Each 2D sample becomes a Vector3 through the plane's RemapFromXY, with elevation
			// passed as the third value.
			var arr = points.Select(p => plane.RemapFromXY(p.X, p.Y, elevation)).ToArray();
			// With zero points no buffer is created, so the returned view is whatever Dispose left
			// in the field, and count reports 0.
			if (points.Length > 0) {
				// The buffer object is disposed at the end of the using block; only its read view
				// is stored.
				using (var buffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer<Vector3>(arr, arr.Length))
					this.readView = buffer.AcquireReadView();
			}
			
			count = points.Length;
			return this.readView;
		}
		
		[Operator(false)]
		[Metadata("flt.library.graphics.direct3d11.buffers.disccircle", "PoissonDisc", "Direct3D11", SubCategory = "Circle", Author = "daldetro", Help = "")]
		[IfAnyChanged]
		[Order(-1)]
		public StructuredBufferReadView DiscCircle(
			Vector2 center,
			[Default(2f)]float radius,
			[Default(1f)]float minDistance,
			PlaneAxis plane,
			float elevation,
			int seed,
			out int count)
		{
			Dispose();

			var rnd = new Random(seed);
			var points = PoissonDiscGenerator.SampleCircle(center, radius, minDistance, null, rnd).ToArray();
			var arr = points.Select(p => plane.RemapFromXY(p.X, p.Y, elevation)).ToArray();
			if (points.Length > 0) {
				using (var buffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer<Vector3>(arr, arr.Length))
					this.readView = buffer.AcquireReadView();
			}

			count = points.Length;
			return this.readView;
		}
		
		[Operator(false)]
		[Metadata("flt.library.graphics.direct3d11.buffers.discellipse", "PoissonDisc", "Direct3D11", SubCategory = "Ellipse", Author = "daldetro", Help = "")]
		[IfAnyChanged]
		[Order(-1)]
		public StructuredBufferReadView DiscEllipse(
			Vector2 center,
			[Default(2f)]Vector2 radius,
			[Default(1f)]float minDistance,
			PlaneAxis plane,
			float elevation,
			int seed,
			out int count)
		{
			Dispose();

			var rnd = new Random(seed);
			// Unlike the other two shapes, the ellipse sampler also takes the generator's default
			// points-per-iteration, and its radius is a Vector2 with one value per axis.
			var points = PoissonDiscGenerator.SampleEllipse(center, radius, minDistance, PoissonDiscGenerator.DefaultPointsPerIteration, null, rnd).ToArray();
			var arr = points.Select(p => plane.RemapFromXY(p.X, p.Y, elevation)).ToArray();
			if (points.Length > 0) {
				using (var buffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer<Vector3>(arr, arr.Length))
					this.readView = buffer.AcquireReadView();
			}

			count = points.Length;
			return this.readView;
		}

		public void Dispose()
		{
			Utilities.SafeDispose(ref readView);
		}
	}
}
