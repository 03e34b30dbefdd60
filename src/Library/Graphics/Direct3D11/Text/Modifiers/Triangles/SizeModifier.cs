/*
 * Exposes a GPU triangle modifier that resizes faces by passing everything to one
 * FaceModifierHostWithParents built around the Size.fx host shader with a false flag. Function
 * inputs arrive through write-only data-sink properties and go straight into the host. This copies
 * the title, enable flag, parent modifiers and displacement strength into the host and returns a
 * delegate to the host's Apply. The class keeps no state besides the host reference, so the host
 * holds whatever the last setter or This call wrote.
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
    [ServiceImporter, ComVisible(false)]
    public class SizeModifier : IDisposable
    {
        /// <summary>
        /// Created once in the constructor and shared by every property, by This and by each
        /// delegate that This returns.
        /// </summary>
        FaceModifierHostWithParents modifierInstance;

        [DataSink]
        public TrianglePredicateFunction PredicateFunction
        {
            set
            {
                // Stores the predicate produced by GetPredicate rather than the function object
                // itself.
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
        
        public SizeModifier(
            Direct3D11GraphicsDevice graphicsDevice,
            Core.Graphics.IShaderPartsAssembler partsAssembler,
            Core.IUniqueIdProvider uniqueIdProvider)
        {
            // Only the device is checked; the assembler and id provider pass to the host
            // unchecked.
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            modifierInstance = new FaceModifierHostWithParents(graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/face/Size.fx", false);

        }

        [Metadata("flt.library.graphics.direct3d11.gpugeometry.size", "Size", "Direct3D11",
            SubCategory = "Modifiers.Triangles", Author = "daldetro", Help = "")]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Title] string title,
            [Default(true)] bool enabled,
            [Default(1f)] Vector3 strength,
            GeometryModifierContext.ModifierSettings generationSettings,
            Spread<GeometryModifierDelegate> parentModifiers)
        {
            modifierInstance.Title = title;
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;

            // The strength vector is written into the caller's settings before they are handed to
            // the host, so the default strength of (1,1,1) replaces any FixedDisplacementStrength
            // the settings already carried.
            generationSettings.FixedDisplacementStrength = strength;
            modifierInstance.Settings = generationSettings;

            // The delegate targets the same host object on every call, so an earlier delegate also
            // sees values set by later This calls.
            return new GeometryModifierDelegate(modifierInstance.Apply);
        }


        public void Dispose()
        {
            Core.Utilities.SafeDispose(ref modifierInstance);
        }
    }
}
