/*
 * Owns one R8G8B8A8_UNorm render target and runs a single full-target draw from an input view into
 * it. The target is resized lazily whenever a different output size is requested. Apply sets the
 * layout, frame buffer, render state and the input at pixel slot 0, but no pipeline state, so the
 * caller must bind shaders first. The returned read view belongs to the holder and is disposed on
 * a size change or on Dispose.
 */
using System;

using SeldaVik.Core;
using SeldaVik.Core.Graphics;

using SharpDX;
using SharpDX.DXGI;
using SharpDX.Direct3D11;
using SharpDX.Direct3D;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer {
	/// <summary>
	/// Houses the common instances that is usually required during single pass effect
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class SinglePassEffectHolder : IDisposable {
		Direct3D11GraphicsDevice graphicsDevice;

		Texture2dRenderView renderView;
		Texture2dReadView readView;

		FrameBufferView frameBuffer;

		RenderState renderState;

		#region public properties

		/// <summary>
		/// computing output read view
		/// </summary>
		public Texture2dReadView ReadView { get{ return readView; }}

		/// <summary>
		/// computing output render view
		/// </summary>
		public Texture2dRenderView RenderView { get{ return renderView; }}

		#endregion-------------------------------------------------

		public SinglePassEffectHolder(Direct3D11GraphicsDevice graphicsDevice) {
			this.graphicsDevice = graphicsDevice;
			renderState = this.graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.Solid2d);
		}

		public void Clear(Color4 color) {
			// Requires SetSize or Apply first; before that renderView is null.
			graphicsDevice.GraphicsContext.ClearRenderTarget(renderView, ref color);
		}

		/// <summary>
		/// output frame buffer
		/// </summary>
		public FrameBufferView FrameBuffer { get{ return frameBuffer; } }

		/// <summary>
		/// Example: a first call with 1280x720 creates the views. A later 640x360 call disposes
		/// both and creates new ones, while a repeated 1280x720 call keeps them.
		/// </summary>
		public void SetSize(Size2 outputSize) {
			//check if readback resource was valid
			if (renderView != null && outputSize != renderView.Size) {
				//invalidate
				renderView.Dispose();
				readView.Dispose();
				readView = null;
				renderView = null;
			}
			//create readback resource
			if (renderView == null) {
				var rt = RenderTarget2d.SingleMip(graphicsDevice, outputSize, Format.R8G8B8A8_UNorm, false);
				// The views are acquired before the RenderTarget2d object is disposed at the end
				// of this block. From then on only the two views are held and later disposed.
				using (rt) {
					readView = rt.AcquireReadView();
					renderView = rt.AcquireRenderView();
					frameBuffer = new FrameBufferView(renderView);
				}
			}
		}

		public Texture2dReadView Apply(Texture2dReadView inputView, Size2? outputSize = null, RenderState customRenderState = null) {
			// The output size defaults to the input's size.
			outputSize = outputSize ?? inputView.Size;

			SetSize(outputSize.Value);

			var graphicsContext = graphicsDevice.GraphicsContext;

			graphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);
			graphicsContext.PushFrameBuffer(frameBuffer);
			
			// A custom state replaces the Solid2d preset for this draw only; it is popped again
			// below.
			if (customRenderState != null) {
				graphicsContext.PushState(customRenderState);
			}
			else {
				graphicsContext.PushState(renderState);
			}

			//resolve image
			graphicsContext.ResourceBindings.AttachTextureReadView(inputView, 0, ResourceBindingStageFlags.Pixel);
			graphicsContext.DrawPoints(3, 0);
			graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);

			graphicsContext.PopFrameBuffer();
			graphicsContext.PopState();
			
			//return resolved image
			return readView;
		}

		/// <summary>
		/// After this, renderView is null, so a later SetSize or Apply would create fresh views.
		/// </summary>
		public void Dispose() {
			if (readView != null) {
				readView.Dispose();
				readView = null;
			}
			if (renderView != null) {
				renderView.Dispose();
				renderView = null;
			}
		}
	}
}
