/*
 * Draws tessellated splines with an unlit color as a render-layer command. SolidColor stores its
 * inputs, including the per-spline color buffer's element count, and returns Draw as the command.
 * Draw later uploads the fetch parameters and the single color, then binds the position, color and
 * radius inputs to the domain stage. It then draws the whole spline set once for each transform
 * slice. When a color buffer is given, the pixel shader is chosen to take color from the source
 * instead of from the constant color.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SharpDX;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;
using Device = SharpDX.Direct3D11.Device;
using Og = SeldaVik.Core.Graphics;
using Graphics = System.Drawing.Graphics;
using System.Drawing;
using SharpDX.Direct3D;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.Core.Graphics;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter]
	[ComVisible(false)]
	public class SplineSolidColor : IDisposable
	{

		/// <summary>
		/// Fetch parameters for the hull and domain stages. ColorCount tells the shaders how many
		/// entries the color buffer holds.
		/// </summary>
		struct cbFetch
		{
			public float TesselationFactor;
			public int VertexPerSpline;
			public float ControlPointPerSpline;
			public float Radius;
			public int ColorCount;
		}

	

		Direct3D11GraphicsDevice graphicsDevice;
		/// <summary>
		/// Holds one Color4, which is the constant color written at the start of Draw.
		/// </summary>
		DynamicConstantBuffer materialBuffer;
		DynamicConstantBuffer fetchBuffer;
		SplineVertexFetchShaders splineFetch;
		UnlitShaders pixelData;

		StructuredBufferReadView positionBuffer;
		StructuredBufferReadView colorBuffer;
		Texture1dReadView radiusTexture;
		Spread<Matrix> transforms;
		Color4 color;
		int splineCount;
		cbFetch fect;
		bool flatNormals;
		bool disableFaceCulling;
		bool flipNormals;


		/// <summary>
		/// Creates the fetch and color constant buffers and two shader collections. Dispose
		/// releases all of them.
		/// </summary>
		public SplineSolidColor(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
			{
				throw new ArgumentNullException("graphicsDevice");
			}

			this.graphicsDevice = graphicsDevice;
			this.fetchBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbFetch>();
			this.materialBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Color4>();	
			splineFetch = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SplineVertexFetchShaders>(SchaderCollectionStorage.Default);
			pixelData = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<UnlitShaders>(SchaderCollectionStorage.Default);
		}

		/// <summary>
		/// Disposes both buffers and returns both shader collections to the factory that created
		/// them.
		/// </summary>
		public void Dispose()
		{
			Utilities.SafeDispose(ref materialBuffer);
			Utilities.SafeDispose(ref fetchBuffer);
			graphicsDevice.ShaderCollectionFactory.Release(splineFetch);
			graphicsDevice.ShaderCollectionFactory.Release(pixelData);
		}

		[Operator(false)]
		[Metadata("flt.library.graphics.direct3d11.forward.splinesolidcolor", "SplineSolidColor", "Direct3D11", SubCategory = "RenderLayers",Author = "daldetro", Help = "")]
		public RenderLayerItem SolidColor(int splineCount, int vertexPerSpline, int controlPointPerSpline, float tesselationFactor, float radius,
			StructuredBufferReadView positionBuffer , StructuredBufferReadView colorBuffer, Texture1dReadView radiusTexture,Spread<Matrix> transforms, [Default(1f)] Color4 color, bool flatNormals,
			bool disableFaceCulling, 
			bool flipNormals)
		{
			// Only stores inputs, with no GPU work. Draw reads these fields each time the layer
			// runs.
			this.splineCount = splineCount;
			this.fect.ControlPointPerSpline = controlPointPerSpline;
			this.fect.Radius = radius;
			this.fect.TesselationFactor = tesselationFactor;
			this.fect.VertexPerSpline = vertexPerSpline;
			// With no color buffer the count is 0. SourceProvidesColor is also false in that case,
			// so the constant color is used.
			this.fect.ColorCount =  colorBuffer != null ? colorBuffer.ElementCount : 0;
			this.positionBuffer = positionBuffer;
			this.colorBuffer = colorBuffer;
			this.radiusTexture = radiusTexture;
			this.transforms = transforms;
			this.color = color;
			this.flatNormals = flatNormals;
			this.disableFaceCulling = disableFaceCulling;
			this.flipNormals = flipNormals;

				
			return RenderLayerItem.Command("Solid Color",Draw);
		}

		void Draw(RenderLayerContext layerContext)
		{		
			// The loop follows transforms alone. An empty transforms spread draws nothing, but the
			// bindings below still happen.
			int transformCount = transforms.SliceCount;
			var defaultTextures = graphicsDevice.DefaultTextures;
			var white = defaultTextures.WhiteTexture;
			var graphicsContext2 = layerContext.GraphicsContext;
			graphicsContext2.ResourceBindings.AttachConstantBuffer(materialBuffer, 0, ResourceBindingStageFlags.Pixel);
			// The color is uploaded once per Draw because it is the same for every transform.
			graphicsContext2.WriteConstantBuffer(materialBuffer, ref color);
			var linearWrap = graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearWrap);
			graphicsContext2.ResourceBindings.AttachSampler(linearWrap, 0, ResourceBindingStageFlags.Pixel);
			graphicsContext2.ResourceBindings.AttachConstantBuffer(fetchBuffer, 0, ResourceBindingStageFlags.Hull | ResourceBindingStageFlags.Domain);	
			graphicsContext2.WriteConstantBuffer(fetchBuffer, ref fect);

			graphicsContext2.ResourceBindings.AttachBufferReadView(positionBuffer, 0, ResourceBindingStageFlags.Domain);
			// The color buffer goes to domain slot 3, next to positions in slot 0 and radii in
			// slot 1.
			graphicsContext2.ResourceBindings.AttachBufferReadView(colorBuffer, 3, ResourceBindingStageFlags.Domain);
			graphicsContext2.ResourceBindings.AttachTextureReadView(radiusTexture, 1, ResourceBindingStageFlags.Domain);

			var linearClamp = graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp);
			graphicsContext2.ResourceBindings.AttachSampler(linearClamp, 0, ResourceBindingStageFlags.Domain);

			// With no position buffer nothing is drawn, and the culling change and detach calls
			// are skipped.
			if (positionBuffer != null)
			{
				if (disableFaceCulling)
				{
					// The rasterizer state is set directly on the DeviceContext, and the
					// RestoreState call after the loop undoes it.
					var noCull = graphicsDevice.RenderStates.Rasterizer.GetState(RasterizerStatePreset.NoCull);
					((DeviceContext)layerContext.GraphicsContext).Rasterizer.State = noCull;
				}

				for (int i = 0; i < transformCount; i++)
				{
					GeometryRendererOptions rendererOptions = default(GeometryRendererOptions);
					rendererOptions.NormalMappingEnabled = false;
					rendererOptions.FlipNormals = flipNormals;
					
					rendererOptions.TesselationEnabled = false;
					rendererOptions.ShadingModel = ShadingModel.Unlit;
					rendererOptions.FlatNormalsEnabled = flatNormals;
					rendererOptions.TexturingEnabled = false;
					// Picks the pixel shader variant: one that takes per-spline color from the
					// source when a color buffer exists, otherwise one that uses the constant
					// color.
					rendererOptions.SourceProvidesColor = colorBuffer != null;

					bool hasRadiusTexture = radiusTexture != null;
					var pixelShader = pixelData.GetShader(rendererOptions.SourceProvidesColor);
					PipelineState pipline;
					if (rendererOptions.SourceProvidesColor)
					{
						pipline = splineFetch.GetPipeline_Grid_Fixed(false, hasRadiusTexture, rendererOptions, pixelShader);
					}
					else
					{
						pipline = splineFetch.GetPipeline_Grid_Fixed(false, hasRadiusTexture, rendererOptions, pixelShader);
					}
					graphicsContext2.SetPipelineState(pipline);
					// This follows SetPipelineState, so the shader it turns off is the one just
					// set. Depth-only phases then skip the color shader.
					if (layerContext.RenderPhase == RenderPhaseType.DepthPrepass || layerContext.RenderPhase == RenderPhaseType.ShadowMap)
					{
						graphicsContext2.DisablePixelShader();
					}
				
					layerContext.SetWorldMatrix(graphicsContext2, ref transforms.GetSliceRef(i));

					// One control point per patch makes each drawn point its own patch for the
					// hull stage.
					graphicsContext2.SetPrimitiveTopology(SharpDX.Direct3D.PrimitiveTopology.PatchListWith1ControlPoints);

					// For example, 8 splines with 32 vertices each give 256 points per transform.
					// The whole set is drawn again for every transform.
					graphicsContext2.DrawPoints(splineCount * fect.VertexPerSpline, 0);

									
						
				}

				if (disableFaceCulling)
				{
					graphicsContext2.RestoreState();
				}
				

				// Clears the domain and pixel read views bound above so later layers do not see
				// these buffers.
				graphicsContext2.ResourceBindings.DetachResourceReadViews(0, 4, ResourceBindingStageFlags.Domain);
				graphicsContext2.ResourceBindings.DetachResourceReadViews(0, 5, ResourceBindingStageFlags.Pixel);
			}
		}
	}
}
