/*
 * Exposes a face-modifier host on the quad SubdivideLeftRight effect as a geometry modifier, with
 * the quad predicate as its only pluggable function. Each This call overwrites the host's title,
 * enable flag, parent list, iteration count and settings. It then returns the host's Apply
 * delegate, so the most recent call decides what every returned delegate does.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Runtime.Attributes;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ComVisible(false)]
    [ServiceImporter]
    public class SubdivideLeftRightQuadModifier : IDisposable
    {
        private FaceModifierHostWithParents modifierInstance;

        #region Sink ports

        [DataSink]
        public QuadPredicateFunction PredicateFunction
        {
            set
            {
                // Throws on a null input, since GetPredicate is invoked on it before anything is
                // stored.
                modifierInstance.Predicate = value.GetPredicate();
            }
        }

        #endregion

        #region Constructors

        public SubdivideLeftRightQuadModifier(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider)
        {
            // The device is required, while the remaining constructor arguments are handed on
            // unchecked.
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");
            
            modifierInstance = new FaceModifierHostWithParents(
                graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/quad/SubdivideLeftRight.fx"
            );
        }
        #endregion

        #region IModuleHost Members
        [Metadata("flt.library.graphics.direct3d11.gpugeometry.quads.subdivideleftright",
        "SubdivideLeftRight",
        "Direct3D11", SubCategory = "Modifiers.Quad",
        Author = "daldetro",
        Help = ""),
        ]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Title]
            string title,
            [Default(true)]
            bool enabled,
            [Default(1)]
            int iterationCount,
            GeometryModifierContext.ModifierSettings generationSettings,
            Spread<GeometryModifierDelegate> parentModifiers
        )
        {
            modifierInstance.Title = title;
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;
            // There is no range check here, so the value (default 1) reaches the host as given.
            modifierInstance.IterationCount = iterationCount;            
            // generationSettings is stored as received, with no field overridden.
            modifierInstance.Settings = generationSettings;
            return modifierInstance.Apply;
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Utilities.SafeDispose(ref modifierInstance);
        }
        #endregion

    }
}
