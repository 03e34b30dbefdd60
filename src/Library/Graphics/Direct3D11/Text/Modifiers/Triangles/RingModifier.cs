/*
 * Wraps one FaceModifierHostWithParents built for the Ring.fx effect and exposes it as a geometry
 * modifier. Write-only sinks pass the predicate, displacement, operator, point-selector and
 * direction functions to the host. This sets the title, enabled flag, parent modifiers and
 * strength on the host and returns its Apply method as a delegate. The constructor creates the
 * host and Dispose releases it.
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
    public class RingModifier : IDisposable
    {
        /// <summary>
        /// Only the predicate goes through GetPredicate; the other sinks store their value
        /// unchanged.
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
        /// graphicsDevice is the only argument checked for null.
        /// </summary>
        public RingModifier(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            this.modifierInstance = new FaceModifierHostWithParents(graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/face/Ring.fx", false);
        }

        /// <summary>
        /// A single host backs every call, so all returned delegates share its Apply and see the
        /// newest configuration.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.gpugeometry.ring", "Ring", "Direct3D11", SubCategory = "Modifiers.Triangles", Author = "devuser", Help = "")]
        [Operator(false)]
        public GeometryModifierDelegate This
            (
            [Title]string title,
            [Default(true)]bool enabled,
            [Default(1.0f)]
            Vector3 strength,
            GeometryModifierContext.ModifierSettings generationSettings,
            Spread<GeometryModifierDelegate> parentModifiers
            )
        {
            this.modifierInstance.Title = title;
            this.modifierInstance.Enabled = enabled;
            this.modifierInstance.parentModifiers = parentModifiers;
            // The strength overwrites FixedDisplacementStrength in the incoming settings before
            // the host receives them.
            generationSettings.FixedDisplacementStrength = strength;
            this.modifierInstance.Settings = generationSettings;
            return new GeometryModifierDelegate(this.modifierInstance.Apply);
        }

        #region IDisposable Members
        public void Dispose()
        {
            Utilities.SafeDispose(ref this.modifierInstance);
        }
        #endregion
    }
}
