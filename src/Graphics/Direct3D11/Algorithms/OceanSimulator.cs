/*
 * Simulates an FFT ocean on the GPU. The constructor fills the initial spectrum and wave
 * frequencies once on the CPU, uploads them, and creates the work buffers, the two output targets
 * and a constant buffer of fixed sizes and offsets. Each Step then runs four stages in order,
 * reusing the buffers from the constructor: a compute pass writes the time-advanced spectrum, the
 * FFT turns it into spatial values, one pixel pass writes the displacement map, and a second pass
 * reads that map to write the gradient map.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.DXGI;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
	/// <summary>
	/// FFT ocean: a Phillips spectrum with Gaussian noise is built once on the CPU; each step
	/// advances it in time, transforms height and choppy offsets to the spatial domain, and
	/// renders them into a displacement map and a gradient map with folding.
	/// </summary>
	[ComVisible(false)]
	public class OceanSimulator : IDisposable
	{
		/// <summary>
		/// Gravity in centimetres per second squared, the unit of the spectrum.
		/// </summary>
		private const float GravityAcceleration = 981.0f;
		/// <summary>
		/// Scales each Gaussian sample by one over root two, so the real and imaginary parts
		/// together have an expected squared magnitude equal to the Phillips value.
		/// </summary>
		private const float HalfSqrt2 = 0.7071068f;
		private const int SpectrumGroupSize = 16;

		/// <summary>
		/// Six uints plus eight bytes of padding make 32 bytes, two whole 16-byte constant
		/// registers.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct cbImmutable
		{
			public uint ActualDim;
			public uint InWidth;
			public uint OutWidth;
			public uint OutHeight;
			/// <summary>
			/// The height slice starts at element 0, and the x and y offset slices start one and
			/// two slices later; for dim 512 that is 262144 and 524288.
			/// </summary>
			public uint DxAddressOffset;
			public uint DyAddressOffset;
			private Vector2 padding;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct cbPerFrame
		{
			public float Time;
			public float ChoppyScale;
			public float GridLength;
			private float padding;
		}

		private Direct3D11GraphicsDevice graphicsDevice;
		private OceanSimulationShaders shaders;
		private FFT512x512 fft;
		private OceanParameter parameter;
		private float time;

		private ImmutableConstantBuffer immutableBuffer;
		private DynamicConstantBuffer perFrameBuffer;

		private StructuredBufferReadView h0View;
		private StructuredBufferReadView omegaView;
		private StructuredBufferReadView htReadView;
		private StructuredBufferWriteView htWriteView;
		private StructuredBufferReadView dxyzReadView;
		private StructuredBufferWriteView dxyzWriteView;

		private RenderTargetWithReadView displacement;
		private RenderTargetWithReadView gradient;

		public Texture2dReadView Displacement
		{
			get { return displacement.ReadView; }
		}

		public Texture2dReadView Gradient
		{
			get { return gradient.ReadView; }
		}

		public OceanSimulator(OceanParameter parameter, Direct3D11GraphicsDevice graphicsDevice, OceanSimulationShaders shaders, FFT512x512 fft)
		{
			this.parameter = parameter;
			this.graphicsDevice = graphicsDevice;
			this.shaders = shaders;
			this.fft = fft;

			int dim = parameter.dmap_dim;
			// There are dim + 1 rows with a stride of dim + 4, so dim 512 gives 516 * 513 = 264708
			// entries; the last three entries of each row are never written and stay zero.
			int inputFullSize = (dim + 4) * (dim + 1);
			int outputSize = dim * dim;

			var h0 = new Vector2[inputFullSize];
			var omega = new float[inputFullSize];
			InitHeightMap(parameter, h0, omega);

			// Only the read view is kept in the field; the buffer object itself is disposed when
			// the using block ends.
			using (var buffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer(h0))
				h0View = buffer.AcquireReadView();
			using (var buffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer(omega))
				omegaView = buffer.AcquireReadView();

			// Height, x offset and y offset are three slices of one buffer.
			using (var buffer = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer<Vector2>(3 * outputSize))
			{
				htReadView = buffer.AcquireReadView();
				htWriteView = buffer.AcquireWriteView(StructuredBufferWriteViewOption.Default);
			}
			// The FFT writes its output here, and the displacement pass reads it through
			// dxyzReadView.
			using (var buffer = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer<Vector2>(3 * outputSize))
			{
				dxyzReadView = buffer.AcquireReadView();
				dxyzWriteView = buffer.AcquireWriteView(StructuredBufferWriteViewOption.Default);
			}

			var size = new Size2(dim, dim);
			using (var target = graphicsDevice.ResourceFactory.CreateRenderTarget(size, Format.R32G32B32A32_Float, false, MsaaSampleCount.One))
				displacement = RenderTargetWithReadView.FromRenderTarget(target, false);
			// Unlike displacement, this target is created with the third argument true and uses
			// half floats, and Step builds its mip chain.
			using (var target = graphicsDevice.ResourceFactory.CreateRenderTarget(size, Format.R16G16B16A16_Float, true, MsaaSampleCount.One))
				gradient = RenderTargetWithReadView.FromRenderTarget(target, false);

			var immutable = new cbImmutable()
			{
				ActualDim = (uint)dim,
				InWidth = (uint)(dim + 4),
				OutWidth = (uint)dim,
				OutHeight = (uint)dim,
				DxAddressOffset = (uint)outputSize,
				DyAddressOffset = (uint)(outputSize * 2)
			};
			immutableBuffer = graphicsDevice.ResourceFactory.CreateImmutableConstantBuffer(immutable);
			perFrameBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbPerFrame>();
		}

		/// <summary>
		/// Advances the time by deltaTime. The choppiness scales the horizontal offsets, and the
		/// grid scale multiplies the texels per unit of the patch.
		/// </summary>
		public void Step(Direct3D11GraphicsContext graphicsContext, float deltaTime, float choppyness, float gridScale)
		{
			time += deltaTime;

			// GridLength is texels per unit; for example gridScale 1, dim 512 and patch_length
			// 2000 give 0.256.
			var perFrame = new cbPerFrame()
			{
				Time = time * parameter.time_scale,
				ChoppyScale = choppyness,
				GridLength = gridScale * parameter.dmap_dim / parameter.patch_length
			};
			graphicsContext.WriteConstantBuffer(perFrameBuffer, ref perFrame);

			// Slots 0 and 1 are bound for both the compute stage and the pixel stage, because the
			// spectrum pass and both pixel passes read them.
			graphicsContext.ResourceBindings.AttachConstantBuffer(immutableBuffer, 0, ResourceBindingStageFlags.Compute | ResourceBindingStageFlags.Pixel);
			graphicsContext.ResourceBindings.AttachConstantBuffer(perFrameBuffer, 1, ResourceBindingStageFlags.Compute | ResourceBindingStageFlags.Pixel);

			// Spectrum at the current time
			graphicsContext.SetComputeState(shaders.UpdateSpectrum);
			graphicsContext.ResourceBindings.AttachBufferReadView(h0View, 0, ResourceBindingStageFlags.Compute);
			graphicsContext.ResourceBindings.AttachBufferReadView(omegaView, 1, ResourceBindingStageFlags.Compute);
			graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(htWriteView, 0, 0);
			graphicsContext.DispatchXY(new Size2(parameter.dmap_dim, parameter.dmap_dim), new Size2(SpectrumGroupSize, SpectrumGroupSize));
			// The spectrum's write view is unbound before the FFT reads the same buffer, because
			// Direct3D 11 does not allow one resource to be bound for writing and reading at once.
			graphicsContext.ResourceBindings.DetachWriteViewCompute(0);
			graphicsContext.ResourceBindings.DetachResourceReadViews(0, 2, ResourceBindingStageFlags.Compute);

			fft.Apply(graphicsContext, dxyzWriteView, dxyzReadView, htReadView);

			// No vertex buffer is used, so the draws below only issue three vertices each.
			graphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);

			// Displacement map from the transformed height and offsets
			graphicsContext.PushFrameBuffer(displacement.FrameBuffer);
			graphicsContext.SetPipelineState(shaders.UpdateDisplacement());
			graphicsContext.ResourceBindings.AttachBufferReadView(dxyzReadView, 0, ResourceBindingStageFlags.Pixel);
			graphicsContext.DrawPoints(3, 0);
			graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);
			// The displacement target is popped before the gradient pass binds it as a texture
			// input.
			graphicsContext.PopFrameBuffer();

			// Gradient and folding from the displacement map
			graphicsContext.PushFrameBuffer(gradient.FrameBuffer);
			graphicsContext.SetPipelineState(shaders.GenerateGradientFolding());
			// Point sampling with wrap addressing means that lookups past an edge of the map come
			// from the opposite side.
			graphicsContext.ResourceBindings.AttachTextureReadView(displacement.ReadView, 0, ResourceBindingStageFlags.Pixel);
			graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointWrap), 0, ResourceBindingStageFlags.Pixel);
			graphicsContext.DrawPoints(3, 0);
			graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);
			graphicsContext.PopFrameBuffer();

			graphicsContext.BuildMipChain(gradient.ReadView);
		}

		/// <summary>
		/// Fills the initial amplitudes (rows of dmap_dim + 4) and the angular frequency of every
		/// wave vector. The noise is seeded the same way each time, so a reset gives the same sea.
		/// </summary>
		private static void InitHeightMap(OceanParameter parameter, Vector2[] h0, float[] omega)
		{
			Vector2 windDirection = Vector2.Normalize(parameter.wind_dir);
			float amplitude = parameter.wave_amplitude * 1e-7f;
			int dim = parameter.dmap_dim;
			var random = new Random(0);

			// The loops run from 0 to dim inclusive, so k goes from -dim/2 to +dim/2 steps of
			// 2π/patch_length; for dim 512 the first row has ky = -256 * 2π / patch_length.
			for (int i = 0; i <= dim; i++)
			{
				float ky = (-dim / 2.0f + i) * (2 * MathUtil.Pi / parameter.patch_length);
				for (int j = 0; j <= dim; j++)
				{
					float kx = (-dim / 2.0f + j) * (2 * MathUtil.Pi / parameter.patch_length);
					var k = new Vector2(kx, ky);

					// The zero wave vector is skipped because Phillips divides by kSquared.
					float phillips = (kx == 0 && ky == 0) ? 0 : (float)Math.Sqrt(Phillips(k, windDirection, parameter.wind_speed, amplitude, parameter.wind_dependency));
					int index = i * (dim + 4) + j;
					// The two Gauss calls for each entry come in a fixed order, so with the fixed
					// seed the same parameters always give the same amplitudes.
					h0[index] = new Vector2(phillips * Gauss(random) * HalfSqrt2, phillips * Gauss(random) * HalfSqrt2);

					// Dispersion relation of deep water: omega^2 = g * |K|.
					omega[index] = (float)Math.Sqrt(GravityAcceleration * k.Length());
				}
			}
		}

		/// <summary>
		/// Phillips spectrum: waves against the wind are scaled by the wind dependency, and waves
		/// much shorter than the largest one are damped.
		/// </summary>
		private static float Phillips(Vector2 k, Vector2 windDirection, float windSpeed, float amplitude, float windDependency)
		{
			// L = V² / g; for example, 600 cm/s gives 360000 / 981 ≈ 367.
			float largestWave = windSpeed * windSpeed / GravityAcceleration;
			float smallestWave = largestWave / 1000;
			float kSquared = k.LengthSquared();
			float kCos = Vector2.Dot(k, windDirection);
			// The wind direction is normalized, so kCos equals |k| cos θ; dividing by k⁶ therefore
			// leaves the usual 1/k⁴ · cos² θ.
			float phillips = amplitude * (float)Math.Exp(-1 / (largestWave * largestWave * kSquared)) / (kSquared * kSquared * kSquared) * (kCos * kCos);

			// Only waves whose direction opposes the wind get the wind dependency factor.
			if (kCos < 0)
				phillips *= windDependency;

			return phillips * (float)Math.Exp(-kSquared * smallestWave * smallestWave);
		}

		/// <summary>
		/// This is the Box–Muller transform: two uniform values give one standard normal sample.
		/// </summary>
		private static float Gauss(Random random)
		{
			float u1 = (float)random.NextDouble();
			float u2 = (float)random.NextDouble();
			// Clamping u1 keeps the logarithm away from log(0).
			if (u1 < 1e-6f)
				u1 = 1e-6f;
			return (float)(Math.Sqrt(-2 * Math.Log(u1)) * Math.Cos(2 * Math.PI * u2));
		}

		/// <summary>
		/// Only resources that the constructor created are disposed here; the device, shaders and
		/// FFT that were passed in are left to the caller.
		/// </summary>
		public void Dispose()
		{
			Utilities.SafeDispose(ref immutableBuffer);
			Utilities.SafeDispose(ref perFrameBuffer);
			Utilities.SafeDispose(ref h0View);
			Utilities.SafeDispose(ref omegaView);
			Utilities.SafeDispose(ref htReadView);
			Utilities.SafeDispose(ref htWriteView);
			Utilities.SafeDispose(ref dxyzReadView);
			Utilities.SafeDispose(ref dxyzWriteView);
			Utilities.SafeDispose(ref displacement);
			Utilities.SafeDispose(ref gradient);
		}
	}
}
