/*
 * Presents edge subdivision as a triangle modifier by delegating to a single
 * FaceModifierHostWithParents that uses the SubdivideEdges.fx host shader with a true flag. A
 * predicate can be supplied through the write-only data sink. This copies the title, enable state,
 * parent modifiers and iteration count into the host before returning a delegate to the host's
 * Apply.
 */
using System;
using System.Runtime.InteropServices;

using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Runtime.Attributes;
using SharpDX.Direct3D11;
using SeldaVik.Core.Collections;

namespace SeldaVik.Library.Graphics.Direct3D11.Text.Modifiers.Triangles
{
    [ServiceImporter, ComVisible(false)]
    public class SubdivideEdgesModifier : IDisposable
    {
        /// <summary>
        /// The only state, created in the constructor and read by every member.
        /// </summary>
        FaceModifierHostWithParents modifierInstance;

        [DataSink]
        public TrianglePredicateFunction PredicateFunction
        {
            set
            {
                modifierInstance.Predicate = value.GetPredicate();
            }
        }

        public SubdivideEdgesModifier(
            Direct3D11GraphicsDevice graphicsDevice,
            Core.Graphics.IShaderPartsAssembler partsAssembler,
            Core.IUniqueIdProvider uniqueIdProvider)
        {
            // Only the device is validated; the other two arguments go to the host as they are.
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            modifierInstance = new FaceModifierHostWithParents(graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/face/SubdivideEdges.fx", true);

        }

        [Metadata("flt.library.graphics.direct3d11.gpugeometry.subdivideedges", "SubdivideEdges", "Direct3D11",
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
            // Defaults to 1; the value reaches the host unchecked, so zero or negative counts are
            // left to the host.
            modifierInstance.IterationCount = iterationCount;


            return new GeometryModifierDelegate(modifierInstance.Apply);
        }


        public void Dispose()
        {
            Core.Utilities.SafeDispose(ref modifierInstance);

        }
    }
}
