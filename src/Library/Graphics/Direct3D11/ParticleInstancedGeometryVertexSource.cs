/*
 * Supplies a Direct3D 11 vertex source that draws one geometry many times. Each instance takes its
 * position, and optionally its color and size, from particle buffers. Self stores the geometry,
 * particle reader, world matrix and instance count. CheckPixelMaterialOptions matches this
 * source's vertex features against the pixel material and fills the options field. Prepare reads
 * those options to pick the vertex fetch shader and binding context, binds the particle buffers
 * they call for, and issues the instanced draw. Clean unbinds the vertex-stage slots afterwards,
 * and Prepare relies on options as CheckPixelMaterialOptions last set it.
 */
using SeldaVik.Core;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics.RenderPipeline;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Graph;
using SharpDX;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    [ComVisible(false)]
    public class ParticleInstancedGeometryVertexSource : IDirect3D11VertexSource
    {
        /// <summary>
        /// Device whose shader collection factory both creates the vertex fetch shaders and takes
        /// them back in Dispose.
        /// </summary>
        Direct3D11GraphicsDevice graphicsDevice;
        InstancedGeometryVertexFetchShaders vertexFetchShaders;

        Geometry geometry;
        ParticleReader particleReader;
        Matrix worldTransform;
        int instanceCount;
        /// <summary>
        /// Written by CheckPixelMaterialOptions and read by Prepare to choose the binding context,
        /// the vertex fetcher and which particle attributes to bind.
        /// </summary>
        GeometryRendererOptions options;

        public ParticleInstancedGeometryVertexSource(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;
            // The shader collection is acquired once per instance and has to be returned to the
            // same factory, which Dispose does.
            vertexFetchShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<InstancedGeometryVertexFetchShaders>(SchaderCollectionStorage.Default);
        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(vertexFetchShaders);
        }

        [Metadata("flt.library.graphics.direct3d11.vertexsources.particlegeometry", "InstancedParticles", "Direct3D11", SubCategory = "VertexSource", Author = "daldetro", Help = "")]
        [Runtime.Attributes.Operator(false)]
        public IDirect3D11VertexSource Self(Geometry geometry, ParticleReader particleReader, Matrix worldTransform, int instanceCount)
        {
            // Nothing is validated here; the stored values are only used later, when
            // CheckPixelMaterialOptions queries particleReader and Prepare draws.
            this.geometry = geometry;
            this.particleReader = particleReader;
            this.worldTransform = worldTransform;
            this.instanceCount = instanceCount;
            return this;
        }

        public void Prepare(RenderLayerContext layerContext, PixelShaderResource pixelShader)
        {
            Direct3D11GraphicsContext graphicsContext = layerContext.GraphicsContext;
            GeometryBindingContext vertexContext = vertexFetchShaders.GetBindingContext(options);

            // If the geometry can't be attached with this binding context, nothing is bound and no
            // draw is issued.
            if (graphicsContext.TryAttachGeometry(geometry, vertexContext))
            {
                var vertexShader = vertexFetchShaders.GetVertexfetcher(options);
                graphicsContext.SetPipelineState(PipelineState.VSPS(vertexShader, pixelShader));

                layerContext.SetWorldMatrix(graphicsContext, ref worldTransform);

                // Position, color and size use vertex-stage slots 0, 1 and 2; Clean detaches
                // exactly these three slots, so adding a slot means widening that call as well.
                layerContext.GraphicsContext.ResourceBindings.AttachBufferReadView(particleReader.GetReadView(ParticleAttribute.Position), 0, ResourceBindingStageFlags.Vertex);
                if (options.SourceProvidesColor == true)
                {
                    layerContext.GraphicsContext.ResourceBindings.AttachBufferReadView(particleReader.GetReadView(ParticleAttribute.Color), 1, ResourceBindingStageFlags.Vertex);
                }
                if (options.SourceProvidesSize == true)
                {
                    layerContext.GraphicsContext.ResourceBindings.AttachBufferReadView(particleReader.GetReadView(ParticleAttribute.Size), 2, ResourceBindingStageFlags.Vertex);
                }

                // One instance per count: an instance count of 500 draws the geometry 500 times in
                // a single call.
                int c = this.instanceCount;
                geometry.DrawInstanced(graphicsContext, c);
            }
        }

        public void Clean(RenderLayerContext layerContext)
        {
            // Detaches all three slots, starting at 0, even when color or size were never bound.
            layerContext.GraphicsContext.ResourceBindings.DetachResourceReadViews(0, 3, ResourceBindingStageFlags.Vertex);
        }

        public bool CheckPixelMaterialOptions(ref PixelMaterialOptions pixelMaterialOptions, out VertexSourceResult result)
        {
            // Normals and world position are required from this source, the rest are optional;
            // TryMatchPipeline reports in result which optional features end up enabled.
            VertexSourceOptions sourceOptions = new VertexSourceOptions();
            sourceOptions.NormalVector = FeatureRequirement.Required;
            sourceOptions.TangentSpace = FeatureRequirement.Optional;
            sourceOptions.TextureCoordinates = FeatureRequirement.Optional;
            sourceOptions.VertexColor = FeatureRequirement.Optional;
            sourceOptions.WorldPosition = FeatureRequirement.Required;
            sourceOptions.ObjectId = FeatureRequirement.Optional;

            bool status = RenderPipelineUtilities.TryMatchPipeline(ref sourceOptions, ref pixelMaterialOptions, out result);

            // options is updated whether or not matching succeeded; the match status is returned
            // as it came back.
            options.DepthOnlyRendering = false;
            options.TexturingEnabled = result.TextureCoordinates;
            options.NormalMappingEnabled = result.TangentSpace;
            options.ShadingModel = pixelMaterialOptions.ShadingModel;
            options.TesselationEnabled = false;
            // Color and size binding follow what the particle reader holds, not what the material
            // asks for.
            options.SourceProvidesColor = this.particleReader.HasAttribute(ParticleAttribute.Color);
            options.SourceProvidesSize = this.particleReader.HasAttribute(ParticleAttribute.Size);
            // Any nonzero object id on the material turns object id output on.
            options.ObjectIdEnabled = pixelMaterialOptions.ObjectId != 0;

            return status;
        }
    }
}
