/*
 * Wraps one FaceModifierHostWithParents, built with the SubdivideCenter.fx host shader and a true
 * flag, into a triangle modifier node. Only a predicate can be plugged in, through a write-only
 * data sink. This sets the title, enable state, parents and iteration count on the host and
 * returns a delegate to its Apply.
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
    public class SubdivideCenterModifier : IDisposable
    {
        FaceModifierHostWithParents modifierInstance;

        [DataSink]
        public TrianglePredicateFunction PredicateFunction
        {
            set
            {
                // Stores the predicate made by GetPredicate, not the function itself.
                modifierInstance.Predicate = value.GetPredicate();
            }
        }

        public SubdivideCenterModifier(
            Direct3D11GraphicsDevice graphicsDevice,
            Core.Graphics.IShaderPartsAssembler partsAssembler,
            Core.IUniqueIdProvider uniqueIdProvider)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            modifierInstance = new FaceModifierHostWithParents(graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/face/SubdivideCenter.fx", true);

        }

        [Metadata("flt.library.graphics.direct3d11.gpugeometry.subdividecenter", "SubdivideCenter", "Direct3D11",
            SubCategory = "Modifiers.Triangles", Author = "daldetro", Help = "")]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Title]string title,
            [Default(true)]bool enabled,
            [Default(1)] int iterationCount,
            Spread<GeometryModifierDelegate> parentModifiers)
        {
            modifierInstance.Title = title;
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;
            // Passed through as given, with a default of 1; no range check is made here.
            modifierInstance.IterationCount = iterationCount;


            // Every delegate returned points at the same host, so the newest settings apply to all
            // of them.
            return new GeometryModifierDelegate(modifierInstance.Apply);
        }


        public void Dispose()
        {
            Core.Utilities.SafeDispose(ref modifierInstance);

        }
    }
}
