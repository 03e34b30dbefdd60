/*
 * Builds a quad-primitive GPU geometry from a QuadGeometry, runs modifiers on the quad data,
 * triangulates it, and returns the geometry with its index and generation read views. The store
 * and its modifier context persist between calls and are recreated together when any sizing or
 * channel parameter differs from the stored description. The enabled and enableIfNull flags choose
 * between rebuilding and reusing the last result.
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
    public class AppyQuadModifiers : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private GpuGeometryDataStore geometry;
        private BaseShaders baseShaders;
        private GeometryModifierContext modifierContext;

        public AppyQuadModifiers(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }

            this.graphicsDevice = graphicsDevice;

            // The base shader collection is acquired once and shared by each store this instance
            // creates; Dispose releases it.
            this.baseShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<BaseShaders>(
                SchaderCollectionStorage.Default);
        }


        [Metadata("flt.library.graphics.direct3d11.gpugeometry.applyquadmodifiers", "ApplyModifiers", "Direct3D11", SubCategory = "Geometry.Quad", Author = "daldetro", Help = "")]
        [Operator(false)]
        [Order(-1)]
        public Geometry This(

            QuadGeometry sourceGeometry,
            out RawBufferReadView quadIndexBuffer,
            out RawBufferReadView quadGenerationBuffer,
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
            // Only a null source leaves early here. A call with no store and both flags false
            // still enters this block, builds nothing, and returns nulls through the guarded
            // assignments below.
            if (sourceGeometry != null)
            {
                // This is true only before the first store exists, so enableIfNull forces one
                // build even while enabled is false. After that, a disabled call reuses the last
                // output.
                bool UpdateMemory = this.geometry == null && enableIfNull;
                if (enabled || UpdateMemory)
                {
                    if (this.geometry != null)
                    {
                        GpuGeometryDescription description = this.geometry.Description;
                        // A change in any of these seven settings disposes the store and the
                        // context as a pair, because the context was made for that store.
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
                            this.graphicsDevice, description, baseShaders, GpuGeometryPrimitiveKind.Quad);   //Quad
                        this.modifierContext = new GeometryModifierContext(
                            this.graphicsDevice, this.geometry, this.graphicsDevice.GraphicsContext);
                    }

                    // The order matters: the quads are loaded, the modifiers run on quad data, and
                    // only then is the result triangulated.
                    this.geometry.InitializeQuad(this.graphicsDevice.GraphicsContext, sourceGeometry);
                    modifiers.ApplyAll(this.modifierContext);
                    this.geometry.Triangulate(this.graphicsDevice.GraphicsContext);
                }

                // Get the quad index buffer
                quadIndexBuffer = this.geometry != null ? this.geometry.ReadIndexBufferView : null;
                // The store can still be null here when no build was allowed, so each output is
                // guarded.
                quadGenerationBuffer = this.geometry != null ? this.geometry.ReadGenerationBufferView : null;

                return this.geometry != null ? this.geometry.Geometry : null;
            }

            // Without a source geometry, both views and the result are null.
            quadIndexBuffer = null;
            quadGenerationBuffer = null;
            return null;
        }


        /// <summary>
        /// Releases the store, its context, and the shader collection taken in the constructor.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDispose(ref this.geometry);
            Utilities.SafeDispose(ref this.modifierContext);
            this.graphicsDevice.ShaderCollectionFactory.Release(this.baseShaders);
        }
    }
}
