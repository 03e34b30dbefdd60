/*
 * A single test reports whether a SharpDX box reaches into a frustum, treating any overlap as a
 * pass.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using SeldaVik.Runtime;

using SharpDX; 
using SeldaVik.Core.Maths;
using SeldaVik.Runtime.Attributes; 
using SeldaVik.Core.Attributes;

namespace SeldaVik.Library.Maths
{
    [FunctionLibrary("BoundingBox")]
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class BoundingFrustumFunctions
    {
        
        [Metadata("flt.library.maths.boundingfrustum.containsbox", "FrustumBoxTest", "Math", Author="Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static bool FrustumTest(SharpDX.BoundingFrustum frustum, SharpDX.BoundingBox box)
        {
            // Both full containment and partial intersection return true, so only a box lying
            // wholly outside the frustum is rejected.
            return (frustum.Contains(ref box) != ContainmentType.Disjoint);
        }
    }
}
