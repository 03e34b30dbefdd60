/*
 * Builds an unfold modifier for triangles on top of a FaceModifierHostWithParents that uses the
 * UnfoldTriangles.fx host shader, and adds its own dynamic constant buffer. Function inputs reach
 * the host through write-only data-sink properties. This sets the host's title, enable state,
 * parents and generation settings, and spreads three Vector3 inputs and three flags into a flat
 * Settings struct. AttachExtraSettings is registered on the host as its additional task; when the
 * host invokes it, it uploads that struct and binds it at compute slot 0.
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
    public class TriangleUnfoldModifier
        : IDisposable
    {
        FaceModifierHostWithParents modifierInstance;
        /// <summary>
        /// Holds the Settings for the shader; it is created after the host and disposed before it.
        /// </summary>
        DynamicConstantBuffer constantBuffer;
        Settings settings;

        /// <summary>
        /// Twelve 4-byte fields make 48 bytes, a multiple of the 16 bytes Direct3D 11 requires for
        /// a constant buffer, and the order here is the layout the buffer gets.
        /// </summary>
        struct Settings
        {
            public float MaxRotation1;
            public float MaxRotation2;
            public float MaxRotation3;

            public int Enable1;
            public int Enable2;
            public int Enable3;

            public float Offset1;
            public float Offset2;
            public float Offset3;

            public float Scale1;
            public float Scale2;
            public float Scale3;
        }

        [DataSink]
        public TrianglePredicateFunction PredicateFunction
        {
            set
            {
                // Stores what GetPredicate returns, not the function object.
                modifierInstance.Predicate = value.GetPredicate();
            }
        }

        [DataSink]
        public DisplaceFunction DisplaceFunction
        {
            set
            {
                modifierInstance.DisplaceFunction = value;
            }
        }

        [DataSink]
        public OperatorFunction OperatorFunction
        {
            set
            {
                modifierInstance.OperatorFunction = value;
            }
        }

        [DataSink]
        public PointSelectorFunction PointSelectorFunction
        {
            set
            {
                modifierInstance.PointSelector = value;
            }
        }

        [DataSink]
        public DirectionFunction DirectionFunction
        {
            set
            {
                modifierInstance.Direction = value;
            }
        }

        public TriangleUnfoldModifier(
            Direct3D11GraphicsDevice graphicsDevice,
            Core.Graphics.IShaderPartsAssembler partsAssembler,
            Core.IUniqueIdProvider uniqueIdProvider)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            modifierInstance = new FaceModifierHostWithParents(graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/face/UnfoldTriangles.fx", false);
            // The callback reads the settings field when it is invoked, so it sees the values from
            // the latest This call.
            modifierInstance.additionalTask = AttachExtraSettings;
            constantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Settings>();
        }

        [Metadata("flt.library.graphics.direct3d11.gpugeometry.unfold", "Unfold", "Direct3D11",
            SubCategory = "Modifiers.Triangles", Author = "daldetro", Help = "")]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Title]string title,
            [Default(true)]bool enabled,
            [Default(5f)]Vector3 maxRotation,
            [Default(0f)]Vector3 offset,
            [Default(1f)]Vector3 scale,
            [Default(1f)]Vector3 strength,
            bool Enable1,
            bool Enable2,
            bool Enable3,
            GeometryModifierContext.ModifierSettings generationSettings,
            Spread<GeometryModifierDelegate> parentModifiers)
        {
            modifierInstance.Title = title;
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;
            // Strength overrides FixedDisplacementStrength in the incoming settings and defaults
            // to (1,1,1).
            generationSettings.FixedDisplacementStrength = strength;
            modifierInstance.Settings = generationSettings;


            // Each flag becomes 1 or 0 so that the struct holds only 4-byte numeric fields.
            settings.Enable1 = Enable1 ? 1 : 0;
            settings.Enable2 = Enable2 ? 1 : 0;
            settings.Enable3 = Enable3 ? 1 : 0;

            // Vector components X, Y and Z map to fields 1, 2 and 3, so the default maxRotation of
            // 5 gives 5 in all three.
            settings.MaxRotation1 = maxRotation.X;
            settings.MaxRotation2 = maxRotation.Y;
            settings.MaxRotation3 = maxRotation.Z;

            settings.Offset1 = offset.X;
            settings.Offset2 = offset.Y;
            settings.Offset3 = offset.Z;

            settings.Scale1 = scale.X;
            settings.Scale2 = scale.Y;
            settings.Scale3 = scale.Z;

            return new GeometryModifierDelegate(modifierInstance.Apply);
        }

        private void AttachExtraSettings(GeometryModifierContext context)
        {
            // Passes the settings by value, which writes a copy of the current field before it is
            // bound to compute slot 0.
            context.GraphicsContext.WriteConstantBuffer(constantBuffer, settings);
            context.GraphicsContext.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Compute);
        }


        public void Dispose()
        {
            // The constant buffer goes first, then the host that held the callback using it.
            Core.Utilities.SafeDispose(ref constantBuffer);
            Core.Utilities.SafeDispose(ref modifierInstance);
        }
    }
}
