/*
 * Wraps a face-modifier host built on the quad Decimate effect file and exposes it as a geometry
 * modifier. The sink properties plug functions into that single host. The constructor creates the
 * host and marks its vertex data read-only. This copies its inputs onto the host and hands back
 * the host's own Apply delegate. Because every call works on the same host instance, a delegate
 * returned earlier also sees sink values and settings set later. Dispose releases the host.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.Attributes;
using System;
using System.Runtime.InteropServices;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ComVisible(false)]
    [ServiceImporter]
    public class DecimateModifierQuad : IDisposable
    {
        private FaceModifierHostWithParents modifierInstance;

        #region Sink ports

        [DataSink]
        public QuadPredicateFunction PredicateFunction
        {
            set
            {
                // GetPredicate is called on the incoming value, so a null QuadPredicateFunction
                // throws here, while the other sinks store whatever they are given, null included.
                modifierInstance.Predicate = value.GetPredicate();
            }
        }

        [DataSink]
        public DisplaceFunction DisplaceFunction
        {
            set
            {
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

        [DataSink]
        public PointSelectorFunction PointSelectorFunction
        {
            set
            {
                modifierInstance.PointSelector = value;
            }
        }

        [DataSink]
        public DirectionFunction DirectionFunction
        {
            set
            {
                modifierInstance.Direction = value;
            }
        }
        #endregion

        #region Constructors

        public DecimateModifierQuad(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider)
        {
            // Only the device is checked; partsAssembler and uniqueIdProvider reach the host
            // unchecked.
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            modifierInstance = new FaceModifierHostWithParents(
                graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/quad/Decimate.fx"
            );
            // Of the quad modifiers in this library, only this one sets ReadOnlyVertex, and it is
            // set once at construction and never changed afterwards.
            modifierInstance.Host.ReadOnlyVertex = true;
        }
        #endregion

        #region IModuleHost Members
        [Metadata("flt.library.graphics.direct3d11.gpugeometry.decimate.quad",
        "Decimate",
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
            float referenceValue,
            GeometryModifierContext.ModifierSettings generationSettings,
            Spread<GeometryModifierDelegate> parentModifiers
        )
        {
            modifierInstance.Title = title;
            modifierInstance.Enabled = enabled;
            // referenceValue goes into the X component only, and Y and Z keep what the incoming
            // settings carried. For example, referenceValue 0.25 with an incoming strength of (1,
            // 2, 3) gives (0.25, 2, 3). The write happens before Settings is assigned, so the host
            // receives the updated settings.
            generationSettings.FixedDisplacementStrength.X = referenceValue;
            modifierInstance.Settings = generationSettings;
            modifierInstance.parentModifiers = parentModifiers;
            // The returned delegate is bound to the host, not to this call, so a later call to
            // This or to a sink changes what it does.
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
