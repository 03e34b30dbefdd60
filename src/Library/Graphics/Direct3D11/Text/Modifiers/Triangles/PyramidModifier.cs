/*
 * Wraps one FaceModifierHostWithParents built for the Pyramid.fx effect and exposes it as a
 * geometry modifier. Write-only sink properties pass the predicate, displacement, operator,
 * point-selector and direction functions to the host. This sets the title, enabled flag, parent
 * modifiers and strength on that host and returns its Apply method as a GeometryModifierDelegate.
 * The host is created in the constructor and released in Dispose.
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
    public class PyramidModifier : IDisposable
    {
        /// <summary>
        /// The triangle predicate is converted with GetPredicate; the other four sinks store their
        /// value unchanged.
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
        /// Only graphicsDevice is null-checked; the remaining arguments are handed to the host
        /// untouched.
        /// </summary>
        public PyramidModifier(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            this.modifierInstance = new FaceModifierHostWithParents(graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/face/Pyramid.fx", false);
            
        }

        /// <summary>
        /// The host is shared by every call, so each call's settings also affect delegates returned
        /// earlier, because they are bound to the same Apply.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.gpugeometry.pyramid", "Pyramid", "Direct3D11", SubCategory = "Modifiers.Triangles", Author = "devuser", Help = "")]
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
            // The strength replaces whatever FixedDisplacementStrength the incoming settings
            // carried, before the settings are assigned to the host.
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
