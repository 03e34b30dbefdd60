/*
 * Wraps one FaceModifierHostWithParents built for the CrossSplit.fx effect and exposes it as a
 * geometry modifier. Five write-only sink properties forward the predicate, displacement,
 * operator, point-selector and direction functions to that host. The This method copies the title,
 * enabled flag, parent modifiers and strength onto the same host and returns its Apply method as a
 * GeometryModifierDelegate. The constructor creates the host and Dispose releases it.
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
    using System.Runtime.InteropServices;
    using SharpDX;
    using Core;
    using Utilities = SeldaVik.Core.Utilities;
    
    [ComVisible(false)]
    [ServiceImporter]
    public class CrossSplitModifier : IDisposable
    {
        /// <summary>
        /// The triangle predicate is unwrapped with GetPredicate before it is stored, while the
        /// other four sinks hand their value to the host unchanged.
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
        /// Only the graphics device is checked for null here; partsAssembler and uniqueIdProvider
        /// are passed to the host as given.
        /// </summary>
        public CrossSplitModifier(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            this.modifierInstance = new FaceModifierHostWithParents(graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/face/CrossSplit.fx", false);
        }

        /// <summary>
        /// Each call overwrites the state of the single shared host and returns a new delegate
        /// bound to that host's Apply. Delegates returned by earlier calls therefore also run with
        /// the latest settings.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.gpugeometry.crosssplit", "CrossSplit", "Direct3D11", SubCategory = "Modifiers.Triangles", Author = "devuser", Help = "")]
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
            // The strength vector is written into the settings before they reach the host, so it
            // replaces any FixedDisplacementStrength the caller supplied.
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
