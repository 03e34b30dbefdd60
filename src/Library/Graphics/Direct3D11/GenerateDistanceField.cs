/*
 * Builds a distance-field volume from a Geometry incrementally on the GPU. One
 * DistanceFieldGenerator is kept between calls and is replaced when the geometry, volume size or
 * id export setting changes, or on reset. When apply is set, each call enqueues one Step with
 * facePerBatch as a render command. The processed and total outputs report progress in faces.
 * Shaders come from the device's shader collection factory once and are released in Dispose
 * together with the generator.
 */
using System;


using SeldaVik.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;

using SeldaVik.Core.Attributes;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class GenerateDistanceField : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private DistanceFieldGenerator generator;
        private DistanceFieldGeneratorShaders shaders;

        public GenerateDistanceField(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) { throw new ArgumentNullException("graphicsDevice"); }

            this.graphicsDevice = graphicsDevice;

            // Obtained once and shared by every generator this node creates, so rebuilding the
            // generator does not reload shaders.
            this.shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<DistanceFieldGeneratorShaders>(Core.Graphics.SchaderCollectionStorage.Default);
            
        }
        [Metadata("flt.library.graphics.direct3d11.generators.distanclefieldgenerator", "GenerateDistanceField", "Direct3D11", SubCategory = "Geometry", Author = "daldetro", Help = "")]
        [Operator(false)]
        public Texture3dReadView Apply(out Texture3dReadView idVolume, out int processed, out  int total,
                                                   Geometry geometry,
                                                   SharpDX.Matrix transform,
                                                   bool enableId = false,
                                                   float bias = 0.0f,
                                                   int width = 64,
                                                   int height = 64,
                                                   int depth = 64,
                                                   bool flatNormals = false,
                                                   bool flipNormals = false,
                                                   int facePerBatch = 1000,
                                                   [BoolBehaviour(BoolBehaviour.Bang)]bool reset = false,
                                                   bool apply = true)
        {
            if (this.generator != null)
            {
                // Any of these differences invalidates the existing volume. Because reset is a
                // bang input, a single true call is enough to force a new generator.
                if ((this.generator.geometry != geometry) ||
                    (this.generator.DistanceFieldView.Size.X != width) ||
                    (this.generator.DistanceFieldView.Size.Y != height) ||
                    (this.generator.DistanceFieldView.Size.Z != depth) ||
                    (this.generator.exportObjectId != enableId) || reset
                   )
                {
                    Core.Utilities.SafeDispose(ref this.generator);
                }
            }
            // A null geometry never gets a generator, and a previous generator was already
            // disposed above because the geometry differed. So null geometry gives null volumes
            // and -1 progress.
            if ((this.generator == null) && (geometry != null))
            {
                this.generator = new DistanceFieldGenerator(this.graphicsDevice,this.shaders, geometry, new SharpDX.Int3(width, height, depth),enableId);
            }

            if (this.generator != null)
            {
                // The bias is set on every call, even without a rebuild, so it can change partway
                // through a build.
                this.generator.Bias = bias;
            }

            if (apply && this.generator != null && geometry != null)
            {
                
                // The work is deferred to the command encoder. The lambda reads the generator
                // field when it executes, and it captures the transform, batch size and normal
                // flags from this call.
                this.graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Build distance field", (ctx) =>
                {
                    // Attach comes before Step and Detach comes after, bracketing the batch on the
                    // same context.
                    this.generator.Attach(ctx);
                    this.generator.Step(ctx,transform,facePerBatch,flatNormals,flipNormals);
                    this.generator.Detach(ctx, false);
                });

            }
            // The progress is read when Apply returns, so the step just enqueued may not be
            // counted yet.
            processed = (this.generator != null) ? this.generator.CurrentFaceIndex : -1;
            // total is the triangle count: 3000 indices give 3000 / 3 = 1000 faces, which is a
            // single Step at the default facePerBatch of 1000. Both values are -1 when there is no
            // generator.
            total = (this.generator != null) ? this.generator.geometry.IndexBufferView.Value.IndicesView.IndexCount / 3 : -1;
            
            idVolume = (this.generator != null) ? this.generator.IdFieldView : null;
            return (this.generator != null) ? this.generator.DistanceFieldView : null;
        }

        public void Dispose()
        {
            // The generator is disposed before its shaders are released back to the factory.
            Core.Utilities.SafeDispose(ref this.generator);
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
        }
    }
}
