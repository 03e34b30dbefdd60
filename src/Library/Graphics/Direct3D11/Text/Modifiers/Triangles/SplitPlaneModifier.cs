/*
 * Builds a compute-shader triangle modifier that splits faces by a plane and gives each side a
 * generation increment. This fills a settings struct with the plane, an inversion sign and the
 * pass and fail increments, and it records whether generations reset. Apply uploads the struct
 * into a dynamic constant buffer, binds it at compute slot 0, and hands the
 * FaceModifierWithParents the shader variant that the reset flag selects.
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
    public class SplitPlaneModifier
        : IDisposable
    {
        readonly Direct3D11GraphicsDevice graphicsDevice;
        FaceModifierWithParents modifierInstance;
        SplitPlaneShaders shaders;
        DynamicConstantBuffer cbSettings;


        settings setting;
        /// <summary>
        /// Chooses the CS shader variant at Apply time instead of being sent through the constant
        /// buffer.
        /// </summary>
        bool resetGeneration;

        /// <summary>
        /// Uploaded verbatim, so its field order fixes the buffer layout the shader reads.
        /// </summary>
        struct settings
        {
            public Plane planeEquation;
            public float SignMultiply;
            public int GenerationIncrementPositive;
            public int GenerationIncrementNegative;
        }

        public SplitPlaneModifier(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SplitPlaneShaders>(Core.Graphics.SchaderCollectionStorage.Default);
            this.cbSettings = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<settings>();

            modifierInstance = new FaceModifierWithParents(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.gpugeometry.splitplane", "SplitPlane", "Direct3D11",
            SubCategory = "Modifiers.Triangles", Author = "daldetro", Help = "")]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Title]string title,
            [Default(true)]bool enabled,
            [Default(0f)] Plane plane,
            bool Invert,
            bool ResetGeneration,
            int GenerationPass,
            [Default(1)] int GenerationFail,
            Spread<GeometryModifierDelegate> parentModifiers)
        {
            modifierInstance.Title = title;
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;

            setting.planeEquation = plane;
            setting.SignMultiply = Invert ? -1f : 1f;
            // With the defaults, the positive increment is 0 and the negative one is 1; both go to
            // the shader unchanged.
            setting.GenerationIncrementPositive = GenerationPass;
            setting.GenerationIncrementNegative = GenerationFail;
            this.resetGeneration = ResetGeneration;

            return new GeometryModifierDelegate(Apply);
        }

        void Apply(GeometryModifierContext modifierContext)
        {
            // Written before the bind and dispatch so the shader sees the values from the last
            // This call, which can differ from those in place when the delegate was created.
            modifierContext.GraphicsContext.WriteConstantBuffer(cbSettings, ref setting);

            modifierContext.GraphicsContext.ResourceBindings.AttachConstantBuffer(cbSettings, 0, ResourceBindingStageFlags.Compute);

            // The flag passed here selects which compute shader the face modifier runs.
            modifierInstance.Apply(modifierContext, shaders.CS(resetGeneration));
        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            Core.Utilities.SafeDispose(ref cbSettings);
        }
    }


}
