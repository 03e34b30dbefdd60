/*
 * Exposes a GPU triangle split modifier as a thin wrapper over one FaceModifierHostWithParents,
 * created with the Split.fx host shader and a true flag. Write-only data-sink properties pass the
 * predicate, displacement, operator, point selector and direction functions straight to the host.
 * This copies the title, enable state, parents and displacement strength into the host and returns
 * a delegate to its Apply, so all later work happens inside the host.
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
    public class SplitModifier : IDisposable
    {
        /// <summary>
        /// The only state; every setter, every This call and every returned delegate goes through
        /// this one host.
        /// </summary>
        FaceModifierHostWithParents modifierInstance;

        [DataSink]
        public TrianglePredicateFunction PredicateFunction
        {
            set
            {
                // Keeps the result of GetPredicate, not the function object.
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



        public SplitModifier(
            Direct3D11GraphicsDevice graphicsDevice,
            Core.Graphics.IShaderPartsAssembler partsAssembler,
            Core.IUniqueIdProvider uniqueIdProvider)
        {
            // The assembler and id provider are passed on without a check here.
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            modifierInstance = new FaceModifierHostWithParents(graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/face/Split.fx", true);
        }

        [Metadata("flt.library.graphics.direct3d11.gpugeometry.split", "Split", "Direct3D11",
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
            
            // Strength replaces FixedDisplacementStrength in the passed settings before they reach
            // the host, so the default of (1,1,1) wins over any value the settings carried.
            generationSettings.FixedDisplacementStrength = strength;
            modifierInstance.Settings = generationSettings;


            // Repeated calls hand out delegates to the same host, so all of them act with the
            // latest title, parents and settings.
            return new GeometryModifierDelegate(modifierInstance.Apply);
        }


        public void Dispose()
        {
            Core.Utilities.SafeDispose(ref modifierInstance);
        }
    }
}
