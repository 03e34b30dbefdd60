/*
 * Owns an 8-bit-per-channel RGBA render target, draws one full-screen pass into it and exposes the
 * result through ReadView. SetProperties must run before Apply or Clear because it creates the
 * target and its frame buffer, and it recreates them when the size changes. Apply draws with
 * whatever shaders the context already holds, then pops the frame buffer and state it pushed.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.DXGI;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Compositing {
	/// <summary>
	/// This class provides an interface to render a shader 
	/// into a 2d Framebuffer.
	/// </summary>
	[ComVisible(false)]
	public class SinglePassEffectHolder : IDisposable {
		Direct3D11GraphicsDevice graphicsDevice;

		private Texture2dRenderView renderView;
		private Texture2dReadView readView;

		FrameBufferView frameBuffer;

		RenderState renderState;
		RenderState customRenderState;

		Color4? clearColor;

		public SinglePassEffectHolder(Direct3D11GraphicsDevice graphicsDevice) {
			this.graphicsDevice = graphicsDevice;

			this.renderState = graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.Solid2d);
		}

		public Texture2dReadView ReadView {
			get { return readView; }
		}

		public void Clear(Direct3D11GraphicsContext graphicsContext, Color4 color) {
			graphicsContext.ClearRenderTarget(renderView, ref color);
		}

		public Color4? ClearColor {
			set { clearColor = value; }
		}

		/// <summary>
		/// A new size disposes both views and rebuilds them, while the same size keeps them. The
		/// render state is replaced on every call, so passing null falls back to the Solid2d
		/// preset.
		/// </summary>
		public void SetProperties(Size2 outputSize, RenderState customRenderState = null) {
			if (renderView != null) {
				if (outputSize != renderView.Size) {
					renderView.Dispose();
					readView.Dispose();

					readView = null;
					renderView = null;
				}
			}

			if (renderView == null) {
				using (RenderTarget2d rt = RenderTarget2d.SingleMip(graphicsDevice, outputSize, Format.R8G8B8A8_UNorm, false)) {
					readView = rt.AcquireReadView();
					renderView = rt.AcquireRenderView();
					frameBuffer = new FrameBufferView(renderView);
				}
			}

			this.customRenderState = customRenderState;
		}

		public void Apply(Direct3D11GraphicsContext graphicsContext) {
			graphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);

			graphicsContext.PushFrameBuffer(frameBuffer);

			// A null ClearColor skips the clear and leaves the earlier contents in place.
			if (clearColor != null) graphicsContext.ClearRenderTarget(renderView, (Color4)clearColor);
			if (customRenderState != null) graphicsContext.PushState(customRenderState);
			else graphicsContext.PushState(renderState);

			// Three vertices and no input layout form one triangle, so its positions have to come
			// from the vertex shader itself.
			graphicsContext.DrawPoints(3, 0);
		
			graphicsContext.PopFrameBuffer();
			graphicsContext.PopState();
		}


		#region IDisposable Members

		public void Dispose() {
			SeldaVik.Core.Utilities.SafeDispose(ref readView);
			SeldaVik.Core.Utilities.SafeDispose(ref renderView);
		}

		#endregion
	}
}
