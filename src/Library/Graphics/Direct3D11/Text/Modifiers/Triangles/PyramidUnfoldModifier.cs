/*
 * Wraps one FaceModifierHostWithParents built for the UnfoldPyramid.fx effect and adds two floats,
 * a maximum height and a maximum rotation, carried in a Vector2 constant buffer. Sink properties
 * forward the predicate and function inputs to the host. This stores the common host settings plus
 * the Vector2. AttachExtraSettings is registered as the host's additionalTask; when it runs, it
 * uploads the pair and binds the buffer for compute. Dispose frees the buffer first, then the
 * host.
 */
namespace SeldaVik.Library.Graphics.Direct3D11.Text.Modifiers.Triangles
{
    using System;
    using Core.Attributes;
    using Core.Collections;
    using Core.Graphics;
    using Runtime.Attributes;
    using SeldaVik.Graphics.Direct3D11;
    using SeldaVik.Graphics.Direct3D11.GpuGeometry;
    using SharpDX;
    using System.Runtime.InteropServices;
    using Core;
    using Utilities = SeldaVik.Core.Utilities;
    
    [ComVisible(false)]
    [ServiceImporter]
    public class PyramidUnfoldModifier : IDisposable
    {
        /// <summary>
        /// GetPredicate unwraps the predicate before storage; the other sinks pass through
        /// directly.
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
        /// <summary>
        /// Typed for a Vector2, matching the value AttachExtraSettings writes.
        /// </summary>
        private DynamicConstantBuffer constantBuffer;
        /// <summary>
        /// X holds MaxHeight and Y holds maxRotation from the latest This call; both stay zero
        /// until This runs.
        /// </summary>
        private Vector2 settings;

        public PyramidUnfoldModifier(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            this.modifierInstance = new FaceModifierHostWithParents(graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/face/UnfoldPyramid.fx", false);
            // The callback is registered before the buffer exists; both are in place once the
            // constructor returns.
            this.modifierInstance.additionalTask = this.AttachExtraSettings;
            this.constantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();
        }

        /// <summary>
        /// Each call rewrites the shared host and the stored pair, so earlier delegates, which are
        /// bound to the same Apply, pick up the new values.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.gpugeometry.unfoldpyramid", "UnfoldPyramid", "Direct3D11", SubCategory = "Modifiers.Triangles", Author = "devuser", Help = "")]
        [Operator(false)]
        public GeometryModifierDelegate This
            (
            [Title]string title,
            [Default(true)]bool enabled,
            [Default(1.0f)]Vector3 strength,
            GeometryModifierContext.ModifierSettings generationSettings,
            [Default(1.0f)]float MaxHeight,
            [Default(1.0f)]float maxRotation,
            Spread<GeometryModifierDelegate> parentModifiers
            )
        {
            this.modifierInstance.Title = title;
            this.modifierInstance.Enabled = enabled;
            this.modifierInstance.parentModifiers = parentModifiers;
            // The strength replaces FixedDisplacementStrength in the settings passed to the host.
            generationSettings.FixedDisplacementStrength = strength;
            this.modifierInstance.Settings = generationSettings;
            // For example, MaxHeight 2 and maxRotation 0.5 give settings (2, 0.5).
            this.settings.X = MaxHeight;
            this.settings.Y = maxRotation;
            return new GeometryModifierDelegate(this.modifierInstance.Apply);
        }

        /// <summary>
        /// Writes the stored pair, then attaches the buffer at slot 0 of the compute stage.
        /// </summary>
        void AttachExtraSettings(GeometryModifierContext context)
        {
            context.GraphicsContext.WriteConstantBuffer<Vector2>(this.constantBuffer, this.settings);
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
