/*
 * Runs a 512x512 complex FFT on the GPU over a given number of slices. The constructor builds one
 * immutable constant buffer per pass, holding strides and a phase base, plus a temporary buffer.
 * Apply then runs six compute passes in a fixed order, and Radix binds, dispatches and unbinds
 * each one. Dispose releases the buffers, the views and the shader collection.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
	/// <summary>
	/// Complex-to-complex FFT over slices of 512x512 float2 values, as six radix-8 passes that
	/// go back and forth through a temporary buffer; the result lands in the destination.
	/// </summary>
	[ComVisible(false)]
	public class FFT512x512 : IDisposable
	{
		private const int Size = 512;
		private const int PassCount = 6;
		private const int GroupSize = 128;

		/// <summary>
		/// Layout of the radix-8 constant buffer, padded to 32 bytes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct cbRadix
		{
			public uint ThreadCount;
			public uint OStride;
			public uint IStride;
			public uint PStride;
			public float PhaseBase;
			private Vector3 padding;
		}

		private Direct3D11GraphicsDevice graphicsDevice;
		private FFTShaders shaders;
		private ImmutableConstantBuffer[] passBuffers = new ImmutableConstantBuffer[PassCount];
		private uint[] passIStrides = new uint[PassCount];
		private StructuredBufferReadView tempReadView;
		private StructuredBufferWriteView tempWriteView;
		private int threadCount;

		public FFT512x512(Direct3D11GraphicsDevice graphicsDevice, int slices)
		{
			this.graphicsDevice = graphicsDevice;
			this.shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FFTShaders>();

			// There is one thread per eight values, so one slice gives 262144 / 8 = 32768 threads,
			// a multiple of GroupSize.
			threadCount = slices * (Size * Size) / 8;
			uint ostride = Size * Size / 8;
			uint istride = ostride;
			uint pstride = Size;
			double phaseBase = -2.0 * Math.PI / (Size * Size);

			// Each pass divides istride by 8 and multiplies phaseBase by 8. For any slice count,
			// the input strides are 32768, 4096, 512, 64, 8 and 1.
			for (int i = 0; i < PassCount; i++)
			{
				// The first three passes transform along one axis, the last three along the other.
				if (i == 3)
				{
					// At pass 3 the output stride drops from 32768 to 64, and the pass stride
					// drops from 512 to 1.
					ostride /= Size;
					pstride = 1;
				}

				var data = new cbRadix()
				{
					ThreadCount = (uint)threadCount,
					OStride = ostride,
					IStride = istride,
					PStride = pstride,
					PhaseBase = (float)phaseBase
				};
				passBuffers[i] = graphicsDevice.ResourceFactory.CreateImmutableConstantBuffer(data);
				passIStrides[i] = istride;

				istride /= 8;
				phaseBase *= 8.0;
			}

			// Only the two views are kept past this block; the buffer wrapper itself is disposed
			// at its end.
			using (var temp = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer<Vector2>(slices * Size * Size))
			{
				tempReadView = temp.AcquireReadView();
				tempWriteView = temp.AcquireWriteView(StructuredBufferWriteViewOption.Default);
			}
		}

		/// <summary>
		/// Transforms source into destination; destination is also read by the middle passes, so
		/// it must not be the source.
		/// </summary>
		public void Apply(Direct3D11GraphicsContext graphicsContext, StructuredBufferWriteView destinationWrite, StructuredBufferReadView destinationRead, StructuredBufferReadView source)
		{
			// Even passes write the temporary buffer and odd passes write the destination, so the
			// sixth pass leaves the result in the destination.
			Radix(graphicsContext, 0, tempWriteView, source);
			Radix(graphicsContext, 1, destinationWrite, tempReadView);
			Radix(graphicsContext, 2, tempWriteView, destinationRead);
			Radix(graphicsContext, 3, destinationWrite, tempReadView);
			Radix(graphicsContext, 4, tempWriteView, destinationRead);
			Radix(graphicsContext, 5, destinationWrite, tempReadView);
		}

		private void Radix(Direct3D11GraphicsContext graphicsContext, int pass, StructuredBufferWriteView destination, StructuredBufferReadView source)
		{
			// Only pass 5 has an input stride of 1, so it alone uses the second shader.
			graphicsContext.SetComputeState(passIStrides[pass] > 1 ? shaders.Radix1() : shaders.Radix2());
			graphicsContext.ResourceBindings.AttachConstantBuffer(passBuffers[pass], 0, ResourceBindingStageFlags.Compute);
			graphicsContext.ResourceBindings.AttachBufferReadView(source, 0, ResourceBindingStageFlags.Compute);
			graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(destination, 0, 0);

			graphicsContext.DispatchX(threadCount, GroupSize);

			// Unbinding both views lets the next pass bind these buffers the other way round,
			// which Direct3D 11 does not allow while the old bindings remain.
			graphicsContext.ResourceBindings.DetachWriteViewCompute(0);
			graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Compute);
		}

		public void Dispose()
		{
			passBuffers.SafeDisposeAll();
			Utilities.SafeDispose(ref tempReadView);
			Utilities.SafeDispose(ref tempWriteView);
			// The shader collection came from the factory, so it is handed back to the factory
			// rather than disposed.
			graphicsDevice.ShaderCollectionFactory.Release(shaders);
		}
	}
}
