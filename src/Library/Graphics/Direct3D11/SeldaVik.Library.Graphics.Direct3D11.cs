/*
 * Feeds point sprites from buffers or textures into a sprite renderer, and renders layers into a
 * writeable structured buffer. SpreadSpriteSource uploads position, color and size spreads into
 * dynamic structured buffers and binds them with a count constant buffer to the vertex stage. It
 * also picks vertex, geometry and pixel shader variants from the sink flags. WorldMapSpriteSource
 * reads sprite data from a world texture, plus an optional color texture, and issues an instanced
 * point draw sized by that texture. Both sources follow one call order: This stores inputs,
 * Enabled gates use, Attach binds resources and pipeline state, and Draw issues the draw.
 * SpriteRendererNode hands a layer command to a SpriteRenderer, and StructuredBufferRenderer
 * enqueues attach, layer-rendering and detach commands around its buffer.
 */
using SharpDX;
using SharpDX.Direct3D;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Graphics;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	/// <summary>
	/// Sprite source whose per-sprite data comes from three spreads, each backed by its own GPU
	/// buffer that is rebuilt only when that spread's slice count changes.
	/// </summary>
	[ServiceImporter]
	[System.Runtime.InteropServices.ComVisible(false)]
	public class SpreadSpriteSource : System.IDisposable, ISpriteSource
	{
		Direct3D11GraphicsDevice graphicsDevice;
		SpriteShadersVS_BufferSource vs;
		SpriteShadersGS gs;
		SpriteShadersPS ps;
		/// <summary>
		/// Holds a bufferCount struct so the vertex shader receives each spread's slice count,
		/// since the three spreads may have different lengths.
		/// </summary>
		DynamicConstantBuffer bufferCountBuffer;

		Spread<Vector3> position;
		Spread<Color4> color;
		Spread<float> size;

		/// <summary>
		/// Sized to the matching spread's slice count at creation and kept across frames until that
		/// count changes.
		/// </summary>
		DynamicStructuredBuffer positionBuffer;
		DynamicStructuredBuffer sizeBuffer;
		DynamicStructuredBuffer colorBuffer;

		StructuredBufferReadView positionBufferView;
		StructuredBufferReadView sizeBufferView;
		StructuredBufferReadView colorBufferView;

		/// <summary>
		/// The three shader collections created here are handed back to the same factory in
		/// Dispose.
		/// </summary>
		public SpreadSpriteSource(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
				throw new System.ArgumentNullException("graphicsDevice");
			this.graphicsDevice = graphicsDevice;
			vs = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SpriteShadersVS_BufferSource>(SchaderCollectionStorage.Default);
			gs = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SpriteShadersGS>(SchaderCollectionStorage.Default);
			ps = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SpriteShadersPS>(SchaderCollectionStorage.Default);
			bufferCountBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<bufferCount>();
		}
		/// <summary>
		/// Only stores the spreads; nothing touches the GPU until Attach. Color and size default to
		/// 1.0f, and returning this lets the node be passed on as an ISpriteSource.
		/// </summary>
		[Metadata("flt.library.graphics.direct3d11.layers.spreadspritesource", "SpreadSource", "Direct3D11", SubCategory = "Sprites", Author = "daldetro", Help = "")]
		[Operator(false)]
		public ISpriteSource This(Spread<Vector3> position, [Default(1.0f)] Spread<Color4> color, [Default(1.0f)] Spread<float> size)
		{
			this.position = position;
			this.color = color;
			this.size = size;
			return this;
		}

		/// <summary>
		/// False both when no position spread was given and when it has zero slices, so empty input
		/// skips the source.
		/// </summary>
		public bool Enabled
		{
			get
			{
				if (position == null)
					return false;
				return position.SliceCount > 0;
			}
		}

		/// <summary>
		/// The position spread gates the whole method: with no positions nothing is bound, and the
		/// pipeline state is left as it was.
		/// </summary>
		public void Attach(RenderLayerContext layerContext, SpriteSinkFlags sinkFlags)
		{
			var spriteTexture = sinkFlags.HasFlag(SpriteSinkFlags.SpriteTexture);
			var spriteTextureArray = sinkFlags.HasFlag(SpriteSinkFlags.SpriteTextureArray);
			var alphaClip = sinkFlags.HasFlag(SpriteSinkFlags.AlphaClip);
			var enableScreenSpaceColor = sinkFlags.HasFlag(SpriteSinkFlags.ScreenSpaceColorEnabled);
			var enableScreenSpaceSize = sinkFlags.HasFlag(SpriteSinkFlags.ScreenSpaceSizeEnabled);

			if (position != null)
			{
				var ctx = layerContext.GraphicsContext;

				//if slice count changed, release read formattedBuffer view
				if (positionBuffer != null)
				{
					// When the element count no longer matches, the view is disposed before its
					// buffer and the field is nulled so the block below recreates it; e.g. a
					// spread growing from 10 to 12 slices gives 10 != 12, so a new 12-element
					// buffer is made.
					if (positionBuffer.ElementCount != position.SliceCount)
					{
						positionBufferView.Dispose();
						positionBuffer.Dispose();
						positionBuffer = null;
					}
				}

				//ensure formatted buffer is setup properly
				if (positionBuffer == null)
				{
					//Computes the required size to store position.SliceCount * number of bytes for vector3, create buffer if necessary
					positionBuffer = graphicsDevice.ResourceFactory.CreateDynamicStructuredBuffer<Vector3>(position.SliceCount);
					// The read view is acquired once per buffer and then reused for every later
					// bind until the buffer is rebuilt.
					positionBufferView = positionBuffer.AcquireReadView();
				}


				//if slice count changed, release read formattedBuffer view
				if (colorBuffer != null)
				{
					if (colorBuffer.ElementCount != color.SliceCount)
					{
						colorBufferView.Dispose();
						colorBuffer.Dispose();
						colorBuffer = null;
					}
				}

				//ensure formatted buffer is setup properly
				if (colorBuffer == null)
				{
					//Computes the required size to store color.SliceCount * number of bytes for Color4, create buffer if necessary
					colorBuffer = graphicsDevice.ResourceFactory.CreateDynamicStructuredBuffer<Color4>(color.SliceCount);
					colorBufferView = colorBuffer.AcquireReadView();
				}

				//if slice count changed, release read formattedBuffer view
				if (sizeBuffer != null)
				{
					if (sizeBuffer.ElementCount != size.SliceCount)
					{
						sizeBufferView.Dispose();
						sizeBuffer.Dispose();
						sizeBuffer = null;
					}
				}

				//ensure formatted buffer is setup properly
				if (sizeBuffer == null)
				{
					//Computes the required size to store size.SliceCount * number of bytes for float, create buffer if necessary
					sizeBuffer = graphicsDevice.ResourceFactory.CreateDynamicStructuredBuffer<float>(size.SliceCount);
					sizeBufferView = sizeBuffer.AcquireReadView();
				}

				//write buffer with data from spread
				ctx.WriteStructuredBuffer(positionBuffer, position.Buffer, position.SliceCount);
				ctx.WriteStructuredBuffer(colorBuffer, color.Buffer, color.SliceCount);
				ctx.WriteStructuredBuffer(sizeBuffer, size.Buffer, size.SliceCount);

				//write constant buffer with count
				bufferCount bc = new bufferCount
				{
					colorCount = (uint)color.SliceCount,
					positionCount = (uint)position.SliceCount,
					sizeCount = (uint)size.SliceCount,
				};
				// textureSliceIndexCount is never set here, so it goes up as its default of zero.
				ctx.WriteConstantBuffer<bufferCount>(bufferCountBuffer, ref bc);

				//attach shaders and buffers
				ctx.AttachNullLayout(PrimitiveTopology.PointList);

				//attach buffers
				ctx.ResourceBindings.AttachBufferReadView(positionBufferView, 0, ResourceBindingStageFlags.Vertex);
				ctx.ResourceBindings.AttachBufferReadView(colorBufferView, 1, ResourceBindingStageFlags.Vertex);
				ctx.ResourceBindings.AttachBufferReadView(sizeBufferView, 2, ResourceBindingStageFlags.Vertex);
				//attach constant buffer with counts
				ctx.ResourceBindings.AttachConstantBuffer(bufferCountBuffer, 0, ResourceBindingStageFlags.Vertex);

				// These flags select the vertex and geometry shader variants that read color and
				// size from the bound buffers.
				bool useSizeCount = sizeBufferView != null;
				bool useColorCount = colorBufferView != null;
				VertexShaderResource vsx = vs.GetVertexShader(SpriteShadersVS_BufferSource.SliceMode.None, true, false,
					useColorCount, useSizeCount, false);
				GeometryShaderResource gsx;
				PixelShaderResource psx;
				// With a sprite texture, the geometry and pixel shaders get the texture-coordinate
				// flag and the alpha clip flag from the sink. Without one, the pixel shader is
				// always asked for no alpha clip, whatever the sink flag says.
				if (spriteTexture)
				{
					//desribing texture coords only works with SpriteTexture or draw call must be given
					//a sprite array buffer
					gsx = gs.GetGeometryShader(useColorCount, useSizeCount, enableScreenSpaceColor, enableScreenSpaceSize, true, false);
					psx = ps.GetPixelShader(useColorCount, true, false, alphaClip);
				}
				else
				{
					gsx = gs.GetGeometryShader(useColorCount, useSizeCount, enableScreenSpaceColor, enableScreenSpaceSize, false, false);
					psx = ps.GetPixelShader(useColorCount, false, false, false);
				}

				//push pipeline to context
				ctx.SetPipelineState(PipelineState.VS_GS_PS(vsx, gsx, psx));
			}
		}

		/// <summary>
		/// Draws one point per position element, counting from the read view built in Attach, so
		/// Attach must run first.
		/// </summary>
		public void Draw(RenderLayerContext layerContext)
		{
			layerContext.GraphicsContext.DrawPoints(positionBufferView.ElementCount, 0);
		}

		/// <summary>
		/// Views are disposed before the buffers they were acquired from. SafeDispose takes the
		/// fields by ref, so buffers that were never created can go through it as well.
		/// </summary>
		public void Dispose()
		{
			graphicsDevice.ShaderCollectionFactory.Release(vs);
			graphicsDevice.ShaderCollectionFactory.Release(gs);
			graphicsDevice.ShaderCollectionFactory.Release(ps);
			bufferCountBuffer.Dispose();
			Utilities.SafeDispose(ref positionBufferView);
			Utilities.SafeDispose(ref colorBufferView);
			Utilities.SafeDispose(ref sizeBufferView);
			Utilities.SafeDispose(ref positionBuffer);
			Utilities.SafeDispose(ref colorBuffer);
			Utilities.SafeDispose(ref sizeBuffer);
		}

		/// <summary>
		/// Layout of the count constant buffer: four uints, 16 bytes, which keeps the size a
		/// multiple of 16 bytes as Direct3D 11 constant buffers require.
		/// </summary>
		private struct bufferCount
		{
			public uint positionCount;
			public uint colorCount;
			public uint sizeCount;
			public uint textureSliceIndexCount;
		}
	}

	/// <summary>
	/// Sprite source driven by textures: a world texture supplies the per-sprite data in the vertex
	/// stage, and an optional second texture supplies color.
	/// </summary>
	[ServiceImporter]
	[System.Runtime.InteropServices.ComVisible(false)]
	public class WorldMapSpriteSource : System.IDisposable, ISpriteSource
	{
		Direct3D11GraphicsDevice graphicsDevice;
		SpriteShadersVS_WorldMapSource shader;
		SpriteShaderSelector shaderSelector;
		DynamicConstantBuffer cbData;
		Texture2dReadView worldTexture;
		Texture2dReadView colorTexture;

		public WorldMapSpriteSource(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
				throw new System.ArgumentNullException("graphicsDevice");
			this.graphicsDevice = graphicsDevice;
			shaderSelector = new SpriteShaderSelector(graphicsDevice);
			shader = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SpriteShadersVS_WorldMapSource>(SchaderCollectionStorage.Default);
			// Two floats: the inverse width and height of the world texture, written each Attach.
			cbData = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer(sizeof(float) * 2);
		}

		[Metadata("flt.library.graphics.direct3d11.layers.worldmapspritesource", "WorldMapSource", "Direct3D11", SubCategory = "Sprites", Author = "daldetro", Help = "")]
		[Operator(false)]
		public ISpriteSource This(Texture2dReadView worldTexture, Texture2dReadView colorTexture)
		{
			this.worldTexture = worldTexture;
			this.colorTexture = colorTexture;
			return this;
		}

		/// <summary>
		/// Only the world texture is required; the color texture may be null.
		/// </summary>
		public bool Enabled
		{
			get
			{
				return worldTexture != null;
			}
		}

		public void Attach(RenderLayerContext layerContext, SpriteSinkFlags sinkFlags)
		{
			var spriteTexture = sinkFlags.HasFlag(SpriteSinkFlags.SpriteTexture);
			var spriteTextureArray = sinkFlags.HasFlag(SpriteSinkFlags.SpriteTextureArray);
			var alphaClip = sinkFlags.HasFlag(SpriteSinkFlags.AlphaClip);
			var enableShading = sinkFlags.HasFlag(SpriteSinkFlags.EnableShading);

			if (worldTexture != null)
			{
				var ctx = layerContext.GraphicsContext;

				// Options are rebuilt from the sink flags on each Attach. This source never
				// supplies size, normals or texture indices, so the selector chooses shaders that
				// do without them. Alpha clip needs a sprite texture, and texture coordinates are
				// generated when either texture flag is set.
				SpriteRendererOptions options = new SpriteRendererOptions();
				options.AlphaClip = spriteTexture && alphaClip;
				options.GenerateTexCoord = spriteTexture || spriteTextureArray;
				options.PreferShading = enableShading;
				options.SourceProvidesTextureIndex = false;
				options.SourceProvidesSize = false;
				options.SourceProvidesNormals = false;
				options.EnabledScreenSpaceSizeMap = sinkFlags.HasFlag(SpriteSinkFlags.ScreenSpaceSizeEnabled);
				options.EnableScreenSpaceColorMap = sinkFlags.HasFlag(SpriteSinkFlags.ScreenSpaceColorEnabled);
				options.SourceProvidesColor = colorTexture != null;
				options.EnableFog = sinkFlags.HasFlag(SpriteSinkFlags.EnableFog);

				var vsx = shader.GetVertexShader(options.SourceProvidesColor);
				ctx.AttachNullLayout(PrimitiveTopology.PointList);

				ctx.ResourceBindings.AttachTextureReadView(worldTexture, 0, ResourceBindingStageFlags.Vertex);
				ctx.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 0, ResourceBindingStageFlags.Vertex);

				//fill constant buffer with texure size to compute texture coordinates
				Vector2 invWorldSize = new Vector2(1.0f / worldTexture.Size.Width, 1.0f / worldTexture.Size.Height);
				// Stores reciprocals so the shader can multiply instead of divide; for a 512 x 256
				// world texture this writes (0.001953125, 0.00390625).
				ctx.WriteConstantBuffer(cbData, invWorldSize);
				ctx.ResourceBindings.AttachConstantBuffer(cbData, 0, ResourceBindingStageFlags.Vertex);

				// The color texture goes to vertex read slot 1 only when present; slot 0 already
				// holds the world texture.
				if (options.SourceProvidesColor)
				{
					ctx.ResourceBindings.AttachTextureReadView(colorTexture, 1, ResourceBindingStageFlags.Vertex);
				}

				var gsx = shaderSelector.GetGeometryShader(ref options);
				var psx = shaderSelector.GetPixelShader(ref options);

				ctx.SetPipelineState(PipelineState.VS_GS_PS(vsx, gsx, psx));
			}
		}

		/// <summary>
		/// Issues the instanced point draw from the world texture's width and height, then detaches
		/// the vertex-stage read views starting at slot 0 so the textures bound in Attach are not
		/// left on the pipeline. Requires worldTexture to be set, as Enabled reports.
		/// </summary>
		public void Draw(RenderLayerContext layerContext)
		{
			var size = worldTexture.Size;
			layerContext.GraphicsContext.DrawPointsInstanced(size.Width, size.Height);
			layerContext.GraphicsContext.ResourceBindings.DetachResourceReadViews(0, 2, ResourceBindingStageFlags.Vertex);
		}

		/// <summary>
		/// The textures passed to This are not disposed here; only the shader collection, the
		/// selector and the constant buffer are released.
		/// </summary>
		public void Dispose()
		{
			graphicsDevice.ShaderCollectionFactory.Release(shader);
			shaderSelector.Dispose();
			Utilities.SafeDispose(ref cbData);
		}
	}
}
namespace SeldaVik.Library.Graphics.Direct3D11
{
	/// <summary>
	/// Operator node that copies its inputs onto a SpriteRenderer and returns a layer command that
	/// draws the current sprite source.
	/// </summary>
	[ServiceImporter]
	[System.Runtime.InteropServices.ComVisible(false)]
	public class SpriteRendererNode : System.IDisposable
	{
		SpriteRenderer renderer;
		bool enabled;
		RenderState renderState;
		int spriteCount;
		ISpriteSource spriteSource;

		public SpriteRendererNode(Direct3D11GraphicsDevice graphicsDevice)
		{
			renderer = new SpriteRenderer(graphicsDevice);
		}

		/// <summary>
		/// Each call overwrites the stored state and the renderer fields, and drawing waits until
		/// the returned command runs. That command therefore draws with the values from the most
		/// recent call.
		/// </summary>
		[Metadata("flt.library.graphics.direct3d11.layers.sprites", "DrawSprites", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
		[Operator(false)]
		public RenderLayerItem SolidColor([Default(true)] bool enabled, RenderState renderState, ISpriteSource spriteSource, int spriteCount, Matrix transform, Texture2dReadView texture, bool enableShading, [Default(1.0f)] Color4 color, [Default(0.1f)] float radius, bool enableAlphaClip, [Default(1.0f)] float alphaClipValue, bool enableFog, SceneFogSettings fogSettings, Texture2dReadView screenSpaceColorMap, Texture2dReadView screenSpaceSizeMap)
		{
			this.enabled = enabled;
			this.renderState = renderState;
			this.spriteCount = spriteCount;
			this.spriteSource = spriteSource;
			this.renderer.color = color;
			this.renderer.transform = transform;
			this.renderer.radius = radius;
			this.renderer.textureReadView = texture;
			this.renderer.enableAlphaClip = enableAlphaClip;
			this.renderer.alphaClipValue = alphaClipValue;
			this.renderer.enableShading = enableShading;
			this.renderer.screenSpaceColorMap = screenSpaceColorMap;
			this.renderer.screenSpaceSizeMap = screenSpaceSizeMap;
			this.renderer.enableFog = enableFog;
			this.renderer.fogSettings = fogSettings;
			return RenderLayerItem.Command("Draw Sprites", Draw);
		}

		/// <summary>
		/// When disabled, the command does nothing and leaves the context untouched.
		/// </summary>
		void Draw(RenderLayerContext layerContext)
		{
			if (enabled)
			{
				renderer.Draw(layerContext, spriteSource, renderState);
			}
		}

		public void Dispose()
		{
			Utilities.SafeDispose(ref renderer);
		}

	}
	/// <summary>
	/// Renders a list of layers into a writeable structured buffer instead of a render target and
	/// returns a read view of the result.
	/// </summary>
	[ServiceImporter]
	[System.Runtime.InteropServices.ComVisible(false)]
	public class StructuredBufferRenderer : System.IDisposable
	{
		Direct3D11GraphicsDevice graphicsDevice;
		RenderLayerContext layerContext;
		WriteableStructuredBuffer structuredBuffer;
		StructuredBufferWriteView writeView;
		StructuredBufferReadView readView;
		StructuredBufferCounterSource sourceView;
		Camera defaultCamera = new Camera();

		public StructuredBufferRenderer(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
				throw new System.ArgumentNullException("graphicsDevice");
			this.graphicsDevice = graphicsDevice;
			// Owns a private layer context built on the device's graphics context; it is disposed
			// together with the buffers.
			layerContext = new RenderLayerContext(this.graphicsDevice, this.graphicsDevice.GraphicsContext);
		}

		[Metadata("flt.library.graphics.direct3d11.renderers.structuredbufferrenderer", "RenderStructuredBuffer", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
		[Operator(false)]
		[Order(-1)]
		public StructuredBufferReadView Apply(out StructuredBufferCounterSource source, Spread<RenderLayerItem> renderLayers, int elementCount = 1024, int elementSize = sizeof(float), StructuredBufferWriteViewOption writeOption = StructuredBufferWriteViewOption.Default, bool resetCounter = true, int counterValue = 0)
		{
			//check structured buffers
			if (writeView != null)
			{
				//re-create buffers when option/element count/element size changed
				if (structuredBuffer.ElementCount != elementCount || structuredBuffer.ElementSize != elementSize || writeView.ViewOption != writeOption)
				{
					// A change in element count, element size or write option invalidates the
					// buffer, so both views are released before the buffer itself and the block
					// below rebuilds all of them.
					Utilities.SafeDispose(ref writeView);
					Utilities.SafeDispose(ref readView);
					Utilities.SafeDispose(ref structuredBuffer);
				}
			}

			//ensure we have all the buffers
			if (writeView == null)
			{
				//create buffer and views
				structuredBuffer = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer(elementCount, elementSize);
				writeView = structuredBuffer.AcquireWriteView(writeOption);
				readView = structuredBuffer.AcquireReadView();
				// The counter source wraps the current write view and is replaced whenever the
				// buffer is rebuilt.
				sourceView = new StructuredBufferCounterSource(writeView);
			}

			//assign to layerContext
			layerContext.StructuredBufferWriteView = writeView;

			//attach to context
			graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Render Structured Buffer - Attach ", (ctx) =>
			{
				// Runs later, when the command encoder executes, so it uses the write view,
				// element count and counter settings captured from this call.
				layerContext.AttachBuffers(ctx);
				//set texture size, so layers know the "texture size"
				layerContext.SetFrameBufferSize(ctx, new Size2(elementCount, 1));
				// With resetCounter the hidden counter starts at counterValue; -1 tells Direct3D
				// 11 to keep the counter's current value.
				ctx.ResourceBindings.AttachBufferWriteViewCompute(writeView, 0, resetCounter ? counterValue : -1);
			});

			//render all layers
			renderLayers.RenderAll(graphicsDevice.CommandEncoder, layerContext);

			//detach buffers
			graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Render Structured Buffer - Detach", (ctx) =>
			{
				// Enqueued after all layers, so the write view is unbound before later passes read
				// the buffer through readView.
				ctx.ResourceBindings.DetachWriteViewCompute(0);
			});

			// The out parameter exposes the write view's counter so callers can size later draws
			// from it.
			source = sourceView;

			//return buffer read view
			return readView;
		}

		public void Dispose()
		{
			Utilities.SafeDispose(ref layerContext);
			Utilities.SafeDispose(ref writeView);
			Utilities.SafeDispose(ref readView);
			Utilities.SafeDispose(ref structuredBuffer);
		}
	}
}
