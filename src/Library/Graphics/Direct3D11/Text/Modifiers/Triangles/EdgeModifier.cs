/*
 * Wraps one FaceModifierHostWithParents built for the Edge.fx effect and adds a per-instance
 * integer flag passed through a dynamic constant buffer. Sink properties forward the predicate and
 * function inputs to the host. This stores the title, enabled flag, parents, strength and the
 * preserve-center flag. The host receives AttachExtraSettings as its additionalTask callback; when
 * the callback runs, it uploads the flag and binds the buffer for the compute stage. Dispose frees
 * the buffer and then the host.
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
    public class EdgeModifier : IDisposable
    {
        /// <summary>
        /// GetPredicate converts the incoming predicate object before it is stored; the other sinks
        /// are forwarded as is.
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
        /// Holds 1 or 0 as set by the last This call, and 0 before the first call.
        /// </summary>
        private int preserveCenter;
        /// <summary>
        /// Sized for a single int, matching the type written by AttachExtraSettings.
        /// </summary>
        private DynamicConstantBuffer constantBuffer;
        
        public EdgeModifier(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            // Only graphicsDevice is null-checked before the host is created.
            this.modifierInstance = new FaceModifierHostWithParents(graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/face/Edge.fx", false);
            this.constantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<int>();
            // Registers the callback that gives the effect its extra constant buffer.
            this.modifierInstance.additionalTask = this.AttachExtraSettings;
        }

        /// <summary>
        /// The value is written first and the buffer is then attached at slot 0 of the compute
        /// stage, so the bound buffer carries the preserveCenter from the latest This call.
        /// </summary>
        void AttachExtraSettings(GeometryModifierContext context)
        {
            context.GraphicsContext.WriteConstantBuffer<int>(this.constantBuffer, this.preserveCenter);
            context.GraphicsContext.ResourceBindings.AttachConstantBuffer(this.constantBuffer, 0, ResourceBindingStageFlags.Compute);
        }

        /// <summary>
        /// Each call reconfigures the shared host and this object's flag, then returns a delegate
        /// bound to the same Apply.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.gpugeometry.edge", "Edge", "Direct3D11", SubCategory = "Modifiers.Triangles", Author = "devuser", Help = "")]
        [Operator(false)]
        public GeometryModifierDelegate This
            (
            [Title]string title,
            [Default(true)]bool enabled,
            [Default(1.0f)]
            Vector3 strength,
            GeometryModifierContext.ModifierSettings generationSettings,
            bool preserveCenter,
            Spread<GeometryModifierDelegate> parentModifiers
            )
        {
            this.modifierInstance.Title = title;
            this.modifierInstance.Enabled = enabled;
            this.modifierInstance.parentModifiers = parentModifiers;
            // The strength replaces FixedDisplacementStrength in the settings before they are
            // handed to the host.
            generationSettings.FixedDisplacementStrength = strength;
            this.modifierInstance.Settings = generationSettings;
            // The bool becomes 1 or 0 because the constant buffer is typed as int.
            this.preserveCenter = preserveCenter ? 1 : 0;
            
            return new GeometryModifierDelegate(this.modifierInstance.Apply);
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
