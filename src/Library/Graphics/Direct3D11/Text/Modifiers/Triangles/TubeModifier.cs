/*
 * Builds a Tube node around one FaceModifierHostWithParents that runs the Tube.fx face shader. The
 * data sink setters and This both write onto that single host, so functions set through the sinks
 * and pins set through This collect on shared state, and each later write replaces the earlier
 * one. This returns a delegate bound to the host's Apply, and Dispose hands the host to
 * SafeDispose.
 */
using System;
using System.Runtime.InteropServices;

using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.Library.Graphics.Direct3D11.Text.Modifiers.Triangles
{
    /// <summary>
    /// Node that turns faces into tubes with the Tube shader through a host that also applies
    /// parent modifiers.
    /// </summary>
    [ServiceImporter, ComVisible(false)]
    public class TubeModifier : IDisposable
    {
        /// <summary>
        /// The only state this node owns; every sink, This and Dispose act on it.
        /// </summary>
        FaceModifierHostWithParents modifierInstance;

        [DataSink]
        public TrianglePredicateFunction PredicateFunction
        {
            set
            {
                // Only the derived predicate is stored, so later changes to the function object
                // reach the host only through another set.
                modifierInstance.Predicate = value.GetPredicate();
            }
        }

        [DataSink]
        public DisplaceFunction DisplaceFunction
        {
            set
            {
                // Passed on as given with no null check, as are the other function sinks below.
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
        
        public TubeModifier(
            Direct3D11GraphicsDevice graphicsDevice,
            Core.Graphics.IShaderPartsAssembler partsAssembler,
            Core.IUniqueIdProvider uniqueIdProvider)
        {
            // The device is checked before the host is built, while partsAssembler and
            // uniqueIdProvider reach the host unchecked.
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            // False here, as in Size and Unfold.
            modifierInstance = new FaceModifierHostWithParents(graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/face/Tube.fx", false);

        }

        [Metadata("flt.library.graphics.direct3d11.gpugeometry.tube", "Tube", "Direct3D11",
            SubCategory = "Modifiers.Triangles", Author = "daldetro", Help = "")]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Title] string title,
            [Default(true)] bool enabled,
            [Default(1f)] Vector3 strength,
            GeometryModifierContext.ModifierSettings generationSettings,
            Spread<GeometryModifierDelegate> parentModifiers)
        {
            // Inputs overwrite the shared host, so the latest call's values are the ones applied.
            modifierInstance.Title = title;
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;

            // The strength pin replaces any displacement strength already in the settings.
            generationSettings.FixedDisplacementStrength = strength;
            modifierInstance.Settings = generationSettings;

            // Bound to the shared host's Apply, so a delegate from an earlier call runs with the
            // latest call's title, settings and parents.
            return new GeometryModifierDelegate(modifierInstance.Apply);
        }


        public void Dispose()
        {
            // Disposing the host releases everything this node owns.
            Core.Utilities.SafeDispose(ref modifierInstance);
        }
    }
}
