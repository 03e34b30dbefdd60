/*
 * Feeds particle data from a ParticleReader into the sprite layer renderer as a point list,
 * optionally depth-sorted on the GPU. The layer calls This first to store the reader and settings.
 * Attach then binds the particle attribute buffers to vertex read slots and picks vertex, geometry
 * and pixel shaders from the sink flags and from which attributes the reader has. Draw issues the
 * point draw and unbinds the slots. When sorting is on, Attach rebuilds view-space keys on every
 * call and sorts them into an index buffer, which the vertex shader reads in place of the
 * selection view. GPU objects created in the constructor are given back in Dispose.
 */
using SeldaVik.Core;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Runtime.Attributes;
using SharpDX.Direct3D;
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    [ComVisible(false)]
    public class ParticleSpriteSource : IDisposable, ISpriteSource
    {
        /// <summary>
        /// Source of the shader collections, buffers and sorter; the constructor rejects null, so
        /// later code never checks it.
        /// </summary>
        private Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Vertex shader variants that fetch sprite data from buffers; the collection comes from
        /// the device factory and is released back to it in Dispose rather than disposed.
        /// </summary>
        private SpriteShadersVS_BufferSource vs;
        private SpriteShaderSelector shaderSelector;
        private ZKeyBuilder keyBuilder;
        private SortShaders sortShaders;
        /// <summary>
        /// GPU key/value sorter, created lazily in Attach and stays null while sorting is off; it
        /// is sized to the particle capacity when it is built.
        /// </summary>
        private SortKeyValuePair sorter;
        /// <summary>
        /// One-float constant buffer that carries ageSpeed to vertex constant slot 1 when texture
        /// slices are chosen by age.
        /// </summary>
        private DynamicConstantBuffer ageSpeedBuffer;

        public ParticleSpriteSource(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;

            this.vs = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SpriteShadersVS_BufferSource>(SchaderCollectionStorage.Default);
            this.shaderSelector = new SpriteShaderSelector(this.graphicsDevice);
            this.keyBuilder = new ZKeyBuilder(this.graphicsDevice);
            this.sortShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SortShaders>(SchaderCollectionStorage.Default);
            this.ageSpeedBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<float>();
        }

        #region Properties
        /// <summary>
        /// Settings captured by This and read by every later Attach until This runs again.
        /// </summary>
        SpriteSortMode sortMode;
        ParticleReader particleSystem;
        IndexMapping indexMapping;
        float ageSpeed;
        #endregion

        /// <summary>
        /// Stores the reader and options and returns this same instance as the sprite source;
        /// nothing is allocated here, since sorter sizing waits for Attach.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.layers.particlespritesource", "ParticleSource", "Direct3D11", SubCategory = "Sprites", Author = "daldetro", Help = "")]
        [Operator(false)]
        public ISpriteSource This(ParticleReader particleSystem, SpriteSortMode sortMode = SpriteSortMode.NoSorting, IndexMapping indexMapping = IndexMapping.None, float ageSpeed = 0.1f)
        {
            this.particleSystem = particleSystem;
            this.sortMode = sortMode;
            this.indexMapping = indexMapping;
            this.ageSpeed = ageSpeed;
            return this;
        }

        /// <summary>
        /// Without a reader, Attach does nothing and the sprites are skipped.
        /// </summary>
        public bool Enabled
        {
            get { return this.particleSystem != null; }
        }

        public void Attach(RenderLayerContext layerContext, SpriteSinkFlags sinkFlags)
        {
            bool useTextureArray = sinkFlags.HasFlag(SpriteSinkFlags.SpriteTexture);
            bool useTextureMap = sinkFlags.HasFlag(SpriteSinkFlags.SpriteTextureArray);
            // Alpha clipping only takes effect together with useTextureArray; see the options
            // built below.
            bool alphaClip = sinkFlags.HasFlag(SpriteSinkFlags.AlphaClip);
            bool enableShading = sinkFlags.HasFlag(SpriteSinkFlags.EnableShading);

            if (this.particleSystem != null)
            {
                var ctx = layerContext.GraphicsContext;

                if (this.sortMode != SpriteSortMode.NoSorting)
                {
                    // The sorter's buffers are sized to the particle capacity, so a change from
                    // 1024 to 2048 particles disposes the old sorter and a new one is built just
                    // below.
                    if (this.sorter != null)
                    {
                        if (this.sorter.SortedIndexBuffer.ElementCount != this.particleSystem.Properties.Count)
                        {
                            this.sorter.Dispose();
                            this.sorter = null;
                        }
                    }

                    if (this.sorter == null)
                    {
                        this.sorter = new SortKeyValuePair(this.graphicsDevice, this.sortShaders, this.particleSystem.Properties.Count);
                    }

                    // Writes one view-space depth key per particle into the sorter's key buffer;
                    // the callbacks let the key builder copy the emit count and dispatch over the
                    // particles, and the bool selects front-to-back order.
                    this.keyBuilder.PrepareIndirect(
                        layerContext.GraphicsContext,
                        this.particleSystem.GetReadView(ParticleAttribute.Position),
                        layerContext.Camera.ViewMatrix,
                        this.sorter.WriteKeyBuffer,
                        sortMode == SpriteSortMode.FrontToBack,
                        (c, b) => this.particleSystem.CountHandler.CopyEmitCount(c, b, 0),
                        c => this.particleSystem.CountHandler.DispatchAll(c));

                    // Sorts over the full capacity using the keys just written; the resulting
                    // index buffer is bound to read slot 4 further down.
                    this.sorter.Sort(ctx, this.particleSystem.Properties.Count, sortMode == SpriteSortMode.FrontToBack);
                }

                // GenerateTexCoord is set by either texture flag, while AlphaClip needs both the
                // first texture flag and the clip flag; SourceProvidesTextureIndex starts false
                // and only an index mapping below turns it on.
                SpriteRendererOptions options = new SpriteRendererOptions()
                {
                    AlphaClip = useTextureArray && alphaClip,
                    GenerateTexCoord = useTextureArray || useTextureMap,
                    PreferShading = enableShading,
                    SourceProvidesTextureIndex = false,
                    EnabledScreenSpaceSizeMap = sinkFlags.HasFlag(SpriteSinkFlags.ScreenSpaceSizeEnabled),
                    EnableScreenSpaceColorMap = sinkFlags.HasFlag(SpriteSinkFlags.ScreenSpaceColorEnabled),
                    EnableFog = sinkFlags.HasFlag(SpriteSinkFlags.EnableFog),
                };

                // No vertex buffer or input layout is used: one point per particle, with
                // per-particle data read from the bound buffers.
                ctx.AttachNullLayout(PrimitiveTopology.PointList);
                // Vertex read slots used here: 0 position, 1 color, 2 size, 3 age or emitter id, 4
                // sorted or selected indices, 5 normals; Draw detaches six slots starting at 0.
                ctx.ResourceBindings.AttachBufferReadView(this.particleSystem.GetReadView(ParticleAttribute.Position), 0, ResourceBindingStageFlags.Vertex);

                

                var hasSize = this.particleSystem.HasAttribute(ParticleAttribute.Size);
                var hasColor = this.particleSystem.HasAttribute(ParticleAttribute.Color);
                var hasNormals = this.particleSystem.HasAttribute(ParticleAttribute.Normals);
                // An index buffer is needed whenever a selection is active or sorting is on; when
                // both hold, the sorted indices are bound.
                var hasSortedIndices = this.particleSystem.IsSelectionEnabled || this.sortMode != SpriteSortMode.NoSorting;

                if (hasSize)
                {
                    options.SourceProvidesSize = true;
                    ctx.ResourceBindings.AttachBufferReadView(this.particleSystem.GetReadView(ParticleAttribute.Size), 2, ResourceBindingStageFlags.Vertex);
                }

                if (hasColor)
                {
                    options.SourceProvidesColor = true;
                    ctx.ResourceBindings.AttachBufferReadView(this.particleSystem.GetReadView(ParticleAttribute.Color), 1, ResourceBindingStageFlags.Vertex);
                }

                // Normals are bound only when shading is requested, and the vertex shader variant
                // follows options.SourceProvidesNormals, not hasNormals.
                if (hasNormals && enableShading)
                {
                    options.SourceProvidesNormals = true;
                    ctx.ResourceBindings.AttachBufferReadView(this.particleSystem.GetReadView(ParticleAttribute.Normals), 5, ResourceBindingStageFlags.Vertex);
                }

                if (hasSortedIndices)
                {
                    if (sortMode == SpriteSortMode.NoSorting)
                    {
                        ctx.ResourceBindings.AttachBufferReadView(this.particleSystem.GetSelectionView(), 4, ResourceBindingStageFlags.Vertex);
                    }
                    else
                    {
                        ctx.ResourceBindings.AttachBufferReadView(this.sorter.SortedIndexBuffer, 4, ResourceBindingStageFlags.Vertex);
                    }
                    
                }

                // Decides how each sprite's texture slice is derived; None leaves
                // SourceProvidesTextureIndex false.
                SpriteShadersVS_BufferSource.SliceMode mapping = SpriteShadersVS_BufferSource.SliceMode.None;


                // Age mapping needs the Age attribute; without it the mapping stays None. ageSpeed
                // is uploaded on every Attach, so a new value from This applies at once.
                if (this.indexMapping == IndexMapping.Age &&
                    this.particleSystem.HasAttribute(ParticleAttribute.Age))
                {
                    mapping = SpriteShadersVS_BufferSource.SliceMode.AgeBuffer;
                    ctx.ResourceBindings.AttachBufferReadView(this.particleSystem.GetReadView(ParticleAttribute.Age), 3, ResourceBindingStageFlags.Vertex);

                    options.SourceProvidesTextureIndex = true;

                    ctx.WriteConstantBuffer(this.ageSpeedBuffer, ref ageSpeed);
                    ctx.ResourceBindings.AttachConstantBuffer(this.ageSpeedBuffer, 1, ResourceBindingStageFlags.Vertex);
                }
                else if (this.indexMapping == IndexMapping.ParticleId)
                {
                    // Uses the vertex index itself, so no extra buffer is bound.
                    mapping = SpriteShadersVS_BufferSource.SliceMode.VertexId;

                    options.SourceProvidesTextureIndex = true;
                }
                else if (this.indexMapping == IndexMapping.EmitterId)
                {
                    // Emitter ids reuse slot 3, the same slot as the age buffer, since only one of
                    // these branches runs.
                    mapping = SpriteShadersVS_BufferSource.SliceMode.IdBuffer;
                    ctx.ResourceBindings.AttachBufferReadView(this.particleSystem.GetReadView(ParticleAttribute.EmitterID), 3, ResourceBindingStageFlags.Vertex);

                    options.SourceProvidesTextureIndex = true;
                }

                // The shader variant is chosen from the same flags that decided the bindings
                // above, so it reads only the slots that were filled.
                var vsResource = vs.GetVertexShader(
                    mapping,
                    false,
                    options.SourceProvidesNormals,
                    hasColor,
                    hasSize,
                    hasSortedIndices);

                // The geometry and pixel shaders both come from the one options value built above.
                var gssResource = this.shaderSelector.GetGeometryShader(ref options);
                var pssResource = this.shaderSelector.GetPixelShader(ref options);

                ctx.SetPipelineState(PipelineState.VS_GS_PS(vsResource, gssResource, pssResource));
            }
        }

        /// <summary>
        /// Must follow Attach: draws the particle points with the pipeline and bindings Attach set,
        /// then unbinds six vertex read slots from 0 so the particle buffers are not left bound for
        /// later passes.
        /// </summary>
        public void Draw(RenderLayerContext layerContext)
        {
            this.particleSystem.DrawPoints(layerContext.GraphicsContext);
            layerContext.GraphicsContext.ResourceBindings.DetachResourceReadViews(0, 6, ResourceBindingStageFlags.Vertex);
        }

        /// <summary>
        /// Shader collections go back to the factory; the sorter goes through SafeDispose by ref
        /// because it is still null if sorting was never used.
        /// </summary>
        public void Dispose()
        {
            this.shaderSelector.Dispose();
            this.keyBuilder.Dispose();
            
            Utilities.SafeDispose(ref this.sorter);
            this.graphicsDevice.ShaderCollectionFactory.Release(this.sortShaders);
            this.graphicsDevice.ShaderCollectionFactory.Release(this.vs);
            Utilities.SafeDispose(ref this.ageSpeedBuffer);
        }

        /// <summary>
        /// Selects which per-particle value picks the texture array slice in Attach.
        /// </summary>
        public enum IndexMapping
        {
            None,
            Age,
            ParticleId,
            EmitterId
        }
    }
}
