/*
 * Exposes a planar UV projection as a graph node. The constructor creates a PlanarProjectUVShaders
 * collection and one ProjectUVPlanar instance that uses it. This copies the enabled flag, parent
 * modifiers, the two 2D bounds and the projection axis onto the instance and returns Apply. Apply
 * then runs the projection, or only the parent modifiers when disabled. Dispose disposes the
 * instance and then releases its shader collection.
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
    public class ProjectUVPlanarModifier : IDisposable
    {

        private Direct3D11GraphicsDevice graphicsDevice;

        private ProjectUVPlanar modifierInstance;
        private PlanarProjectUVShaders shaders;

        public ProjectUVPlanarModifier(Direct3D11GraphicsDevice graphicsDevice) {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<PlanarProjectUVShaders>(SchaderCollectionStorage.Default);

            modifierInstance = new ProjectUVPlanar(graphicsDevice, shaders);

        }

        [Metadata("flt.library.graphics.direct3d11.gpugeometry.projectuvplanar", "ProjectUVPlanar", "Direct3D11", SubCategory = "Modifiers", Author = "daldetro")]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Default(true)]   bool enabled,
            Vector2 minBounds,
            Vector2 maxBounds,
            PlaneAxis axis,
            Spread<GeometryModifierDelegate> parentModifiers
            ) {

            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;
            // The bounds are copied as given; this wrapper does not check that minBounds is below
            // maxBounds.
            modifierInstance.minBounds = minBounds;
            modifierInstance.maxBounds = maxBounds;
            // The axis is stored together with the bounds, so the projection the next Apply uses
            // depends on all three values from the latest This call.
            modifierInstance.Axis = axis;

            return Apply;
        }

        public void Apply(GeometryModifierContext modifierContext) {

            // When disabled, existing UVs are left untouched and only the parent modifiers are applied.
            if (modifierInstance.Enabled == false) {
                modifierInstance.parentModifiers.ApplyAll(modifierContext);
                return;
            }

            modifierInstance.Apply(modifierContext);

        }

        public void Dispose() {
            // The instance is disposed before the collection it was built with is released.
            modifierInstance.Dispose();
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }

    }

}
