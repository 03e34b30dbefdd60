/*
 * Exposes a GPU step that maps geometry onto a sphere as a graph node. It reuses
 * TransformVertexShaders, the same collection type the transform-vertices node uses. This writes
 * the enabled flag, parent modifiers and radius onto one LatLongToSphere instance and returns
 * Apply as the delegate. Apply runs that instance or only the parents. Dispose tears down the
 * instance and then releases the shader collection.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{

    [ServiceImporter]
    public class LatLongToShereModifier : IDisposable
    {

        private Direct3D11GraphicsDevice graphicsDevice;

        private LatLongToSphere modifierInstance;
        private TransformVertexShaders shaders;

        public LatLongToShereModifier(Direct3D11GraphicsDevice graphicsDevice) {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<TransformVertexShaders>(SchaderCollectionStorage.Default);

            // The instance keeps a reference to the shader collection, so the collection stays
            // held until Dispose.
            modifierInstance = new LatLongToSphere(graphicsDevice, shaders);
        }

        [Metadata("flt.library.graphics.direct3d11.gpugeometry.latlongtosphere", "LatLongToSphere", "Direct3D11", SubCategory = "Modifiers", Author = "daldetro")]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Default(true)] bool enabled,
            [Default(1.0f)] float radius,
            Spread<GeometryModifierDelegate> parentModifiers
        ) {

            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;
            // The radius defaults to 1.0. It is stored on the instance and takes effect when the
            // returned delegate runs.
            modifierInstance.radius = radius;

            return Apply;
        }

        public void Apply(GeometryModifierContext modifierContext) {

            // A disabled node skips the instance but still runs its parent modifiers.
            if (modifierInstance.Enabled == false) { modifierInstance.parentModifiers.ApplyAll(modifierContext); return; }

            modifierInstance.Apply(modifierContext);

        }

        public void Dispose() {
            // The instance is disposed first, while the shader collection it was built with is
            // still held; the collection is released afterwards.
            modifierInstance.Dispose();
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }

    }

}
