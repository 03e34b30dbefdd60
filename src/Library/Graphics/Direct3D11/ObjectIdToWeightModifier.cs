/*
 * Exposes an ObjectIdToWeight GPU step as a graph node. The constructor creates an
 * ObjectIdWeightShaders collection and one ObjectIdToWeight instance that uses it. This copies the
 * enabled flag, parents, amount, object-weight buffer view, slot and per-face flag onto the
 * instance and returns Apply. Apply runs that instance or only the parent modifiers. Dispose
 * disposes the instance, then releases the collection.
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
    public class ObjectIdToWeightModifier : IDisposable
    {

        private Direct3D11GraphicsDevice graphicsDevice;

        private ObjectIdToWeight modifierInstance;
        private ObjectIdWeightShaders shaders;

        public ObjectIdToWeightModifier(Direct3D11GraphicsDevice graphicsDevice) {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ObjectIdWeightShaders>(SchaderCollectionStorage.Default);

            modifierInstance = new ObjectIdToWeight(graphicsDevice, shaders);

        }

        [Metadata("flt.library.graphics.direct3d11.gpugeometry.objectidtoweight", "ObjectIdToWeight", "Direct3D11", SubCategory = "Modifiers", Author = "daldetro")]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Default(true)]   bool enabled,
            StructuredBufferReadView objectWeightView,
            int slot, bool perFace,
            [Default(1.0f)]   float amount,
            Spread<GeometryModifierDelegate> parentModifiers
            ) {

            // Every setting is stored on the single instance, so each This call replaces the
            // previous values and the delegate uses the newest ones.
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;
            modifierInstance.amount = amount;
            // The view is stored as given, with no null check here, and is read only when the
            // instance's Apply runs.
            modifierInstance.objectWeightBuffer = objectWeightView;
            // The slot and per-face flag are passed through unchanged; this wrapper applies no
            // range check to slot.
            modifierInstance.WeightSlot = slot;
            modifierInstance.PerFace = perFace;

            return Apply;

        }

        public void Apply(GeometryModifierContext modifierContext) {

            // When disabled, the weight buffer is not read and only the parent modifiers run.
            if (modifierInstance.Enabled == false) { modifierInstance.parentModifiers.ApplyAll(modifierContext); return; }

            modifierInstance.Apply(modifierContext);

        }

        public void Dispose() {
            // The instance is disposed before the shader collection it was created with is
            // released.
            modifierInstance.Dispose();
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }

    }

}
