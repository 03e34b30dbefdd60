/*
 * Exposes an OffsetVertices GPU step as a graph node, driven by a structured buffer of offsets.
 * The constructor creates an OffsetVertexShaders collection and one OffsetVertices instance built
 * on it. This stores the enabled flag, parent modifiers and offset buffer view on the instance and
 * returns Apply as the delegate. Apply runs the instance, or only the parents when disabled.
 * Dispose disposes the instance and releases the collection.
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
    public class OffsetVerticesModifier : IDisposable
    {

        private Direct3D11GraphicsDevice graphicsDevice;

        private OffsetVertices modifierInstance;
        private OffsetVertexShaders shaders;

        public OffsetVerticesModifier(Direct3D11GraphicsDevice graphicsDevice) {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<OffsetVertexShaders>(SchaderCollectionStorage.Default);

            // The instance keeps the shader collection it was built with, so Dispose releases that
            // collection only after the instance is disposed.
            modifierInstance = new OffsetVertices(graphicsDevice, shaders);

        }

        [Metadata("flt.library.graphics.direct3d11.gpugeometry.offsetvertices", "OffsetVertices", "Direct3D11", SubCategory = "Modifiers", Author = "daldetro")]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Default(true)]   bool enabled,
            StructuredBufferReadView readView,
            Spread<GeometryModifierDelegate> parentModifiers
            ) {

            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;

            // The read view is stored as given and is used only when the delegate runs. Replacing
            // it here changes which offsets the next Apply uses.
            modifierInstance.OffsetBuffer = readView;            

            return Apply;

        }

        public void Apply(GeometryModifierContext modifierContext) {

            // When disabled, the offset pass is skipped and only the parent modifiers run.
            if (modifierInstance.Enabled==false) { modifierInstance.parentModifiers.ApplyAll(modifierContext); return; }

            modifierInstance.Apply(modifierContext);

        }

        public void Dispose() {

            // The instance is disposed through SafeDispose by reference before the shader
            // collection is released.
            SeldaVik.Core.Utilities.SafeDispose(ref modifierInstance);
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }

    }

}
