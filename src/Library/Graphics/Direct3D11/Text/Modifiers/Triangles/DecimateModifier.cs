/*
 * Wraps one FaceModifierHostWithParents built for the Decimate.fx effect and exposes it as a
 * geometry modifier. Sink properties forward the predicate, displacement, operator, point-selector
 * and direction functions to the host. The constructor also sets ReadOnlyVertex on the host. This
 * copies the title, enabled flag, settings and parent modifiers onto that host and returns its
 * Apply method as the modifier delegate.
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
    public class DecimateModifier : IDisposable
    {
        /// <summary>
        /// GetPredicate unwraps the triangle predicate before it is stored; the other sinks pass
        /// their value straight to the host.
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
        /// Only graphicsDevice is null-checked; the other two arguments go to the host unchecked.
        /// </summary>
        public DecimateModifier(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            this.modifierInstance = new FaceModifierHostWithParents(graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/face/Decimate.fx", false);
            // This wrapper also sets ReadOnlyVertex on the host's Host object right after
            // creation, which none of the sibling wrappers in this namespace do.
            this.modifierInstance.Host.ReadOnlyVertex = true;
        }

        /// <summary>
        /// This takes one float, referenceValue, in place of a strength vector. Each call
        /// reconfigures the shared host, so earlier delegates also see the change.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.gpugeometry.decimate", "Decimate", "Direct3D11", SubCategory = "Modifiers.Triangles", Author = "devuser", Help = "")]
        [Operator(false)]
        public GeometryModifierDelegate This
            (
            [Title]string title,
            [Default(true)]bool enabled,
            float referenceValue,
            GeometryModifierContext.ModifierSettings generationSettings,
            Spread<GeometryModifierDelegate> parentModifiers
            )
        {
            this.modifierInstance.Title = title;
            this.modifierInstance.Enabled = enabled;
            // Only the X component is overwritten. For example, incoming (4, 5, 6) with
            // referenceValue 0.25 becomes (0.25, 5, 6).
            generationSettings.FixedDisplacementStrength.X = referenceValue;
            this.modifierInstance.Settings = generationSettings;
            this.modifierInstance.parentModifiers = parentModifiers;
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
