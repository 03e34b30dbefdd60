using SharpDX;
using SharpDX.Direct3D;
using System;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
 
namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// A sprite source drawing points in a unstructured-append buffer.
    /// </summary>
    public class RawBufferSpriteSource : ISpriteSource, IDisposable
    {
        /// <summary>
        /// Settings that pick the raw buffer vertex shader variant and the number of points drawn;
        /// read on every Attach and Draw, so changes apply from the next frame.
        /// </summary>
        public struct RawBufferSourceOptions
        {
            /// <summary>
            /// Number of points to draw
            /// </summary>
            public uint ParticleCount;
            /// <summary>
            /// Particle buffer provides color
            /// </summary>
            public bool EnableColor;
            /// <summary>
            /// Particle buffer provides normals
            /// </summary>
            public bool EnableNormal;
            /// <summary>
            /// Particle buffer provides size
            /// </summary>
            public bool EnableSize;
            /// <summary>
            /// Mode used to determine the slice the geometry shader is drawn at
            /// </summary>
            public SpriteShadersVS_RawBufferSource.SliceMode SliceFetchMode;
        }
        /// <summary>
        /// Offsets of each attribute inside one particle record plus the record stride; the layout
        /// is mirrored by a constant buffer, so field order and types must not change.
        /// </summary>
        public struct cbSizes
        {
            public uint positionStartOffset;
            public uint colorStartOffset;
            public uint sizeStartOffset;
            public uint normalStartOffset;
            public uint sliceStartOffset;
            public uint particleStride;
        }
        private Direct3D11GraphicsDevice graphicsDevice;
        private SpriteShadersVS_RawBufferSource vertexShaders;
        private SpriteShaderSelector shaderSelector;
        private DynamicConstantBuffer cbuffer;
 
        public RawBufferSourceOptions Options;
 
        /// <summary>
        /// Buffer on drawing
        /// </summary>
        public RawBufferReadView Buffer;
        /// <summary>
        /// Contains offset information
        /// </summary>
        public cbSizes OffsetBuffer;
    
        /// <summary>
        /// Throws on a null device; the shader selector, vertex shader collection and offset
        /// constant buffer are all taken from this device and released in Dispose.
        /// </summary>
        public RawBufferSpriteSource(Direct3D11GraphicsDevice graphicsDevice)
        {
            if(graphicsDevice == null){
                throw new ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;
            this.shaderSelector = new SpriteShaderSelector(graphicsDevice);
            this.vertexShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SpriteShadersVS_RawBufferSource>();
            this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbSizes>();
        }
 
        /// <summary>
        /// Drawing is skipped by the sprite renderer until a buffer is assigned.
        /// </summary>
        public bool Enabled
        {
            get{ return Buffer != null; }
        }
 
        /// <summary>
        /// Builds the pipeline from the sink flags: texture coordinates are generated for plain
        /// textures and arrays, alpha clip needs a plain texture flag too, and normals only count
        /// when shading is requested.
        /// </summary>
        public void Attach(RenderLayerContext layerContext, SpriteSinkFlags sinkFlags)
        {
            bool requestsTexture = sinkFlags.HasFlag(SpriteSinkFlags.SpriteTexture);
            bool requestsTextureArray = sinkFlags.HasFlag(SpriteSinkFlags.SpriteTextureArray);
            bool requestsAlphaClip = sinkFlags.HasFlag(SpriteSinkFlags.AlphaClip);
            bool requestsVolume = sinkFlags.HasFlag(SpriteSinkFlags.EnableShading);
 
            var gcx = layerContext.GraphicsContext;
 
            SpriteRendererOptions rendererOptions = new SpriteRendererOptions();
            rendererOptions.AlphaClip = requestsTexture && requestsAlphaClip;
            rendererOptions.GenerateTexCoord = requestsTexture || requestsTextureArray;
            rendererOptions.PreferShading = requestsVolume;
            // The raw buffer never supplies a texture index to the shader selector; without per-particle
            // size, sprite size comes from the renderer radius or the screen space size map.
            rendererOptions.SourceProvidesTextureIndex = false;
            rendererOptions.SourceProvidesSize = Options.EnableSize;
            rendererOptions.EnabledScreenSpaceSizeMap = sinkFlags.HasFlag(SpriteSinkFlags.ScreenSpaceSizeEnabled);
            rendererOptions.EnableScreenSpaceColorMap = sinkFlags.HasFlag(SpriteSinkFlags.ScreenSpaceColorEnabled);
            rendererOptions.EnableFog = sinkFlags.HasFlag(SpriteSinkFlags.EnableFog);
 
            if (requestsVolume){
                rendererOptions.SourceProvidesNormals = Options.EnableNormal;
            }
 
            // Color and size flags are passed to the vertex shader variant and also reach the
            // geometry and pixel shader selection.
            rendererOptions.SourceProvidesColor = Options.EnableColor;
            var vertexShader = vertexShaders.GetVertexShader(Options.SliceFetchMode, rendererOptions.SourceProvidesNormals, Options.EnableColor, Options.EnableSize);
 
            // No input layout is bound; the vertex shader fetches particle data itself, so points
            // are drawn from the vertex index alone.
            gcx.AttachNullLayout(PrimitiveTopology.PointList);
 
            var geometryShader = shaderSelector.GetGeometryShader(ref rendererOptions);
            var pixelShader = shaderSelector.GetPixelShader(ref rendererOptions);
 
            gcx.SetPipelineState(PipelineState.VS_GS_PS(vertexShader, geometryShader, pixelShader));
        }
 
        /// <summary>
        /// The vertex shader collection is released through the factory rather than disposed, since
        /// the factory hands out the collection.
        /// </summary>
        public void Dispose()
        {
            shaderSelector.Dispose();
            this.graphicsDevice.ShaderCollectionFactory.Release(vertexShaders);
            SeldaVik.Core.Utilities.SafeDispose(ref cbuffer);
        }
 
        /// <summary>
        /// ParticleCount is cast to int, so counts above int.MaxValue wrap to a negative value.
        /// </summary>
        public void Draw(RenderLayerContext layerContext)
        {
            var gcx = layerContext.GraphicsContext;
            gcx.WriteConstantBuffer(this.cbuffer, ref this.OffsetBuffer);
            gcx.ResourceBindings.AttachConstantBuffer(this.cbuffer, 0, ResourceBindingStageFlags.Vertex);
            gcx.ResourceBindings.AttachBufferReadView(this.Buffer, 0, ResourceBindingStageFlags.Vertex);
            gcx.DrawPoints((int)this.Options.ParticleCount, 0);
            gcx.ResourceBindings.DetachResourceReadViews(0, 1, ResourceBindingStageFlags.Vertex);
        }
    }
}
