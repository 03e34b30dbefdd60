using System;
using SharpDX;
using SeldaVik.Core.Maths;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Rectangle with rounded corners in the XY plane; InnerRadius is the half size of the straight part.
    /// </summary>
    public class RoundRectangleBuilder : IGeometryBuilder<RoundRectangle>
    {
        public PrimitiveInfo GetPrimitiveInfo(RoundRectangle descriptor)
        {
            return MeshEmitter.Measure(this, descriptor);
        }

        public void Construct(RoundRectangle descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            var mesh = new MeshEmitter(appendVertex, appendTriangle);
            RoundRectangleShape.Build(mesh, descriptor.InnerRadius, descriptor.OuterRadius, descriptor.CornerResolution, descriptor.EnableCenter, 0.0f, 0.0f);
        }
    }
}
