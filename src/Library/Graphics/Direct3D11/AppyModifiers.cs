/*
 * Builds a GPU copy of a triangle geometry, runs a spread of geometry modifiers on it, and hands
 * out the result with its index, generation and weight read views and its two dispatchers. One
 * GpuGeometryDataStore and its GeometryModifierContext are kept across calls and rebuilt together
 * only when a sizing or channel parameter changes. The enabled and enableIfNull flags decide
 * whether a call recomputes, reuses the last result, or returns nulls. Dispose frees the store and
 * context and releases the shader collection taken in the constructor.
 */
#region usings
using System;

using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;

using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Graphics.Direct3D11.GpuGeometry.Shaders;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;
using SeldaVik.Core;

#endregion usings
#pragma warning disable 1591

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class AppyModifiers : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private GpuGeometryDataStore geometry;
        private BaseShaders baseShaders;
        private GeometryModifierContext modifierContext;
        /// <summary>
        /// These output spreads are reused. Each call resizes them to the store's channel counts
        /// and returns these same instances, so a reference a caller holds shows new contents after
        /// the next call.
        /// </summary>
        private Spread<RawBufferReadView> vertexWeights = new Spread<RawBufferReadView>();
        private Spread<RawBufferReadView> faceWeights = new Spread<RawBufferReadView>();

        public AppyModifiers(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }

            this.graphicsDevice = graphicsDevice;

            // The base shader collection is acquired once here and passed to every store created
            // later; Dispose releases it.
            this.baseShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<BaseShaders>(
                SchaderCollectionStorage.Default);
        }


        [Metadata("flt.library.graphics.direct3d11.gpugeometry.applymodifiers", "ApplyModifiers", "Direct3D11", SubCategory = "Geometry", Author = "daldetro", Help = "")]
        [Operator(false)]
        [Order(-1)]
        public Geometry This(

            out RawBufferReadView indexBufferView,
            out RawBufferReadView generationBufferView,
            out Spread<RawBufferReadView> vertexWeightsView,
            out Spread<RawBufferReadView> faceWeightsView,
            out Dispatcher vertexDispatcher,
            out Dispatcher indexDispatcher,


            Geometry sourceGeometry,
            Spread<GeometryModifierDelegate> modifiers,
            int maxVertexCount = 1 << 16,    //64K default
            int maxIndexCount = 1 << 16,     //64K default
            int vertexWeightChannelCount = 0,
            int faceWeightChannelCount = 0,
            bool enableTexCoord = false,
            bool enableTangents = false,
            bool enableObjectId = false,
            bool enabled = true,
            bool enableIfNull = true
            )

        {
            // Work goes on only when there is a source geometry and either an earlier store exists
            // or a flag allows building one. With enabled false, enableIfNull false and no store
            // yet, control falls through to the null outputs below.
            if (sourceGeometry != null && (this.geometry != null || enabled || enableIfNull))
            {
                // This is true only before the first store exists, which lets enableIfNull build
                // it once even while enabled is false. Trace with enabled false and enableIfNull
                // true: the first call builds the store and runs the modifiers, and later calls
                // find a store, skip this block and return the last result unchanged.
                bool UpdateMemory = this.geometry == null && enableIfNull;
                if (enabled || UpdateMemory)
                {
                    if (this.geometry != null)
                    {
                        GpuGeometryDescription description = this.geometry.Description;
                        // A change in any of these seven settings disposes the store and the
                        // context together, since the context was built on that store. EnableColor
                        // is always false and is not compared.
                        if (description.MaxIndexCount != maxIndexCount ||
                            description.MaxVertexCount != maxVertexCount ||
                            description.FaceWeightChannelCount != faceWeightChannelCount ||
                            description.VertexWeightChannelCount != vertexWeightChannelCount ||
                            description.EnableTexCoord != enableTexCoord ||
                            description.EnableObjectId != enableObjectId ||
                            description.EnableTangentFrame != enableTangents)
                        {
                            Utilities.SafeDispose(ref this.geometry);
                            Utilities.SafeDispose(ref this.modifierContext);
                        }
                    }
                    if (this.geometry == null)
                    {
                        GpuGeometryDescription description = new GpuGeometryDescription()
                        {
                            MaxIndexCount = maxIndexCount,
                            MaxVertexCount = maxVertexCount,
                            EnableColor = false,
                            EnableTexCoord = enableTexCoord,
                            EnableObjectId = enableObjectId,
                            EnableTangentFrame = enableTangents,
                            VertexWeightChannelCount = vertexWeightChannelCount,
                            FaceWeightChannelCount = faceWeightChannelCount
                        };

                        this.geometry = new GpuGeometryDataStore(
                            this.graphicsDevice, description, baseShaders, GpuGeometryPrimitiveKind.Triangle);
                        this.modifierContext = new GeometryModifierContext(
                            this.graphicsDevice, this.geometry, this.graphicsDevice.GraphicsContext);
                    }

                    // The order matters: the source is copied into the store first, and only then
                    // does each modifier run on that data through the shared context.
                    this.geometry.Initialize(this.graphicsDevice.GraphicsContext, sourceGeometry);
                    modifiers.ApplyAll(this.modifierContext);
                }


                generationBufferView = this.geometry.ReadGenerationBufferView;


                // Get the triangle index buffer
                indexBufferView = this.geometry.ReadIndexBufferView;

                // Feed the weights channels
                this.vertexWeights.SliceCount = this.geometry.Description.VertexWeightChannelCount;
                for (int id = 0; id < this.geometry.Description.VertexWeightChannelCount; id++)
                {
                    this.vertexWeights[id] = this.geometry.GetVertexWeightBuffer(id).ReadView;
                }

                // Face channels are counted from the store's IndexWeightChannelCount, while vertex
                // channels are counted from its Description.
                this.faceWeights.SliceCount = this.geometry.IndexWeightChannelCount;
                for (int id = 0; id < this.geometry.IndexWeightChannelCount; id++)
                {
                    this.faceWeights[id] = this.geometry.GetIndexWeightReadView(id);
                }

                vertexWeightsView = this.vertexWeights;
                faceWeightsView = this.faceWeights;

                vertexDispatcher = this.geometry.vertexDispatcher;
                indexDispatcher = this.geometry.indexDispatcher;

                return this.geometry.Geometry;
            }

            // When nothing was built or reported, the views and dispatchers are null and the
            // reused weight spreads are emptied rather than replaced.
            indexBufferView = null;
            generationBufferView = null;
            this.vertexWeights.SliceCount = 0;
            this.faceWeights.SliceCount = 0;
            vertexWeightsView = this.vertexWeights;
            faceWeightsView = this.faceWeights;

            vertexDispatcher = null;
            indexDispatcher = null;

            return null;
        }


        /// <summary>
        /// Releases what this instance created: the store, its context, and the shader collection
        /// acquired in the constructor.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDispose(ref this.geometry);
            Utilities.SafeDispose(ref this.modifierContext);
            this.graphicsDevice.ShaderCollectionFactory.Release(this.baseShaders);
        }
    }
}
