/*
 * Draws line segments from an ISegmentSource with an optional geometry-shader extruder, a constant
 * color and an optional 1D gradient texture. Draw builds a LineSegmentRendererOptions from the
 * public fields and the source options, picks one of four pixel shaders and binds the gradient
 * resources. It then lets the source and extruder attach, sets the world matrix and draws. The
 * caller sets transform, color, gradientOffset, textureReadView and gradientSampler before calling
 * Draw, and Draw rewrites the two dynamic constant buffers on every call.
 */
namespace SeldaVik.Graphics.Direct3D11
{
	using System;
	using SharpDX;
	using SharpDX.Direct3D11;

	using SeldaVik.Core;
	using SeldaVik.Core.Collections;
	using SeldaVik.Core.Graphics;
	using SeldaVik.Graphics.Direct3D11.LayerRenderer;

	public class LineSegmentRenderer : IDisposable
	{
		Direct3D11GraphicsDevice graphicsDevice;
		DynamicConstantBuffer colorBuffer;
		DynamicConstantBuffer textureOffsetBuffer;
		LineSegmentPixelShaders pixelShaders;
		public Matrix transform;
		public Color4 color;
		public float gradientOffset;
		/// <summary>
		/// When non-null, Draw switches to the gradient pixel shaders and binds this view at pixel
		/// texture slot 0.
		/// </summary>
		public Texture1dReadView textureReadView;
		/// <summary>
		/// Optional; when null, Draw binds the device's LinearClamp sampler preset instead.
		/// </summary>
		public SharpDX.Direct3D11.SamplerState gradientSampler;

		public LineSegmentRenderer(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
				throw new ArgumentNullException("graphicsDevice");
			this.graphicsDevice = graphicsDevice;
			colorBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Color4>();
			textureOffsetBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<float>();
			pixelShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<LineSegmentPixelShaders>();
		}
		public void Dispose()
		{
			SeldaVik.Core.Utilities.SafeDispose(ref colorBuffer);
			SeldaVik.Core.Utilities.SafeDispose(ref textureOffsetBuffer);
			// The shader collection came from the factory, so it is handed back to the factory
			// here rather than disposed.
			graphicsDevice.ShaderCollectionFactory.Release(pixelShaders);
		}
		public void Draw(RenderLayerContext layerContext, ISegmentSource source, ISegmentExtruder extruder, RenderState renderState)
		{
			// This return comes before PushState, so an early exit leaves no state to pop.
			if (source == null || !source.Enabled)
				return;
			var graphicsContext = layerContext.GraphicsContext;
			if (renderState != null)
				graphicsContext.PushState(renderState);
			var options = source.Options;
			LineSegmentRendererOptions rendererOptions = new LineSegmentRendererOptions();
			rendererOptions.GenerateTexCoord = textureReadView != null;
			if (extruder != null)
				rendererOptions.ExtrudeGeometryShader = extruder.GetShader(ref rendererOptions, ref options);
			// The texture and color flags pick one of four shaders; with both off, only position
			// is used.
			if (rendererOptions.GenerateTexCoord && options.EnableColor)
				rendererOptions.PixelShader = pixelShaders.PositionColorGradient();
			else if (rendererOptions.GenerateTexCoord)
				rendererOptions.PixelShader = pixelShaders.PositionGradient();
			else if (options.EnableColor)
				rendererOptions.PixelShader = pixelShaders.PositionColor();
			else
				rendererOptions.PixelShader = pixelShaders.PositionOnly();

			if (rendererOptions.GenerateTexCoord)
			{
				graphicsContext.ResourceBindings.AttachTextureReadView(textureReadView, 0, ResourceBindingStageFlags.Pixel);
				if (gradientSampler != null)
					graphicsContext.ResourceBindings.AttachSampler(gradientSampler, 0, ResourceBindingStageFlags.Pixel);
				else
					graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 0, ResourceBindingStageFlags.Pixel);
				// gradientOffset goes into pixel constant slot 1, because the color buffer below
				// takes slot 0.
				graphicsContext.WriteConstantBuffer(textureOffsetBuffer, ref gradientOffset);
				graphicsContext.ResourceBindings.AttachConstantBuffer(textureOffsetBuffer, 1, ResourceBindingStageFlags.Pixel);
			}

			// This runs only after the options are complete, since the source receives them.
			source.Attach(layerContext, ref rendererOptions);
			if (extruder != null)
				extruder.Attach(layerContext.GraphicsContext);

			layerContext.SetWorldMatrix(graphicsContext, ref transform);

			// draw mesh
			graphicsContext.WriteConstantBuffer(colorBuffer, ref color);
			graphicsContext.ResourceBindings.AttachConstantBuffer(colorBuffer, 0, ResourceBindingStageFlags.Pixel);
			source.Draw(layerContext);

			if (extruder != null)
				extruder.Detach(layerContext.GraphicsContext);
			if (renderState != null)
				graphicsContext.PopState();
		}
	}
}
