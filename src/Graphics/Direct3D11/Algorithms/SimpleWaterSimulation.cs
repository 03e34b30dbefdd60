/*
 * Runs an iterative water-height simulation on three same-sized float render targets that are used
 * as a rotating ring. Each iteration draws a triangle into one target while reading the two most
 * recent states and an emitter texture. Shift then rotates the ring so the newest state lands in
 * slot 1. SetSize must be called before Reset, Apply or Result, because the targets only exist
 * after it.
 */
using System;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.DXGI;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
	public class SimpleWaterSimulation : IDisposable
	{
		Direct3D11GraphicsDevice graphicsDevice;
		SimpleWaterSimulationShaders shaders;
		DynamicConstantBuffer cbSettings;
		/// <summary>
		/// Only valid after SetSize; slot 1 always holds the latest written state because Shift
		/// rotates it there after each write, when the next write target is chosen.
		/// </summary>
		public Texture2dReadView Result { get { return resources[1].ReadView; } }
		Size2 currentSize = Size2.Zero;
		/// <summary>
		/// Slot 0 is the next write target, slot 1 the latest state, and slot 2 the state before
		/// it.
		/// </summary>
		RenderTargetWithReadView[] resources = new RenderTargetWithReadView[3];

		public SimpleWaterSimulation(Direct3D11GraphicsDevice graphicsDevice, SimpleWaterSimulationShaders shaders)
		{
			this.graphicsDevice = graphicsDevice;
			this.shaders = shaders;
			this.cbSettings = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector4>();
		}

		public void SetSize(Size2 size)
		{
			// An unchanged size keeps the existing targets and their contents; a new size disposes
			// and recreates all three.
			if (size != currentSize) {
				resources.SafeDisposeAll();
				currentSize = size;
				for (int i = 0; i < 3; i++) {
					using (var target = graphicsDevice.ResourceFactory.CreateRenderTarget(size, Format.R32_Float, false, MsaaSampleCount.One, false)) {
						resources[i] = RenderTargetWithReadView.FromRenderTarget(target, false);
					}
				}
			}
		}

		public void Reset(Direct3D11GraphicsContext graphicsContext)
		{
			for (int i = 0; i < 3; i++)
				graphicsContext.ClearRenderTarget(resources[i].RenderView, Color4.Black);
		}

		public void Apply(Direct3D11GraphicsContext graphicsContext, Texture2dReadView emitterTexture, int iterationCount, float attack = 0.1f, float decay = 0.95f, float minimumLevel = 0, float height = 0)
		{
			// Always true here, so Apply uses the same pipeline variant every time.
			bool oneAndHalf = true;
			// Packs the four tuning values into one Vector4, in the order attack, decay,
			// minimumLevel, height, for pixel constant buffer 0.
			var parameters = new SharpDX.Vector4(attack, decay, minimumLevel, height);
			graphicsContext.WriteConstantBuffer(cbSettings, ref parameters);
			graphicsContext.ResourceBindings.AttachConstantBuffer(cbSettings, 0, ResourceBindingStageFlags.Pixel);
			graphicsContext.ResourceBindings.AttachTextureReadView(emitterTexture, 0, ResourceBindingStageFlags.Pixel);
			graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 0, ResourceBindingStageFlags.Pixel);
			graphicsContext.SetPipelineState(shaders.Pipeline(oneAndHalf));
			// No vertex layout is bound, so the three vertices drawn each iteration read no vertex
			// buffer.
			graphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);
			for (int i = 0; i < iterationCount; i++) {
				graphicsContext.PushFrameBuffer(resources[0].FrameBuffer);
				graphicsContext.ResourceBindings.AttachTextureReadView(resources[1].ReadView, 1, ResourceBindingStageFlags.Pixel);
				graphicsContext.ResourceBindings.AttachTextureReadView(resources[2].ReadView, 2, ResourceBindingStageFlags.Pixel);
				graphicsContext.DrawPoints(3, 0);
				graphicsContext.PopFrameBuffer();
				// Slots 1 and 2 are unbound before Shift, because the target written in the next
				// iteration was just bound in slot 2.
				graphicsContext.ResourceBindings.DetachResourceReadViews(1, 2, ResourceBindingStageFlags.Pixel);
				Shift();
			}
			// Also unbinds slot 0, which holds the emitter texture.
			graphicsContext.ResourceBindings.DetachResourceReadViews(0, 3, ResourceBindingStageFlags.Pixel);
		}

		void Shift()
		{
			// Rotates [A, B, C] to [C, A, B]. The just-written A becomes the latest state, B
			// becomes the one before, and the oldest, C, is reused as the next target.
			var result = resources[0];
			var prev = resources[1];
			var prevPrev = resources[2];
			resources[2] = prev;
			resources[1] = result;
			resources[0] = prevPrev;
		}

		public void Dispose()
		{
			resources.SafeDisposeAll();
			Utilities.SafeDispose(ref cbSettings);
		}

	}

}
