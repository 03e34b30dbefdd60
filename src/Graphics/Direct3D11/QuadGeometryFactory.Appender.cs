using System;
using System.Runtime.InteropServices;
using SharpDX;
using SeldaVik.Core;
using SeldaVik.Core.Graphics.Geometry;

namespace SeldaVik.Graphics.Direct3D11
{
  public partial class QuadGeometryFactory
  {
    /// <summary>
    ///   Uploads what the appender holds into immutable buffers: four 32-bit indices per face,
    ///   and positions, normals and texture coordinates, one buffer each. Disposing
    ///   <paramref name="resourceDisposer"/> releases the buffers.
    /// </summary>
    private QuadGeometry FromAppender (QuadGeometryAppender appender, out IDisposable resourceDisposer)
    {
      var factory     = graphicsDevice.ResourceFactory;
      int vertexCount = appender.TotalVertexCount;

      ImmutableIndexBuffer  indexBuffer;
      ImmutableVertexBuffer positionBuffer, normalBuffer, texCoordBuffer;

      var indicesHandle   = GCHandle.Alloc( appender.Indices, GCHandleType.Pinned );
      var positionsHandle = GCHandle.Alloc( appender.Positions, GCHandleType.Pinned );
      var normalsHandle   = GCHandle.Alloc( appender.Normals, GCHandleType.Pinned );
      var texCoordsHandle = GCHandle.Alloc( appender.TextureCoordinates, GCHandleType.Pinned );
      try
      {
        indexBuffer    = factory.CreateImmutableIndexBuffer( indicesHandle.AddrOfPinnedObject(), appender.TotalFaceCount * 4, true );
        positionBuffer = factory.CreateImmutableVertexBuffer( SharpDX.Utilities.SizeOf<Vector3>(), vertexCount, positionsHandle.AddrOfPinnedObject() );
        normalBuffer   = factory.CreateImmutableVertexBuffer( SharpDX.Utilities.SizeOf<Vector3>(), vertexCount, normalsHandle.AddrOfPinnedObject() );
        texCoordBuffer = factory.CreateImmutableVertexBuffer( SharpDX.Utilities.SizeOf<Vector2>(), vertexCount, texCoordsHandle.AddrOfPinnedObject() );
      }
      finally
      {
        indicesHandle.Free();
        positionsHandle.Free();
        normalsHandle.Free();
        texCoordsHandle.Free();
      }

      resourceDisposer = new DelegateDisposable( () =>
      {
        indexBuffer.Dispose();
        positionBuffer.Dispose();
        normalBuffer.Dispose();
        texCoordBuffer.Dispose();
      } );

      var layout = GeometryLayout.AsPreset( VertexLayoutPreset.Position3_Normal3_UV2, VertexLayoutPacking.Array );
      graphicsDevice.GeometryBindingCache.GetBindingId( layout );

      return new QuadGeometry( layout, indexBuffer, GeometryFactory.Bounds( appender.Positions, vertexCount ),
                               positionBuffer, normalBuffer, texCoordBuffer );
    }
  }
}
