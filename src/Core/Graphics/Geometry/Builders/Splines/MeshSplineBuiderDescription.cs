/*
 * Plain settings struct for building splines on the mesh given by MeshId, holding spline and
 * control-point counts, a Seed integer, boolean path options and a float MaxYInitial.
 */
using System;
using SeldaVik.Core.IO;
using SharpDX;

namespace SeldaVik.Core.Graphics.Geometry.Builders.Splines
{
    public struct MeshSplineBuiderDescription
    {
        public Guid MeshId;
        public int SplineCount;
        public int ControlPointCount;
        public int Seed;
        public bool PreventIdenticalInitial;
        public bool TryGoUpIfPossible;
        public bool TryNoGoBack;
        public bool UseMaxY;
        public float MaxYInitial;
    }
}
