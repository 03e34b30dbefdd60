/*
 * Supplies sprites to a layer renderer straight from GPU structured buffers: positions are
 * required, while color, size, texture-slice and id-lookup buffers are optional. This stores the
 * buffers and settings. Each frame, Attach can depth-sort the sprites, binds the buffers and a
 * constant buffer of their element counts, and picks the vertex, geometry and pixel shaders. Draw
 * then issues one point per sprite and unbinds the vertex read slots. The sorter is built lazily
 * and rebuilt whenever the position count changes; Dispose releases the shader collections and
 * disposes the helpers the constructor created.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics.Direct3D11;
using LayerRenderer = SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Core.Collections;

using SharpDX;
using SharpDX.Direct3D;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ComVisible(false)]
    [ServiceImporter]
    public class BufferSpriteSource : IDisposable, ISpriteSource
    {

        Direct3D11GraphicsDevice graphicsDevice;
        private SpriteShadersVS_BufferSource vs;
        private SpriteShaderSelector shaderSelector;

        SeldaVik.Graphics.Direct3D11.Algorithms.ZKeyBuilder keyBuilder;
        SeldaVik.Graphics.Direct3D11.Algorithms.SortShaders sortShaders;
        /// <summary>
        /// Created on the first sorted Attach and sized to the position buffer's element count; it
        /// stays null while sorting is off.
        /// </summary>
        SeldaVik.Graphics.Direct3D11.Algorithms.SortKeyValuePair sorter;

        /// <summary>
        /// useModulo only selects a vertex shader variant, and useCustomSpriteCount only changes
        /// the point count in Draw.
        /// </summary>
        bool useModulo, useCustomSpriteCount;
        int customSpriteCount;
        SpriteSortMode sortMode;

        /// <summary>
        /// Attach binds these views to vertex read slots: position 0, color 1, size 2, texture
        /// slice 3 and id lookup 4; slot 4 is taken by the sorted index buffer when sorting is on.
        /// </summary>
        StructuredBufferReadView positionBuffer;
        StructuredBufferReadView sizeBufferView;
        StructuredBufferReadView colorBufferView;

        StructuredBufferReadView textureSliceBufferView;

        StructuredBufferReadView idLookupBufferView;

        /// <summary>
        /// Holds an Int4 of element counts (position, color, size, texture slice), each written as
        /// 1 when its buffer is absent.
        /// </summary>
        DynamicConstantBuffer cbuffer;

        public BufferSpriteSource(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;
            // Shader collections come from the device's factory and go back through its Release in
            // Dispose instead of being disposed directly.
            vs = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SpriteShadersVS_BufferSource>(SeldaVik.Core.Graphics.SchaderCollectionStorage.Default);
            shaderSelector = new SpriteShaderSelector(this.graphicsDevice);
            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Int4>();

            keyBuilder = new SeldaVik.Graphics.Direct3D11.Algorithms.ZKeyBuilder(this.graphicsDevice);
            sortShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SeldaVik.Graphics.Direct3D11.Algorithms.SortShaders>(SeldaVik.Core.Graphics.SchaderCollectionStorage.Default);

        }

        /// <summary>
        /// The graphics device was passed in, so it is only used here and not disposed.
        /// </summary>
        public void Dispose()
        {
            Core.Utilities.SafeDispose(ref keyBuilder);
            graphicsDevice.ShaderCollectionFactory.Release(vs);
            graphicsDevice.ShaderCollectionFactory.Release(sortShaders);
            Core.Utilities.SafeDispose(ref shaderSelector);
            Core.Utilities.SafeDispose(ref cbuffer);
            Core.Utilities.SafeDispose(ref sorter);
        }

        /// <summary>
        /// Only stores references and settings; no GPU work happens until Attach. It returns this
        /// instance, which serves as the sprite source itself.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.layers.bufferspritesource", "BufferSource", "Direct3D11", SubCategory = "Sprites", Author ="daldetro", Help = "")]
        [Operator(false)]
        public ISpriteSource This(
                                    StructuredBufferReadView positionBuffer,
                                    StructuredBufferReadView colorBuffer,
                                    StructuredBufferReadView sizeBuffer,
                                    StructuredBufferReadView textureIndexBuffer,
                                    StructuredBufferReadView idLookupBuffer,
                                    SpriteSortMode sortMode = SpriteSortMode.NoSorting,
                                    bool useCustomSpriteCount = false,
                                    int customSpriteCount = 0,
                                    bool useModulo = false
                                    )
        {
            this.positionBuffer = positionBuffer;
            this.colorBufferView = colorBuffer;
            this.sizeBufferView = sizeBuffer;

            this.textureSliceBufferView = textureIndexBuffer;
            this.idLookupBufferView = idLookupBuffer;

            this.useCustomSpriteCount = useCustomSpriteCount;
            this.customSpriteCount = customSpriteCount;
            this.useModulo = useModulo;
            this.sortMode = sortMode;
            return this;
        }

        public bool Enabled
        {
            get
            {
                // The other buffers are optional, so only the position buffer decides whether the
                // source can render.
                return positionBuffer != null;
            }
        }

        public void Attach(LayerRenderer.RenderLayerContext layerContext, SpriteSinkFlags sinkFlags)
        {

            bool hasTexture = sinkFlags.HasFlag(SpriteSinkFlags.SpriteTexture);
            bool hasTextureArray = sinkFlags.HasFlag(SpriteSinkFlags.SpriteTextureArray);
            bool useAlphaClip = sinkFlags.HasFlag(SpriteSinkFlags.AlphaClip);
            bool usePrefShading = sinkFlags.HasFlag(SpriteSinkFlags.EnableShading);

            // Without a position buffer Attach binds nothing and sets no pipeline state.
            if (positionBuffer != null)
            {
                if (sortMode != SpriteSortMode.NoSorting)
                {
                    if (sorter != null)
                    {
                        // The sorter's buffers are sized for a fixed count, so a count change
                        // forces a new one: a sorter built for 1000 sprites is disposed when 1500
                        // arrive.
                        if (sorter.SortedIndexBuffer.ElementCount != positionBuffer.ElementCount)
                        {
                            sorter.Dispose();
                            sorter = null;
                        }
                    }
                    if (sorter == null)
                    {                    
                        sorter = new SeldaVik.Graphics.Direct3D11.Algorithms.SortKeyValuePair(graphicsDevice, sortShaders, positionBuffer.ElementCount);
                    }

                    // Writes one depth key per sprite from the camera view matrix into the
                    // sorter's key buffer. Both this call and Sort receive only whether the mode
                    // is FrontToBack, so every other sorting mode is handled as the opposite
                    // direction.
                    keyBuilder.BuildTable(
                        layerContext.GraphicsContext,
                        positionBuffer, 
                        layerContext.Camera.ViewMatrix,
                        sorter.WriteKeyBuffer, positionBuffer.ElementCount,
                        sortMode == SpriteSortMode.FrontToBack);

                    sorter.Sort(
                        layerContext.GraphicsContext,
                        positionBuffer.ElementCount,sortMode == SpriteSortMode.FrontToBack);
                }

                // Alpha clipping applies only with a single texture, while texture coordinates are
                // generated for either a texture or a texture array.
                SpriteRendererOptions options = new SpriteRendererOptions()
                {
                    AlphaClip = hasTexture && useAlphaClip,
                    GenerateTexCoord = hasTexture || hasTextureArray,
                    PreferShading = usePrefShading,
                    SourceProvidesSize = false,
                    RenderToGBuffers = layerContext.RenderPhase == Core.Graphics.RenderPhaseType.GBuffer,
                    EnabledScreenSpaceSizeMap = sinkFlags.HasFlag(SpriteSinkFlags.ScreenSpaceSizeEnabled),
                    EnableScreenSpaceColorMap = sinkFlags.HasFlag(SpriteSinkFlags.ScreenSpaceColorEnabled),
                    SourceProvidesTextureIndex = hasTextureArray,
                    EnableFog = sinkFlags.HasFlag(SpriteSinkFlags.EnableFog),
                };


                var l = layerContext.GraphicsContext;

                // Binds no vertex buffer; each point is one sprite, and the vertex shader reads
                // its data from the bound structured buffers.
                l.AttachNullLayout(PrimitiveTopology.PointList);
                l.ResourceBindings.AttachBufferReadView(positionBuffer, 0, ResourceBindingStageFlags.Vertex);
                l.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Vertex);

                // With 1000 positions, 10 colors and no size or slice buffer, the vertex shader
                // receives (1000, 10, 1, 1).
                l.WriteConstantBuffer(cbuffer, new Int4(
                    positionBuffer.ElementCount,
                    colorBufferView == null ? 1 : colorBufferView.ElementCount,
                    sizeBufferView==null ? 1 : sizeBufferView.ElementCount,
                    textureSliceBufferView == null?1: textureSliceBufferView.ElementCount)
                    );

                if (colorBufferView != null)
                {
                    // The initializer leaves SourceProvidesColor at its default, so it becomes
                    // true only here.
                    options.SourceProvidesColor = true;
                    l.ResourceBindings.AttachBufferReadView(colorBufferView, 1, ResourceBindingStageFlags.Vertex);
                }
                if (textureSliceBufferView != null)
                {
                    l.ResourceBindings.AttachBufferReadView(textureSliceBufferView, 3, ResourceBindingStageFlags.Vertex);
                }
                if (sizeBufferView != null)
                {
                    options.SourceProvidesSize = true;
                    l.ResourceBindings.AttachBufferReadView(sizeBufferView, 2, ResourceBindingStageFlags.Vertex);
                }

                bool useIdLookup = false;

                // Sorting takes precedence: the sorted index buffer fills slot 4, and any supplied
                // id-lookup buffer is ignored for that frame.
                if(sortMode!=SpriteSortMode.NoSorting)
                {
                    useIdLookup = true;                
                    l.ResourceBindings.AttachBufferReadView(sorter.SortedIndexBuffer, 4, ResourceBindingStageFlags.Vertex);
                }
                else
                {
                    if (idLookupBufferView != null)
                    {
                        l.ResourceBindings.AttachBufferReadView(idLookupBufferView, 4, ResourceBindingStageFlags.Vertex);
                    }
                    useIdLookup = idLookupBufferView != null;
                }

                // A texture array takes its slice from the slice buffer when one is set and from
                // the vertex id otherwise; without a texture array no slice is used.
                var sliceMode = SpriteShadersVS_BufferSource.SliceMode.None;
                if (hasTextureArray)
                {
                    if (textureSliceBufferView != null)
                    {
                        sliceMode = SpriteShadersVS_BufferSource.SliceMode.IdBuffer;
                    }
                    else
                    {
                        sliceMode = SpriteShadersVS_BufferSource.SliceMode.VertexId;
                    }
                }
                // The vertex shader variant is keyed by slice mode, modulo, color, size and id
                // lookup, with the third flag fixed to false.
                var VertexShader = vs.GetVertexShader(sliceMode, useModulo, false, options.SourceProvidesColor, options.SourceProvidesSize, useIdLookup);



                // The geometry and pixel shaders are chosen from the same options, which already
                // reflect which buffers the source provides.
                var GeometryShader = shaderSelector.GetGeometryShader(ref options);
                var PixelShader = shaderSelector.GetPixelShader(ref options);

                // set pipelinestate
                l.SetPipelineState(
                        PipelineState.VS_GS_PS(VertexShader, GeometryShader, PixelShader));

            }
        }

        public void Draw(LayerRenderer.RenderLayerContext layerContext)
        {
            // With a custom count of 500 and 1000 positions, 500 points are drawn. When the custom
            // count is off, a position buffer must be set or this line throws.
            int v = useCustomSpriteCount ? customSpriteCount : positionBuffer.ElementCount;

            layerContext.GraphicsContext.DrawPoints(v, 0);
            // Detaches the five vertex-stage read slots starting at 0 that Attach may have bound,
            // so they do not stay bound for later draws.
            layerContext.GraphicsContext.ResourceBindings.DetachResourceReadViews(0, 5, ResourceBindingStageFlags.Vertex);

        }
    }
}
