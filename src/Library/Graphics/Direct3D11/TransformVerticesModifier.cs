/*
 * Applies a matrix transform to vertex data as a graph node. The constructor creates a
 * TransformVertexShaders collection and one TransformVertices instance built on it. This stores
 * the enabled flag, parents and the transposed matrix on the instance and returns Apply. Apply
 * runs the instance, or only the parent modifiers when disabled. Dispose disposes the instance
 * before releasing the collection.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Runtime.Attributes;
using SharpDX;

namespace SeldaVik.Library.Graphics.Direct3D11
{

    [ServiceImporter]
    public class TransformVerticesModifier : IDisposable
    {

        private Direct3D11GraphicsDevice graphicsDevice;

        private TransformVertices modifierInstance;
        private TransformVertexShaders shaders;

        public TransformVerticesModifier(Direct3D11GraphicsDevice graphicsDevice) {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<TransformVertexShaders>(SchaderCollectionStorage.Default);

            modifierInstance = new TransformVertices(graphicsDevice, shaders);
        }

        [Metadata("flt.library.graphics.direct3d11.gpugeometry.transformvertices", "TransformVertices", "Direct3D11", SubCategory = "Modifiers", Author = "daldetro")]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Default(true)]   bool enabled,
            Matrix matrix,
            Spread<GeometryModifierDelegate> parentModifiers
            ) {

            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;
            // The instance receives the transpose, not the input. For example, identity stays
            // identity, while a translation held in M41..M43 arrives in M14, M24 and M34.
            modifierInstance.matrix = Matrix.Transpose(matrix);

            return Apply;

        }

        public void Apply(GeometryModifierContext modifierContext) {

            // When disabled, the transform is skipped and only the parent modifiers run.
            if (modifierInstance.Enabled == false) { modifierInstance.parentModifiers.ApplyAll(modifierContext); return; }

            modifierInstance.Apply(modifierContext);

        }

        public void Dispose() {
            // The instance is disposed first, and then the shader collection it was built with is
            // released.
            modifierInstance.Dispose();
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }

    }

}
