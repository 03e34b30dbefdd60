/*
 * Wraps one FaceModifierHostWithParents built for the ShrinkStar.fx effect and adds four
 * parameters packed into a sequential struct and uploaded through a dynamic constant buffer. Sink
 * properties forward the predicate and function inputs to the host. This stores the common host
 * settings and fills the struct. AttachExtraSettings is set as the host's additionalTask and, when
 * called, writes the struct and binds the buffer for the compute stage. Dispose frees the buffer
 * and then the host.
 */
namespace SeldaVik.Library.Graphics.Direct3D11.Text.Modifiers.Triangles
{
    using System;
    using Core.Attributes;
    using Core.Collections;
    using Core.Graphics;
    using Runtime.Attributes;
    using SharpDX;
    using System.Runtime.InteropServices;
    using SeldaVik.Graphics.Direct3D11;
    using SeldaVik.Graphics.Direct3D11.GpuGeometry;
    using Core;
    using Utilities = SeldaVik.Core.Utilities;
    
    [ComVisible(false)]
    [ServiceImporter]
    public class ShrinkStarModifier : IDisposable
    {
        /// <summary>
        /// The predicate is unwrapped with GetPredicate; the remaining sinks are stored directly.
        /// </summary>
        [DataSink]
        public TrianglePredicateFunction PredicateFunction
        {
            set { this.modifierInstance.Predicate = value.GetPredicate(); }
        }
        [DataSink]
        public DisplaceFunction DisplaceFunction
        {
            set { this.modifierInstance.DisplaceFunction = value; }
        }
        [DataSink]
        public OperatorFunction OperatorFunction
        {
            set { this.modifierInstance.OperatorFunction = value; }
        }
        [DataSink]
        public PointSelectorFunction PointSelectorFunction
        {
            set { this.modifierInstance.PointSelector = value; }
        }
        [DataSink]
        public DirectionFunction DirectionFunction
        {
            set { this.modifierInstance.Direction = value; }
        }
        private FaceModifierHostWithParents modifierInstance;
        private DynamicConstantBuffer constantBuffer;
        /// <summary>
        /// Filled by This and zeroed until then; it is the value AttachExtraSettings uploads.
        /// </summary>
        private ShrinkStarModifier.cb settings;

        /// <summary>
        /// Sequential layout fixes the byte offsets written to the buffer: RadiusWeight at 0,
        /// ExtrudeWeight at 4, PreserveCenter at 8 and FixedRadius at 12, for 16 bytes in total.
        /// Reordering the fields changes what each offset holds.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct cb
        {
            public float RadiusWeight;
            public float ExtrudeWeight;
            /// <summary>
            /// The flags are stored as int rather than bool so that each occupies exactly four
            /// bytes in the upload.
            /// </summary>
            public int PreserveCenter;
            public int FixedRadius;
        }

        public ShrinkStarModifier(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            this.modifierInstance = new FaceModifierHostWithParents(graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/face/ShrinkStar.fx", false);
            this.modifierInstance.additionalTask = this.AttachExtraSettings;
            // The buffer is typed for the cb struct so that its size matches the 16-byte write.
            this.constantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<ShrinkStarModifier.cb>();
        }

        /// <summary>
        /// Each call rewrites the shared host and the stored struct, so delegates from earlier
        /// calls, which are bound to the same Apply, use the latest values.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.gpugeometry.shrinkstar", "ShrinkStar", "Direct3D11", SubCategory = "Modifiers.Triangles", Author = "devuser", Help = "")]
        [Operator(false)]
        public GeometryModifierDelegate This
            (
            [Title]string title,
            [Default(true)]bool enabled,
            [Default(1.0f)]
            Vector3 strength,
            GeometryModifierContext.ModifierSettings generationSettings,
            [Default(1.0f)]float RadiusWeight,
            [Default(1.0f)]float ExtrudeWeight,
            bool PreserveCenter,
            bool FixedRadius,
            Spread<GeometryModifierDelegate> parentModifiers
            )
        {
            this.modifierInstance.Title = title;
            this.modifierInstance.Enabled = enabled;
            this.modifierInstance.parentModifiers = parentModifiers;
            // The strength replaces FixedDisplacementStrength in the settings before they are
            // assigned to the host.
            generationSettings.FixedDisplacementStrength = strength;
            this.modifierInstance.Settings = generationSettings;
            // For example, RadiusWeight 0.5, ExtrudeWeight 2, PreserveCenter true and FixedRadius
            // false give the struct {0.5, 2, 1, 0}.
            this.settings.RadiusWeight = RadiusWeight;
            this.settings.ExtrudeWeight = ExtrudeWeight;
            this.settings.FixedRadius = FixedRadius ? 1 : 0;
            this.settings.PreserveCenter = PreserveCenter ? 1 : 0;
            return new GeometryModifierDelegate(this.modifierInstance.Apply);
        }

        /// <summary>
        /// Uploads the struct first, then attaches the buffer at slot 0 of the compute stage.
        /// </summary>
        private void AttachExtraSettings(GeometryModifierContext context)
        {
            context.GraphicsContext.WriteConstantBuffer<ShrinkStarModifier.cb>(this.constantBuffer, this.settings);
            context.GraphicsContext.ResourceBindings.AttachConstantBuffer(this.constantBuffer, 0, ResourceBindingStageFlags.Compute);
        }

        #region IDisposable Members
        public void Dispose()
        {
            Utilities.SafeDispose(ref this.constantBuffer);
            Utilities.SafeDispose(ref this.modifierInstance);
        }
        #endregion
    }
}
