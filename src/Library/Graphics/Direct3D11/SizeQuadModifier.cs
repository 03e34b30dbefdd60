/*
 * Wraps a face-modifier host on the quad Size effect and exposes it as a geometry modifier. Unlike
 * the extrude and window modifiers, it offers no predicate sink, so only the displace and operator
 * functions can be plugged in. This pushes the title, enable flag, parents and settings onto the
 * one host and returns its Apply delegate. The strength input replaces the settings' fixed
 * displacement strength.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Graphics;
using SeldaVik.Core;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SharpDX;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Attributes;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ComVisible(false)]
    [ServiceImporter]
    public class SizeQuadModifier : IDisposable
    {
        private FaceModifierHostWithParents modifierInstance;

        #region Sink ports

        [DataSink]
        public DisplaceFunction DisplaceFunction
        {
            set
            {
                // Stored on the host as given, null included. The host is shared, so a delegate
                // already returned by This uses the new function.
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

        #endregion

        #region Constructors

        public SizeQuadModifier(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider)
        {
            // partsAssembler and uniqueIdProvider are not checked here and go to the host as
            // received.
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");
            
            modifierInstance = new FaceModifierHostWithParents(
                graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/quad/Size.fx");
        }
        #endregion

        #region IModuleHost Members
        [Metadata("flt.library.graphics.direct3d11.gpugeometry.quads.size",
        "Size",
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
            [Default(1f)]
            Vector3 strength,
            GeometryModifierContext.ModifierSettings generationSettings,
            Spread<GeometryModifierDelegate> parentModifiers
        )
        {
            modifierInstance.Title = title;
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;
            // For example, a strength of (2, 2, 1) overrides any incoming strength. It is set
            // before the settings go to the host, so the host holds the updated value.
            generationSettings.FixedDisplacementStrength = strength;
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
