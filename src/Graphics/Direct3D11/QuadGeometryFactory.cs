#region Using Directives

using System;
using System.Runtime.InteropServices;

using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.Core.Graphics.Geometry.Quads;

using DxVector3 = SharpDX.Vector3;
using DxVector2 = SharpDX.Vector2;
using DxInt4 = SharpDX.Int4;

#endregion // Using Directives

namespace SeldaVik.Graphics.Direct3D11
{

  /// <summary>
  ///   <para>
  ///   Factory for creating quad geometry, methods are not thread safe.
  ///   </para>
  ///   <para>
  ///   Resources (GPU buffers) created by this class are not owned by this
  ///   class, use <see cref="IDisposable"/> disposer returned from
  ///   methods to release the underlaying resources.
  ///   </para>
  /// </summary>
  /// <remarks><note type="note">Not thread safe.</note></remarks>
  [ComVisible( false )]
  public partial class QuadGeometryFactory
  {
    #region Private members

    private Direct3D11GraphicsDevice       graphicsDevice = null;
    private ManagedObjectPool<QuadGeometryAppender> appenderPool  = null;

    #endregion // Private members

    #region Public members

    /// <summary>
    ///   Initialize a new instance of <see cref="QuadGeometryFactory"/>
    ///   attached to the given <see cref="Direct3D11GraphicsDevice"/>.
    /// </summary>
    /// <param name="graphicsDevice">
    ///   <see cref="Direct3D11GraphicsDevice"/> that owns geometry created
    ///   by this instance.
    /// </param>
    /// <exception cref="System.ArgumentNullException">
    ///   If <paramref name="graphicsDevice"/> is <c>null</c>.
    /// </exception>
    /// <see cref="Direct3D11GraphicsDevice"/>
    public QuadGeometryFactory (Direct3D11GraphicsDevice graphicsDevice)
    {
      if (graphicsDevice == null)
      {
        // The exception names "device", not the parameter name graphicsDevice.
        throw new ArgumentNullException( "device" );
      }

      this.graphicsDevice  = graphicsDevice;
      // The pool starts with 4 appenders and resets each one when it is recycled, so no builder
      // output carries over between shapes.
      this.appenderPool    = ManagedObjectPool<QuadGeometryAppender>
        .CreateNew<QuadGeometryAppender>( app => app.Reset(), 4 );
    }

    /// <summary>
    ///   <para>
    ///   Acquire a new instance of <see cref="QuadGeometryAppender"/>, attached
    ///   to this instance. Call <see cref="ReleaseAppender"/> to return
    ///   acquired appender.
    ///   </para>
    ///   <note type="note">
    ///   This method should be prefered when using a number of appenders
    ///   at the same time, like within a loop over shared resources.
    ///   </note>
    /// </summary>
    /// <returns>A new instance of <see cref="QuadGeometryAppender"/>.</returns>
    public QuadGeometryAppender AcquireAppender ()
    {
      // Every acquired appender must be given back through ReleaseAppender, or the pool allocates
      // new ones.
      return appenderPool.Acquire();
    }

    /// <summary>
    ///   Release a previously acquired appender, this appender will be reset
    ///   and added to the list of available appenders.
    /// </summary>
    public void ReleaseAppender (QuadGeometryAppender appender)
    {
      appenderPool.Recycle( appender );
    }

    /// <summary>
    ///   Create a <c>Quad</c> with the given <paramref name="descriptor"/>.
    /// </summary>
    /// <param name="descriptor">Parameters used to create a new quad.</param>
    /// <param name="resourceDisposer">
    ///   Resource disposer, used to release the created geometry.
    /// </param>
    /// <returns>A new instance of <see cref="QuadGeometry"/> attached to this
    /// device.</returns>
    public QuadGeometry CreateQuad (Quad descriptor, out IDisposable resourceDisposer)
    {
      // The appender goes back to the pool right after the GPU buffers are built, so the returned
      // geometry must not depend on it.
      var appender = appenderPool.Acquire();
      var builder  = new RectangleQuadBuilder();

      // The builder streams vertices and faces into the appender through callbacks; nothing is
      // uploaded until FromAppender.
      builder.Construct( descriptor, appender.AppendVertex, appender.AppendFace );
      // The caller owns resourceDisposer and must dispose it to free the GPU buffers behind the
      // geometry.
      var geometry = FromAppender( appender, out resourceDisposer );
      // If building or FromAppender throws, this line is skipped and the appender is not returned
      // to the pool.
      appenderPool.Recycle( appender );

      return geometry;
    }

    /// <summary>
    ///   Create a <c>Grid</c> with the given <paramref name="descriptor"/>.
    /// </summary>
    /// <param name="descriptor">Parameters used to create a new grid.</param>
    /// <param name="resourceDisposer">
    ///   Resource disposer, used to release the created geometry.
    /// </param>
    /// <returns>A new instance of <see cref="QuadGeometry"/> attached to this
    /// device.</returns>
    public QuadGeometry CreateGrid (Grid descriptor, out IDisposable resourceDisposer)
    {
      // Same acquire, build, upload, recycle sequence as CreateQuad, with the grid builder.
      var appender = appenderPool.Acquire();
      var builder  = new RectangleGridBuilder();

      builder.Construct( descriptor, appender.AppendVertex, appender.AppendFace );
      var geometry = FromAppender( appender, out resourceDisposer );
      appenderPool.Recycle( appender );

      return geometry;
    }

    /// <summary>
    ///   Create a <c>Sphere</c> with the given <paramref name="descriptor"/>.
    /// </summary>
    /// <param name="descriptor">Parameters used to create a new sphere.</param>
    /// <param name="resourceDisposer">
    ///   Resource disposer, used to release the created geometry.
    /// </param>
    /// <returns>A new instance of <see cref="QuadGeometry"/> attached to this
    /// device.</returns>
    public QuadGeometry CreateSphere (Sphere descriptor, out IDisposable resourceDisposer)
    {
      // Same sequence as CreateQuad, with the sphere builder.
      var appender = appenderPool.Acquire();
      var builder  = new SphereQuadBuilder();

      builder.Construct( descriptor, appender.AppendVertex, appender.AppendFace );
      var geometry = FromAppender( appender, out resourceDisposer );
      appenderPool.Recycle( appender );

      return geometry;
    }

    /// <summary>
    ///   Create a <c>Box</c> with the given <paramref name="descriptor"/>.
    /// </summary>
    /// <param name="descriptor">Parameters used to create a new box.</param>
    /// <param name="resourceDisposer">
    ///   Resource disposer, used to release the created geometry.
    /// </param>
    /// <returns>A new instance of <see cref="QuadGeometry"/> attached to this
    /// device.</returns>
    public QuadGeometry CreateBox (Box descriptor, out IDisposable resourceDisposer)
    {
      // Same sequence as CreateQuad, with the box builder.
      var appender = appenderPool.Acquire();
      var builder  = new BoxQuadBuilder();

      builder.Construct( descriptor, appender.AppendVertex, appender.AppendFace );
      var geometry = FromAppender( appender, out resourceDisposer );
      appenderPool.Recycle( appender );

      return geometry;
    }

    #endregion // Public members
  }

} // namespace SeldaVik.Graphics.Direct3D11
