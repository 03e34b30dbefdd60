using System;

using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.Core.Graphics.Geometry.Quads;

namespace SeldaVik.Graphics.Direct3D11
{
  public partial class QuadGeometryFactory
  {
    /// <summary>
    ///   Create <paramref name="instanceCount"/> copies of the rectangle <paramref name="descriptor"/>,
    ///   one quad face each, in a single geometry.
    /// </summary>
    public QuadGeometry CreateRectangleArray (Quad descriptor, int instanceCount, out IDisposable resourceDisposer)
    {
      var appender = appenderPool.Acquire();
      var builder  = new RectangleArrayBuilder();

      builder.Construct( descriptor, instanceCount, appender.AppendVertex, appender.AppendFace );
      var geometry = FromAppender( appender, out resourceDisposer );
      appenderPool.Recycle( appender );

      return geometry;
    }
  }
}
