/*
 * Blurs a liquid depth image, and optionally a colour image alongside it, in one full-screen pass
 * into render targets it owns. The blur parameters are set through write-only properties into a
 * local struct that is uploaded on every Apply. SetSize must run before Apply to create the
 * targets, and it recreates them when the size changes. Apply picks the pixel shader variant by
 * whether a colour texture was given, draws three vertices without a vertex buffer, and then
 * restores the pushed state and frame buffer.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.DXGI;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Algorithms 
{
	[ComVisible(false)]
	public class LiquidDepthBlur : System.IDisposable
	{
		public Texture2dReadView Depth { get { return depthResult.ReadView; } }

		/// <summary>
		/// Null until SetSize has created the targets; Depth has no such check and needs SetSize
		/// first.
		/// </summary>
		public Texture2dReadView Color { get { return colorResult == null ? null : colorResult.ReadView; } }

		private Direct3D11GraphicsDevice graphicsDevice;
		private LiquidDepthShaders shaders;

		/// <summary>
		/// Uploaded to pixel constant buffer slot 0 in field order, so the order must match the
		/// effect file.
		/// </summary>
		struct cbData
		{
			public float blurRadiusWorld;
			public float blurScale;
			public float blurFalloff;
			public float maxBlurRadius;
			public float manualBlend;
			public float thicknessFactor;
		}

		DynamicConstantBuffer dataBuffer;
		RenderState standard;
		RenderTargetWithReadView depthResult;
		RenderTargetWithReadView colorResult;
		cbData data;

		public LiquidDepthBlur(Direct3D11GraphicsDevice graphicsDevice, LiquidDepthShaders shaders)
		{
			this.graphicsDevice = graphicsDevice;
			this.shaders = shaders;
			dataBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbData>();
			standard = graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.Solid2d);
		}


		/// <summary>
		/// These setters only change the local copy, and the values reach the GPU at the next
		/// Apply.
		/// </summary>
		public float WorldRadius { set { data.blurRadiusWorld = value; } }

		public float Scale { set { data.blurScale = value; } }

		public float FallOff { set { data.blurFalloff = value; } }

		public float MaxRadius { set { data.maxBlurRadius = value; } }

		public float ManualBlend { set { data.manualBlend = value; } }

		public float ThicknessFactor { set { data.thicknessFactor = value; } }


		public void SetSize(Direct3D11GraphicsContext graphicsContext, Size2 size)
		{
			// Both targets are recreated together whenever the depth target's size differs from
			// the requested one.
			if (depthResult != null && depthResult.RenderView.Size != size)
			{
				SeldaVik.Core.Utilities.SafeDispose(ref depthResult);
				SeldaVik.Core.Utilities.SafeDispose(ref colorResult);
			}

			if (depthResult == null)
			{
				using (var rt = graphicsDevice.ResourceFactory.CreateRenderTarget(size, Format.R32_Float))
					depthResult = RenderTargetWithReadView.FromRenderTarget(rt);

				using (var rt = graphicsDevice.ResourceFactory.CreateRenderTarget(size, Format.R8G8B8A8_UNorm))
					colorResult = RenderTargetWithReadView.FromRenderTarget(rt);				
			}
		}

		public void Apply(Direct3D11GraphicsContext graphicsContext, Texture2dReadView depthTexture, Texture2dReadView colorTexture)
		{
			graphicsContext.WriteConstantBuffer(dataBuffer, ref data);
			graphicsContext.ResourceBindings.AttachConstantBuffer(dataBuffer, 0, ResourceBindingStageFlags.Pixel);
			graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 0, ResourceBindingStageFlags.Pixel); 
	
			graphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);
			graphicsContext.PushState(standard);

			bool hasColor = colorTexture != null;

			// With a colour texture the shader writes two targets at once, depth into depthResult
			// and colour into colorResult; without one, only the depth target is bound.
			graphicsContext.SetPipelineState(shaders.GetPipeline(hasColor));
			
			graphicsContext.ResourceBindings.AttachTextureReadView(depthTexture, 0, ResourceBindingStageFlags.Pixel);
			
			if (hasColor)
			{
				graphicsContext.ResourceBindings.AttachTextureReadView(colorTexture, 1, ResourceBindingStageFlags.Pixel);
				graphicsContext.PushFrameBuffer(FrameBufferView.FromRenderViews(depthResult.RenderView, colorResult.RenderView));
			}
			else
				graphicsContext.PushFrameBuffer(depthResult.FrameBuffer);

			// Three vertices with a null input layout and triangle list topology form one
			// triangle, produced by the full-screen triangle vertex shader.
			graphicsContext.DrawPoints(3, 0);

			graphicsContext.PopState();
			graphicsContext.PopFrameBuffer();

			// Unbinds the depth and colour inputs at pixel slots 0 and 1.
			graphicsContext.ResourceBindings.DetachResourceReadViews(0, 2, ResourceBindingStageFlags.Pixel);
		}

		public void Dispose()
		{
			SeldaVik.Core.Utilities.SafeDispose(ref dataBuffer);
			SeldaVik.Core.Utilities.SafeDispose(ref depthResult);
			SeldaVik.Core.Utilities.SafeDispose(ref colorResult);
		}
	}
}
