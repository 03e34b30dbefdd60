/*
 * Binds a geometry's vertices as point sprites. Attach reads the sink flags and the geometry's
 * vertex attributes into SpriteRendererOptions and picks a vertex shader from the geometry-fetch
 * collection. It then attaches the geometry and any color texture to the vertex stage and sets a
 * VS/GS/PS pipeline, taking the geometry and pixel shaders from the selector. Draw issues a
 * per-vertex draw of the same geometry and relies on the state Attach left on the context. Dispose
 * releases the selector and returns the shader collection to the device's factory.
 */
using System;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SeldaVik.Core.Graphics;
using G = SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11
{
	/// <summary>
	/// Sprite source that feeds on geometry vertices
	/// </summary>
	public class GeometrySpriteSource : ISpriteSource
	{
		Direct3D11GraphicsDevice graphicsDevice;
		/// <summary>
		/// Obtained from the device's shader collection factory in the constructor and handed back
		/// to that factory in Dispose.
		/// </summary>
		SpriteShadersVS_GeometrySource vertexShaders;
		/// <summary>
		/// Chooses the geometry and pixel shaders from the options built in Attach, and is disposed
		/// with this source.
		/// </summary>
		SpriteShaderSelector shaderSelector;

		/// <summary>
		/// Read only when the sink enables shading, and normals are passed only if the geometry
		/// also has a NORMAL attribute.
		/// </summary>
		public bool UseModelNormals;
		public Geometry Geometry;
		/// <summary>
		/// Optional color source for the vertex stage. A cube texture is used on its own, while a
		/// non-cube texture is used only when the geometry has TEXCOORD.
		/// </summary>
		public Texture2dReadView VertexTexture;

		/// <summary>
		/// Construct source with graphics device reference
		/// </summary>
		/// <param name="graphicsDevice">Threading/context pooling service</param>
		public GeometrySpriteSource(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");
			this.graphicsDevice = graphicsDevice;

			this.shaderSelector = new SpriteShaderSelector(graphicsDevice);

			this.vertexShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SpriteShadersVS_GeometrySource>(SchaderCollectionStorage.Default);
		}

		/// <summary>
		/// Flag if source is enabled
		/// </summary>
		public bool Enabled { get { return this.Geometry != null; } }

		/// <summary>
		/// Attach source onto pipeline
		/// </summary>
		/// <param name="layerContext">Layer with GPU context in use</param>
		/// <param name="sinkFlags">Sink capabilities</param>
		public void Attach(LayerRenderer.RenderLayerContext layerContext, SpriteSinkFlags sinkFlags)
		{
			bool alpha_texture = sinkFlags.HasFlag(SpriteSinkFlags.SpriteTexture);
			bool alpha_textureArray = sinkFlags.HasFlag(SpriteSinkFlags.SpriteTextureArray);

			bool alpha_alphatest = sinkFlags.HasFlag(SpriteSinkFlags.AlphaClip);
			bool alpha_shading = sinkFlags.HasFlag(SpriteSinkFlags.EnableShading);

			if (this.Geometry != null)
			{
				Direct3D11GraphicsContext ctx = layerContext.GraphicsContext;

				// AlphaClip needs both SpriteTexture and AlphaClip. For example,
				// SpriteTextureArray plus AlphaClip gives GenerateTexCoord true but AlphaClip
				// false. Size and texture index never come from this source.
				SpriteRendererOptions options = new SpriteRendererOptions()
				{
					AlphaClip = alpha_texture && alpha_alphatest,
					GenerateTexCoord = alpha_texture || alpha_textureArray,
					PreferShading = alpha_shading, SourceProvidesTextureIndex = false, SourceProvidesSize = false,
					EnabledScreenSpaceSizeMap = sinkFlags.HasFlag(SpriteSinkFlags.ScreenSpaceSizeEnabled),
					EnableScreenSpaceColorMap = sinkFlags.HasFlag(SpriteSinkFlags.ScreenSpaceColorEnabled),
					EnableFog = sinkFlags.HasFlag(SpriteSinkFlags.EnableFog)
				};

				bool attrColorSource = false;
				bool texColorSource = false;
				bool cubeColorSource = false;

				// Without positions, the method leaves without binding anything or changing the
				// pipeline, and nothing signals this to the caller.
				if (!this.Geometry.HasAttribute("POSITION")) return;
				bool hasNormals = this.Geometry.HasAttribute("NORMAL");
				bool hasTexCoord = this.Geometry.HasAttribute("TEXCOORD");
				bool hasColors = this.Geometry.HasAttribute("COLOR");

				if (alpha_shading)
					options.SourceProvidesNormals = hasNormals && UseModelNormals;

				if (this.VertexTexture != null)
				{ 
					// The cube test comes first, so a cube texture is used even without TEXCOORD
					// and never takes the 2D path.
					if (this.VertexTexture.ParentTexture.Description.OptionFlags.HasFlag(SharpDX.Direct3D11.ResourceOptionFlags.TextureCube))
					{
						options.SourceProvidesColor = true;
						cubeColorSource = true;
					}
					else if (hasTexCoord)
					{
						options.SourceProvidesColor = true;
						texColorSource = true;
					}
				}

				// Vertex colors are flagged independently of the texture branches, so COLOR plus a
				// cube texture sets both flags and selects vertex shader index 8+2=10.
				if (hasColors)
				{
					options.SourceProvidesColor = true;
					attrColorSource = true;
				}

				VertexShaderWithBindingContext vs = vertexShaders.GetVertexShader(attrColorSource, options.SourceProvidesNormals, texColorSource, cubeColorSource);
				// Attachment uses the chosen shader's binding context. On failure, topology,
				// textures and pipeline state stay as they were.
				if (!ctx.TryAttachGeometry(this.Geometry, vs.BindingContext)) return;
				// Each vertex becomes one point, which matches the per-vertex draw in Draw.
				layerContext.GraphicsContext.SetPrimitiveTopology(SharpDX.Direct3D.PrimitiveTopology.PointList);

				if (texColorSource)
				{
					// A 2D color texture goes to vertex-stage slot 0 with a linear clamp sampler.
					ctx.ResourceBindings.AttachTextureReadView(this.VertexTexture, 0, ResourceBindingStageFlags.Vertex);
					ctx.ResourceBindings.AttachSampler(this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 0, ResourceBindingStageFlags.Vertex);
				}
				if (cubeColorSource)
				{
					// A cube texture goes to vertex-stage slot 1.
					ctx.ResourceBindings.AttachTextureReadView(this.VertexTexture, 1, ResourceBindingStageFlags.Vertex);
					ctx.ResourceBindings.AttachSampler(this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 0, ResourceBindingStageFlags.Vertex);
				}

				// The options are final only here, after the normal and color flags are set, so
				// both shaders see the same settings.
				GeometryShaderResource gs = this.shaderSelector.GetGeometryShader(ref options);
				PixelShaderResource ps = this.shaderSelector.GetPixelShader(ref options);
				ctx.SetPipelineState(PipelineState.VS_GS_PS(vs.VertexShader, gs, ps));
			}
		}

		public void Dispose()
		{
			this.shaderSelector.Dispose();
			this.graphicsDevice.ShaderCollectionFactory.Release(this.vertexShaders);
		}

		public void Draw(LayerRenderer.RenderLayerContext layerContext)
		{
			// Geometry must be non-null here, which is what Enabled reports.
			this.Geometry.DrawPerVertex(layerContext.GraphicsContext);
		}
	}
}
