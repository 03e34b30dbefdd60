/*
 * Draws tessellated splines with a PBR metallic material as a render-layer command. SolidColor
 * only stores its inputs and returns Draw wrapped in a RenderLayerItem, so Draw later renders with
 * whatever values the latest SolidColor call left in the fields. Draw draws the whole spline set
 * once per slice index. Each pass picks shader variants from which textures are present and writes
 * that slice's material values and world matrix. Spline positions and radii reach the hull and
 * domain stages through the fetch constant buffer and the bound position buffer and radius
 * texture. The constructor creates the buffers and shader collections, and Dispose releases them.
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
	public class PbrMetallicSpline : IDisposable
	{
		/// <summary>
		/// Parameters sent to the hull and domain stages. These are four 4-byte fields, 16 bytes in
		/// all, which matches one HLSL constant register.
		/// </summary>
		struct cbFetch
		{
			public float TesselationFactor;
			public int VertexPerSpline;
			public float ControlPointPerSpline;
			public float Radius;
		}


		/// <summary>
		/// Pixel-stage material values. Each Vector3 is followed by a float so that, under HLSL
		/// packing, each pair fills one 16-byte register. Draw puts metalness in specularColor.X.
		/// </summary>
		struct cbMaterial
		{
			public Vector3 emissiveColor;
			public float roughness;
			public Vector3 diffuseColor;
			public float ambientOcclusionFactor;
			public Vector3 specularColor;
			public float reflectionIntensity;
			public float ambientIntensity;
		}

		Direct3D11GraphicsDevice graphicsDevice;
		DynamicConstantBuffer materialBuffer;
		DynamicConstantBuffer fetchBuffer;
		/// <summary>
		/// Holds one Vector2 of texture tiling and is bound to vertex-stage slot 1 in Draw.
		/// </summary>
		DynamicConstantBuffer texTilingBuffer;
		PbrShadersSelector shaders;
		SplineVertexFetchShaders splineFetch;
		GBufferWriteShaders deferredShaders;

		StructuredBufferReadView positionBuffer;
		Texture1dReadView radiusTexture;
		Spread<Matrix> transforms;
		int splineCount;
		/// <summary>
		/// Written once in SolidColor and uploaded to fetchBuffer at the start of each Draw.
		/// VertexPerSpline is also used for the draw count.
		/// </summary>
		cbFetch fect;
		bool flatNormals;
		bool disableFaceCulling;
		bool flipNormals;

		Spread<Color4> emissiveColor;
		Spread<Color4> diffuseColor;
		Spread<float> metalness;
		Spread<float> roughness;
		Spread<float> reflectionInstensity;
		Spread<float> ambientInstensity;
		Spread<float> aoFactor;
		Spread<Vector2> textureTiling;

		Spread<Texture2dReadView> diffuseTexture;
		Spread<Texture2dReadView> roughnessTexture;
		Spread<Texture2dReadView> metallicTexture;
		Spread<Texture2dReadView> normalMapTexture;
		Spread<Texture2dReadView> emissiveTexture;




			
		/// <summary>
		/// Creates three dynamic constant buffers and three shader collections from the device's
		/// factories. All of them live until Dispose.
		/// </summary>
		public PbrMetallicSpline(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
			{
				throw new ArgumentNullException("graphicsDevice");
			}

			this.graphicsDevice = graphicsDevice;
			materialBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbMaterial>();
			texTilingBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();
			fetchBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbFetch>();
			shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<PbrShadersSelector>(SchaderCollectionStorage.Default);
			splineFetch = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SplineVertexFetchShaders>(SchaderCollectionStorage.Default);
			deferredShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<GBufferWriteShaders>(SchaderCollectionStorage.Default);
		}

		/// <summary>
		/// Releases exactly what the constructor created. The buffers go through SafeDispose, and
		/// the shader collections go back to the same factory that made them.
		/// </summary>
		public void Dispose()
		{
			Utilities.SafeDispose(ref materialBuffer);
			Utilities.SafeDispose(ref texTilingBuffer);
			Utilities.SafeDispose(ref fetchBuffer);

			graphicsDevice.ShaderCollectionFactory.Release(shaders);
			graphicsDevice.ShaderCollectionFactory.Release(deferredShaders);
			graphicsDevice.ShaderCollectionFactory.Release(splineFetch);
		}

		[Operator(false)]
		[Metadata("flt.library.graphics.direct3d11.forward.pbrmetallicspline", "SplinePbrMetallic", "Direct3D11", SubCategory = "RenderLayers",Author = "daldetro", Help = "")]
		public RenderLayerItem SolidColor(
			int splineCount, 
			int vertexPerSpline, 
			int controlPointPerSpline, 
			float tesselationFactor, 
			float radius,
			StructuredBufferReadView positionBuffer , 
			Texture1dReadView radiusTexture,
			Spread<Matrix> transforms, 
			bool flatNormals,
			bool disableFaceCulling, 
			bool flipNormals,
			Spread<Color4> emissiveColor,
			[Default(1, 1, 1, 1)] Spread<Color4> diffuseColor,
			Spread<float> metalness,
			Spread<float> roughness,
			Spread<float> reflectionIntensity,
			Spread<float> ambientIntensity,
			Spread<float> aoFactor,
			[Default(1, 1)] Spread<Vector2> textureTiling,
			Spread<Texture2dReadView> diffuseTexture,
			Spread<Texture2dReadView> roughnessTexture,
			Spread<Texture2dReadView> metallicTexture,
			Spread<Texture2dReadView> normalMapTexture,
			Spread<Texture2dReadView> emissiveTexture)
		{
			// Only stores the inputs here, and nothing touches the GPU. Draw reads these fields
			// when the layer runs, so the spreads are kept as references.
			this.splineCount = splineCount;
			this.fect.ControlPointPerSpline = controlPointPerSpline;
			this.fect.Radius = radius;
			this.fect.TesselationFactor = tesselationFactor;
			this.fect.VertexPerSpline = vertexPerSpline;
			this.positionBuffer = positionBuffer;
			this.radiusTexture = radiusTexture;
			this.transforms = transforms;
			this.flatNormals = flatNormals;
			this.disableFaceCulling = disableFaceCulling;
			this.flipNormals = flipNormals;
			this.emissiveColor = emissiveColor;
			this.diffuseColor = diffuseColor;
			this.metalness = metalness;
			this.roughness = roughness;
			this.reflectionInstensity = reflectionIntensity;
			this.ambientInstensity = ambientIntensity;
			this.aoFactor = aoFactor;
			this.textureTiling = textureTiling;
			this.diffuseTexture = diffuseTexture;
			this.roughnessTexture = roughnessTexture;
			this.metallicTexture = metallicTexture;
			this.normalMapTexture = normalMapTexture;
			this.emissiveTexture = emissiveTexture;
				
			return RenderLayerItem.Command("Spline Pbr Metallic", Draw);
		}

		void Draw(RenderLayerContext layerContext)
		{
			// The loop count comes from the transforms and six material spreads. aoFactor,
			// textureTiling and the texture spreads are still indexed with the same i.
			int transformCount = SpreadUtilities.SpreadMax(transforms, emissiveColor,diffuseColor, metalness, roughness, reflectionInstensity, ambientInstensity);
			var defaultTextures = graphicsDevice.DefaultTextures;
			var white = defaultTextures.WhiteTexture;
			var graphicsContext2 = layerContext.GraphicsContext;
			// Constant buffers, samplers and read views are bound before the positionBuffer check,
			// so they are attached even when nothing gets drawn.
			graphicsContext2.ResourceBindings.AttachConstantBuffer(materialBuffer, 0, ResourceBindingStageFlags.Pixel);
			graphicsContext2.ResourceBindings.AttachConstantBuffer(texTilingBuffer, 1, ResourceBindingStageFlags.Vertex);
			var linearWrap = graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearWrap);
			graphicsContext2.ResourceBindings.AttachSampler(linearWrap, 0, ResourceBindingStageFlags.Pixel);
			// The same fetch buffer serves both the hull and domain stages at slot 0. It is
			// written once per Draw, because these values do not change between slices.
			graphicsContext2.ResourceBindings.AttachConstantBuffer(fetchBuffer, 0, ResourceBindingStageFlags.Hull | ResourceBindingStageFlags.Domain);	
			graphicsContext2.WriteConstantBuffer(fetchBuffer, ref fect);

			// The domain stage reads positions from slot 0 and radii from slot 1. It samples them
			// with the clamp sampler set just below.
			graphicsContext2.ResourceBindings.AttachBufferReadView(positionBuffer, 0, ResourceBindingStageFlags.Domain);
			graphicsContext2.ResourceBindings.AttachTextureReadView(radiusTexture, 1, ResourceBindingStageFlags.Domain);

			var linearClamp = graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp);
			graphicsContext2.ResourceBindings.AttachSampler(linearClamp, 0, ResourceBindingStageFlags.Domain);

			// Without a position buffer nothing is drawn, and the culling change and detach calls
			// below are skipped too.
			if (positionBuffer != null)
			{
				if (disableFaceCulling)
				{
					// The rasterizer state is set straight on the DeviceContext. The RestoreState
					// call after the loop is what undoes it.
					var noCull = graphicsDevice.RenderStates.Rasterizer.GetState(RasterizerStatePreset.NoCull);
					((DeviceContext)layerContext.GraphicsContext).Rasterizer.State = noCull;
				}

				for (int i = 0; i < transformCount; i++)
				{
					// Options are rebuilt for every slice because the texture inputs, and with
					// them the shader variant, can differ per index.
					GeometryRendererOptions rendererOptions = default(GeometryRendererOptions);
					rendererOptions.NormalMappingEnabled = normalMapTexture[i] != null;
					rendererOptions.FlipNormals = flipNormals;
					rendererOptions.SourceProvidesColor = false;
					rendererOptions.TesselationEnabled = false;
					rendererOptions.ShadingModel = ShadingModel.PbrMetallic;
					rendererOptions.FlatNormalsEnabled = flatNormals;

					TextureMapOptions textureOptions;
					// Each texture map is enabled only when that slice's texture is non-null. For
					// example, a slice with only a diffuse texture gets DiffuseEnabled true and
					// the other four false.
					textureOptions.DiffuseEnabled = diffuseTexture[i] != null;
					textureOptions.EmissiveEnabled = emissiveTexture[i] != null;
					textureOptions.NormalMapEnabled = normalMapTexture[i] != null;
					textureOptions.RoughnessEnabled = roughnessTexture[i] != null;
					textureOptions.SpecularMetalEnabled = metallicTexture[i] != null;

					// Texturing is on if at least one map is present, and off only when all five
					// are null.
					rendererOptions.TexturingEnabled =
						textureOptions.DiffuseEnabled ||
						textureOptions.EmissiveEnabled ||
						textureOptions.NormalMapEnabled ||
						textureOptions.RoughnessEnabled ||
						textureOptions.SpecularMetalEnabled;

					// Pixel slots 0 to 4 hold diffuse, metallic, roughness, normal map and
					// emissive, in that order. Null entries are attached as they are.
					graphicsContext2.ResourceBindings.AttachTextureReadView(diffuseTexture[i], 0, ResourceBindingStageFlags.Pixel);
					graphicsContext2.ResourceBindings.AttachTextureReadView(metallicTexture[i], 1, ResourceBindingStageFlags.Pixel);
					graphicsContext2.ResourceBindings.AttachTextureReadView(roughnessTexture[i], 2, ResourceBindingStageFlags.Pixel);
					graphicsContext2.ResourceBindings.AttachTextureReadView(normalMapTexture[i], 3, ResourceBindingStageFlags.Pixel);
					graphicsContext2.ResourceBindings.AttachTextureReadView(emissiveTexture[i], 4, ResourceBindingStageFlags.Pixel);
					
					bool hasRadiusTexture = radiusTexture != null;
					     
					// The G-buffer phase takes its pixel shader from the deferred collection, and
					// every other phase uses the forward PBR collection. Both use the same fixed
					// grid spline pipeline.
					if (layerContext.RenderPhase == RenderPhaseType.GBuffer)
					{
						var pixelShader = deferredShaders.GetPixelShader(rendererOptions, textureOptions);
						var pipline = splineFetch.GetPipeline_Grid_Fixed(false, hasRadiusTexture, rendererOptions, pixelShader);
						graphicsContext2.SetPipelineState(pipline);
					}
					else
					{
						var pixelShader = shaders.GetPixelShader(rendererOptions, textureOptions);
						var pipline = splineFetch.GetPipeline_Grid_Fixed(false, hasRadiusTexture, rendererOptions, pixelShader);
						graphicsContext2.SetPipelineState(pipline);

					}
					// This runs after SetPipelineState, so the pixel shader it turns off is the
					// one that pipeline just set. Depth prepass and shadow passes then write depth
					// only.
					if (layerContext.RenderPhase == RenderPhaseType.DepthPrepass || layerContext.RenderPhase == RenderPhaseType.ShadowMap)
					{
						graphicsContext2.DisablePixelShader();
					}
					
					// Starts from default, so specularColor.Y and .Z stay zero. Only X carries
					// metalness.
					cbMaterial constantBuffer = default(cbMaterial);
					constantBuffer.ambientIntensity = ambientInstensity[i];
					constantBuffer.ambientOcclusionFactor = aoFactor[i];
					constantBuffer.diffuseColor = diffuseColor[i].ToVector3();
					constantBuffer.emissiveColor = emissiveColor[i].ToVector3();
					constantBuffer.reflectionIntensity = reflectionInstensity[i];
					constantBuffer.roughness = roughness[i];
					constantBuffer.specularColor.X = metalness[i];			
					graphicsContext2.WriteConstantBuffer(materialBuffer, ref constantBuffer);
					graphicsContext2.WriteConstantBuffer(texTilingBuffer, textureTiling[i]);
					// The world matrix is passed by ref to the slice inside transforms, not to a
					// copy.
					layerContext.SetWorldMatrix(graphicsContext2, ref transforms.GetSliceRef(i));

					// With one control point per patch, every point drawn below becomes its own
					// patch for the hull stage.
					graphicsContext2.SetPrimitiveTopology(SharpDX.Direct3D.PrimitiveTopology.PatchListWith1ControlPoints);

					// The draw count is the point count for all splines together. For example, 10
					// splines with 64 vertices each draw 640 points. The whole set is drawn again
					// for every slice.
					graphicsContext2.DrawPoints(splineCount * fect.VertexPerSpline, 0);					
				}

				if (disableFaceCulling)
				{
					// Runs only when culling was changed above, to undo the NoCull rasterizer
					// state.
					graphicsContext2.RestoreState();
				}

				// Unbinds the domain and pixel read views attached above so later draws do not
				// inherit them.
				graphicsContext2.ResourceBindings.DetachResourceReadViews(0, 3, ResourceBindingStageFlags.Domain);
				graphicsContext2.ResourceBindings.DetachResourceReadViews(0, 5, ResourceBindingStageFlags.Pixel);
			}
		}
	}
}
