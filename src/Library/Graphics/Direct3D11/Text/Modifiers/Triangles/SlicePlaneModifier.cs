/*
 * Builds a triangle modifier that slices geometry against a plane, using a compute shader
 * collection, a dynamic constant buffer and a FaceModifierWithParents. This stores the plane and
 * an inversion sign in a settings struct and returns a delegate to the private Apply. Apply
 * uploads that struct, binds it to compute slot 0, and then lets the face modifier run the
 * collection's CS shader.
 */
using System;
using System.Runtime.InteropServices;

using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D11;


namespace SeldaVik.Library.Graphics.Direct3D11.Text.Modifiers.Triangles
{
    [ServiceImporter, ComVisible(false)]
    public class SlicePlaneModifier
        : IDisposable
    {
        readonly Direct3D11GraphicsDevice graphicsDevice;
        FaceModifierWithParents modifierInstance;
        SlicePlaneShaders shaders;
        DynamicConstantBuffer cbSettings;

        settings setting;

        /// <summary>
        /// Written to the GPU as-is, so field order and types define the constant buffer layout;
        /// the two generation increments are never assigned in this class and stay zero.
        /// </summary>
        struct settings
        {
            public Plane planeEquation;
            public float SignMultiply;
            public int GenerationIncrementPositive;
            public int GenerationIncrementNegative;
        }

        public SlicePlaneModifier(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SlicePlaneShaders>(Core.Graphics.SchaderCollectionStorage.Default);
            // Sized from the settings struct, so changing the struct changes the buffer.
            this.cbSettings = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<settings>();
            modifierInstance = new FaceModifierWithParents(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.gpugeometry.spiceplane", "SlicePlane", "Direct3D11",
            SubCategory = "Modifiers.Triangles", Author = "daldetro", Help = "")]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Title]string title,
            [Default(true)]bool enabled,
            [Default(0f)] Plane plane,
            bool Invert,
            Spread<GeometryModifierDelegate> parentModifiers)
        {
            modifierInstance.Title = title;
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;

            setting.planeEquation = plane;
            // Invert set to true gives -1 and false gives 1; the plane itself is stored unchanged.
            setting.SignMultiply = Invert ? -1f : 1f;

            return new GeometryModifierDelegate(Apply);
        }

        void Apply(GeometryModifierContext modifierContext)
        {
            // The upload comes before binding and dispatch so that the shader reads the values
            // from the most recent This call.
            modifierContext.GraphicsContext.WriteConstantBuffer(cbSettings, ref setting);

            modifierContext.GraphicsContext.ResourceBindings.AttachConstantBuffer(cbSettings, 0, ResourceBindingStageFlags.Compute);

            modifierInstance.Apply(modifierContext, shaders.CS());
        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            Core.Utilities.SafeDispose(ref cbSettings);
        }
    }


}
