/*
 * Static functions that build SharpDX bounding spheres, split them into centre and radius, test
 * points, offset and scale them, and merge a spread of them. Each method is stateless and works
 * only on its arguments, so calls need no order. The conversion to a matrix is passed on to a
 * helper from the core maths namespace, while merging uses SharpDX's BoundingSphere.Merge.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using SeldaVik.Runtime;

using SharpDX; 
using SeldaVik.Core.Maths;
using SeldaVik.Runtime.Attributes; 
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
namespace SeldaVik.Library.Maths
{
    [FunctionLibrary("BoundingSphere")]
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class BoundingSphereFunctionss
    {
        
        
        [Metadata("flt.library.maths.boundingsphere.join", "BoundingSphere", "Join", Author="Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        [ViewportDisplay]
        public static SharpDX.BoundingSphere JoinSphere([Name("Position")] [ViewportTool(ViewportToolType.Translate)] SharpDX.Vector3 p, [Name("Radius")] [Default(0.5F)] float r)
        {
            return new SharpDX.BoundingSphere(p, r);
        }
        
        [Metadata("flt.library.maths.boundingsphere.split", "BoundingSphere", "Split", Author="Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static void SplitSphere(SharpDX.BoundingSphere input, [Name("Position")] out SharpDX.Vector3 p, [Name("Radius")] [Default(0.5F)] out float r)
        {
            // Splitting is the inverse of JoinSphere: the centre becomes Position and the radius
            // becomes Radius, unchanged.
            p = input.Center;
            r = input.Radius;
        }
        
        [Metadata("flt.library.maths.boundingsphere.tomatrix", "AsMatrix", "BoundingSphere", Author="Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static SharpDX.Matrix AsMatrix(SharpDX.BoundingSphere input)
        {
            return input.AsMatrix();
        }
        
        [Metadata("flt.library.maths.boundingsphere.containspoint", "Contains", "BoundingSphere", SubCategory="Point", Author="Seldavik")]
        [ClosedDelegate("flt.library.maths.boundingsphere.containspoint.closeddelegate")]
        [Slicewise(false)]
        [Operator(false)]
        public static bool ContainsPoint(SharpDX.BoundingSphere input, SharpDX.Vector3 point)
        {
            // Only the Contains result gives true; any other containment result gives false.
            return (ContainmentType.Contains == input.Contains(ref point));
        }
        
        [Metadata("flt.library.maths.boundingsphere.scaletranslate", "ScaleTranslate", "BoundingSphere", Author="Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        [ViewportDisplay]
        public static void ScaleTranslate(SharpDX.BoundingSphere boundingSphere, SharpDX.Vector3 translate, float scale, out SharpDX.BoundingSphere result)
        {
            // The offset is multiplied by the scale, but the existing centre is not; centre
            // (1,0,0) with translate (2,0,0) and scale 3 gives centre (7,0,0).
            result.Center = (boundingSphere.Center + (translate * scale));
            // The radius is scaled by the same factor, so radius 0.5 with scale 3 becomes 1.5; a
            // negative scale gives a negative radius.
            result.Radius = (boundingSphere.Radius * scale);
        }
        
        [Metadata("flt.library.maths.boundingsphere.union.aggregate", "Union", "BoundingSphere", SubCategory="Aggregate", Author="Seldavik")]
        [Operator(false)]
        public static SharpDX.BoundingSphere Union(Spread<SharpDX.BoundingSphere> boxes)
        {
            // An empty spread returns the default sphere, with its centre at the origin and radius
            // zero.
            if ((boxes.SliceCount == 0))
            {
                return default(SharpDX.BoundingSphere);
            }
            // The first sphere seeds the fold and each later one is merged in turn, so every step
            // yields a sphere that encloses both of its inputs.
            SharpDX.BoundingSphere result = boxes[0];
            for (int sliceIndex = 1; (sliceIndex < boxes.SliceCount); sliceIndex = (sliceIndex + 1))
            {
                result = SharpDX.BoundingSphere.Merge(result, boxes[sliceIndex]);
            }
            return result;
        }
    }
}
