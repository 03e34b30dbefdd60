/*
 * Wraps a face modifier host loaded with the TubeCorner face effect and offers it to the node
 * graph as a geometry modifier delegate. Function inputs arrive through the data sink setters,
 * which forward them straight into the host. This copies title, enabled flag, parent modifiers and
 * settings into the host and hands back the host's Apply method. Dispose releases the host.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11.Text.Modifiers.Triangles
{
    [ServiceImporter]
    [ComVisible(false)]
    public class TubeCornerModifier : IDisposable
    {
        FaceModifierHostWithParents modifierInstance;

        [DataSink]
        public TrianglePredicateFunction PredicateFunction
        {
            set
            {
                // The predicate function object itself is not kept; only the predicate it produces
                // at the moment of assignment reaches the host.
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
        public DirectionFunction DirectionFunction
        {
            set
            {
                modifierInstance.Direction = value;
            }
        }

        public TubeCornerModifier(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }

            modifierInstance = new FaceModifierHostWithParents(
                graphicsDevice,
                partsAssembler,
                uniqueIdProvider,
                "/hosts/modifiers/face/TubeCorner.fx",false);
        }

        [Metadata("flt.library.graphics.direct3d11.gpugeometry.tubecorner", "TubeCorner", "Direct3D11", SubCategory = "Modifiers.Triangles", Author = "daldetro", Help = "")]
        [Operator(false)]
        public GeometryModifierDelegate This([Title]string title,[Default(true)] bool enabled, [Default(1f)] SharpDX.Vector3 strength, GeometryModifierContext.ModifierSettings generationSettings, Spread<GeometryModifierDelegate> parentModifiers)
        {
            modifierInstance.Title = title;
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;

            // The strength input is written into the generation settings before they are handed to
            // the host, so the stored settings carry it.
            generationSettings.FixedDisplacementStrength = strength;
            modifierInstance.Settings = generationSettings;

            // The delegate is bound to the host instance, so each later call runs with whatever
            // state the host holds then, including values set afterwards through the data sinks.
            return modifierInstance.Apply;
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref modifierInstance);
        }
    }
}
