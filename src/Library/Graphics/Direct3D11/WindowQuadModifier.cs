/*
 * Wraps a face-modifier host on the quad Window effect and exposes it as a geometry modifier with
 * predicate, displace and operator sinks. This stores the title, enable flag and parents on the
 * host and replaces the settings' fixed displacement strength with its strength input. It then
 * assigns the settings and returns the host's Apply delegate. The single host carries all state,
 * so a delegate returned earlier follows later sink and This updates.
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
    public class WindowQuadModifier : IDisposable
    {
        private FaceModifierHostWithParents modifierInstance;

        #region Sink ports

        [DataSink]
        public QuadPredicateFunction PredicateFunction
        {
            set
            {
                // A null value throws, since GetPredicate is called before the host is touched.
                modifierInstance.Predicate = value.GetPredicate();
            }
        }

        [DataSink]
        public DisplaceFunction DisplaceFunction
        {
            set
            {
                // Unlike the predicate sink, this stores the function as given, null included.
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

        public WindowQuadModifier(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            modifierInstance = new FaceModifierHostWithParents(
                graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/quad/Window.fx"
            );
        }
        #endregion

        #region IModuleHost Members
        [Metadata("flt.library.graphics.direct3d11.gpugeometry.quads.window",
        "Window",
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
            // With the default strength of 1, any incoming displacement strength is overwritten.
            // The write comes before Settings is assigned, so the host receives it.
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
