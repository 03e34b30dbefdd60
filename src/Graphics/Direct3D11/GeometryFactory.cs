using System.Runtime.InteropServices;
using SeldaVik.Core.Graphics.Geometry;

namespace SeldaVik.Graphics.Direct3D11
{
	[ComVisible(false)]
	public partial class GeometryFactory
	{
		private Direct3D11GraphicsDevice graphicsDevice;
		private GeometryBindingCache geometryBindingCache;
		private Core.Collections.ManagedObjectPool<TriangleGeometryAppender> appenderPool;
		
		/// <summary>
		/// Both dependencies are required and are rejected here when null, so later methods can use
		/// them without checks.
		/// </summary>
		public GeometryFactory(Direct3D11GraphicsDevice graphicsDevice, GeometryBindingCache geometryBindingCache)
		{
			if(graphicsDevice == null)
				throw new System.ArgumentNullException("graphicsDevice");
			if(geometryBindingCache == null)
				throw new System.ArgumentNullException("geometryBindingCache");
			
			this.graphicsDevice = graphicsDevice;
			this.geometryBindingCache = geometryBindingCache;
			
			// Appenders are pooled with app.Reset as their cleanup action, so a reused appender
			// starts without the previous shape's data.
			this.appenderPool = Core.Collections.ManagedObjectPool<TriangleGeometryAppender>.CreateNew<TriangleGeometryAppender>(app => app.Reset(), 4);
		}
		
		/// <summary>
		/// The caller owns the returned appender until it passes it to ReleaseAppender. It must not
		/// be used after release, because the pool may give it to another caller.
		/// </summary>
		public TriangleGeometryAppender AcquireAppender()
		{
			return appenderPool.Acquire();
		}
		/// <summary>
		/// Pass only appenders that came from AcquireAppender on this factory.
		/// </summary>
		public void ReleaseAppender(TriangleGeometryAppender appender)
		{
			appenderPool.Recycle(appender);
		}
		
		
		/// <summary>
		/// Creates a bezier patch
		/// </summary>
		/// <param name="descriptor">The bezier patch descriptor</param>
		/// <param name="buildTangents">If set the tangents will be computed automatically</param>
		/// <param name="resourceDisposer">Resource disposer</param>
		/// <returns>The created geometry</returns>
		public Geometry CreateBezierPatch(BezierPatch2d descriptor, bool buildTangents, out System.IDisposable resourceDisposer)
		{
			// Each create call takes its own appender from the pool, so calls never share one
			// appender's vertex and triangle data.
			var appender = appenderPool.Acquire();
			var builder = new BezierPatch2dBuilder();
			// The builder emits vertices and triangles straight into the pooled appender through
			// these two callbacks, so no intermediate mesh is kept.
			builder.Construct(descriptor, appender.AppendVertex, appender.AppendTriangle);
			
			// FromTriangleAppender must run before the appender goes back to the pool, because the
			// pooled appender still holds the mesh data it reads. The later create methods follow
			// the same order.
			var geometry = FromTriangleAppender(appender, buildTangents, out resourceDisposer);
			// Recycling hands the appender back to the pool, which runs app.Reset on it before it
			// is handed out again.
			appenderPool.Recycle(appender);
			return geometry;
		}
		
		/// <summary>
		/// Creates a box geometry
		/// </summary>
		/// <param name="descriptor">The box descriptor</param>
		/// <param name="buildTangents">If set the tangents will be computed automatically</param>
		/// <param name="resourceDisposer">Resource disposer</param>
		/// <returns>The created geometry</returns>
		public Geometry CreateBox(Box descriptor, bool buildTangents, out System.IDisposable resourceDisposer)
		{
			var appender = appenderPool.Acquire();
			var builder = new BoxBuilder();
			builder.Construct(descriptor, appender.AppendVertex, appender.AppendTriangle);
			
			var geometry = FromTriangleAppender(appender, buildTangents, out resourceDisposer);
			// Recycle only after the geometry is built from the appender's data.
			appenderPool.Recycle(appender);
			return geometry;
		}
		
		/// <summary>
		/// Creates a parallelogram geometry
		/// </summary>
		/// <param name="descriptor">The parallelogram descriptor</param>
		/// <param name="buildTangents">If set the tangents will be computed automatically</param>
		/// <param name="resourceDisposer">Resource disposer</param>
		/// <returns>The created geometry</returns>
		public Geometry CreateParallelogram(Parallelogram descriptor, bool buildTangents, out System.IDisposable resourceDisposer)
		{
			var appender = appenderPool.Acquire();
			var builder = new ParallelogramBuilder();
			builder.Construct(descriptor, appender.AppendVertex, appender.AppendTriangle);
			
			var geometry = FromTriangleAppender(appender, buildTangents, out resourceDisposer);
			// Recycle only after the geometry is built from the appender's data.
			appenderPool.Recycle(appender);
			return geometry;
		}
		
		/// <summary>
		/// Creates a cylinder
		/// </summary>
		/// <param name="descriptor">The cylinder descriptor</param>
		/// <param name="buildTangents">If set the tangents will be computed automatically</param>
		/// <param name="resourceDisposer">Resource disposer</param>
		/// <returns>The created geometry</returns>
		public Geometry CreateCylinder(Cylinder descriptor, bool buildTangents, out System.IDisposable resourceDisposer)
		{
			var appender = appenderPool.Acquire();
			var builder = new CylinderBuilder();
			builder.Construct(descriptor, appender.AppendVertex, appender.AppendTriangle);
			
			var geometry = FromTriangleAppender(appender, buildTangents, out resourceDisposer);
			// Recycle only after the geometry is built from the appender's data.
			appenderPool.Recycle(appender);
			return geometry;
		}
		
		/// <summary>
		/// Creates a cylinder lattice geometry
		/// </summary>
		/// <param name="descriptor">The cylinder lattice descriptor</param>
		/// <param name="buildTangents">If set the tangents will be computed automatically</param>
		/// <param name="resourceDisposer">Resource disposer</param>
		/// <returns>The created geometry</returns>
		public Geometry CreateCylinderLattice(CylinderLattice descriptor, bool buildTangents, out System.IDisposable resourceDisposer)
		{
			var appender = appenderPool.Acquire();
			var builder = new CylinderLatticeBuilder();
			builder.Construct(descriptor, appender.AppendVertex, appender.AppendTriangle);
			
			var geometry = FromTriangleAppender(appender, buildTangents, out resourceDisposer);
			// Recycle only after the geometry is built from the appender's data.
			appenderPool.Recycle(appender);
			return geometry;
		}
		
		/// <summary>
		/// Creates a disc
		/// </summary>
		/// <param name="descriptor">The disc descriptor</param>
		/// <param name="buildTangents">If set the tangents will be computed automatically</param>
		/// <param name="resourceDisposer">Resource disposer</param>
		/// <returns>The created geometry</returns>
		public Geometry CreateDisc(Disc descriptor, bool buildTangents, out System.IDisposable resourceDisposer)
		{
			var appender = appenderPool.Acquire();
			var builder = new DiscBuilder();
			builder.Construct(descriptor, appender.AppendVertex, appender.AppendTriangle);
			
			var geometry = FromTriangleAppender(appender, buildTangents, out resourceDisposer);
			// Recycle only after the geometry is built from the appender's data.
			appenderPool.Recycle(appender);
			return geometry;
		}
		
		/// <summary>
		/// Creates a superformula2d
		/// </summary>
		/// <param name="descriptor">The superformula2d descriptor</param>
		/// <param name="buildTangents">If set the tangents will be computed automatically</param>
		/// <param name="resourceDisposer">Resource disposer</param>
		/// <returns>The created geometry</returns>
		public Geometry CreateSuperformula2d(Superformula2d descriptor, bool buildTangents, out System.IDisposable resourceDisposer)
		{
			var appender = appenderPool.Acquire();
			var builder = new Superformula2dBuilder();
			builder.Construct(descriptor, appender.AppendVertex, appender.AppendTriangle);
			
			var geometry = FromTriangleAppender(appender, buildTangents, out resourceDisposer);
			// Recycle only after the geometry is built from the appender's data.
			appenderPool.Recycle(appender);
			return geometry;
		}
		
		/// <summary>
		/// Creates a discZ
		/// </summary>
		/// <param name="descriptor">The discZ descriptor</param>
		/// <param name="buildTangents">If set the tangents will be computed automatically</param>
		/// <param name="resourceDisposer">Resource disposer</param>
		/// <returns>The created geometry</returns>
		public Geometry CreateDiscZ(DiscZ descriptor, bool buildTangents, out System.IDisposable resourceDisposer)
		{
			var appender = appenderPool.Acquire();
			var builder = new DiscZBuilder();
			builder.Construct(descriptor, appender.AppendVertex, appender.AppendTriangle);
			
			var geometry = FromTriangleAppender(appender, buildTangents, out resourceDisposer);
			// Recycle only after the geometry is built from the appender's data.
			appenderPool.Recycle(appender);
			return geometry;
		}
		
		/// <summary>
		/// Creates a dodecahedron
		/// </summary>
		/// <param name="descriptor">The dodecahedron descriptor</param>
		/// <param name="buildTangents">If set the tangents will be computed automatically</param>
		/// <param name="resourceDisposer">Resource disposer</param>
		/// <returns>The created geometry</returns>
		public Geometry CreateDodecahedron(Dodecahedron descriptor, bool buildTangents, out System.IDisposable resourceDisposer)
		{
			var appender = appenderPool.Acquire();
			var builder = new DodecahedronBuilder();
			builder.Construct(descriptor, appender.AppendVertex, appender.AppendTriangle);
			
			var geometry = FromTriangleAppender(appender, buildTangents, out resourceDisposer);
			// Recycle only after the geometry is built from the appender's data.
			appenderPool.Recycle(appender);
			return geometry;
		}
		
		/// <summary>
		/// Creates a pyramid
		/// </summary>
		/// <param name="descriptor">The pyramid descriptor</param>
		/// <param name="buildTangents">If set the tangents will be computed automatically</param>
		/// <param name="resourceDisposer">Resource disposer</param>
		/// <returns>The created geometry</returns>
		public Geometry CreatePyramid(Pyramid descriptor, bool buildTangents, out System.IDisposable resourceDisposer)
		{
			var appender = appenderPool.Acquire();
			var builder = new PyramidBuilder();
			builder.Construct(descriptor, appender.AppendVertex, appender.AppendTriangle);
			
			var geometry = FromTriangleAppender(appender, buildTangents, out resourceDisposer);
			// Recycle only after the geometry is built from the appender's data.
			appenderPool.Recycle(appender);
			return geometry;
		}
		
		/// <summary>
		/// Creates a grid
		/// </summary>
		/// <param name="descriptor">The grid descriptor</param>
		/// <param name="buildTangents">If set the tangents will be computed automatically</param>
		/// <param name="resourceDisposer">Resource disposer</param>
		/// <returns>The created geometry</returns>
		public Geometry CreateGrid(Grid descriptor, bool buildTangents, out System.IDisposable resourceDisposer)
		{
			var appender = appenderPool.Acquire();
			var builder = new GridBuilder();
			builder.Construct(descriptor, appender.AppendVertex, appender.AppendTriangle);
			
			var geometry = FromTriangleAppender(appender, buildTangents, out resourceDisposer);
			// Recycle only after the geometry is built from the appender's data.
			appenderPool.Recycle(appender);
			return geometry;
		}
		
		/// <summary>
		/// Creates a IcoGrid
		/// </summary>
		/// <param name="descriptor">The IcoGrid descriptor</param>
		/// <param name="buildTangents">If set the tangents will be computed automatically</param>
		/// <param name="resourceDisposer">Resource disposer</param>
		/// <returns>The created geometry</returns>
		public Geometry CreateIcoGrid(IcoGrid descriptor, bool buildTangents, out System.IDisposable resourceDisposer)
		{
			var appender = appenderPool.Acquire();
			var builder = new IcoGridBuilder();
			builder.Construct(descriptor, appender.AppendVertex, appender.AppendTriangle);
			
			var geometry = FromTriangleAppender(appender, buildTangents, out resourceDisposer);
			// Recycle only after the geometry is built from the appender's data.
			appenderPool.Recycle(appender);
			return geometry;
		}
		
		/// <summary>
		/// Creates a icosahedron
		/// </summary>
		/// <param name="descriptor">The icosahedron descriptor</param>
		/// <param name="buildTangents">If set the tangents will be computed automatically</param>
		/// <param name="resourceDisposer">Resource disposer</param>
		/// <returns>The created geometry</returns>
		public Geometry CreateIcosahedron(Icosahedron descriptor, bool buildTangents, out System.IDisposable resourceDisposer)
		{
			var appender = appenderPool.Acquire();
			var builder = new IcosahedronBuilder();
			builder.Construct(descriptor, appender.AppendVertex, appender.AppendTriangle);
			
			var geometry = FromTriangleAppender(appender, buildTangents, out resourceDisposer);
			// Recycle only after the geometry is built from the appender's data.
			appenderPool.Recycle(appender);
			return geometry;
		}
		
		/// <summary>
		/// Creates a ico sphere
		/// </summary>
		/// <param name="descriptor">The ico sphere descriptor</param>
		/// <param name="buildTangents">If set the tangents will be computed automatically</param>
		/// <param name="resourceDisposer">Resource disposer</param>
		/// <returns>The created geometry</returns>
		public Geometry CreateIcoSphere(IcoSphere descriptor, bool buildTangents, out System.IDisposable resourceDisposer)
		{
			var appender = appenderPool.Acquire();
			var builder = new IcoSphereBuilder();
			builder.Construct(descriptor, appender.AppendVertex, appender.AppendTriangle);
			
			var geometry = FromTriangleAppender(appender, buildTangents, out resourceDisposer);
			// Recycle only after the geometry is built from the appender's data.
			appenderPool.Recycle(appender);
			return geometry;
		}
		
		/// <summary>
		/// Creates a octahedron
		/// </summary>
		/// <param name="descriptor">The octahedron descriptor</param>
		/// <param name="buildTangents">If set the tangents will be computed automatically</param>
		/// <param name="resourceDisposer">Resource disposer</param>
		/// <returns>The created geometry</returns>
		public Geometry CreateOctahedron(Octahedron descriptor, bool buildTangents, out System.IDisposable resourceDisposer)
		{
			var appender = appenderPool.Acquire();
			var builder = new OctahedronBuilder();
			builder.Construct(descriptor, appender.AppendVertex, appender.AppendTriangle);
			
			var geometry = FromTriangleAppender(appender, buildTangents, out resourceDisposer);
			// Recycle only after the geometry is built from the appender's data.
			appenderPool.Recycle(appender);
			return geometry;
		}
		
		/// <summary>
		/// Creates a quad geometry
		/// </summary>
		/// <param name="descriptor">The quad descriptor</param>
		/// <param name="buildTangents">If set the tangents will be computed automatically</param>
		/// <param name="resourceDisposer">Resource disposer</param>
		/// <returns>The created geometry</returns>
		public Geometry CreateQuad(Quad descriptor, bool buildTangents, out System.IDisposable resourceDisposer)
		{
			var appender = appenderPool.Acquire();
			var builder = new QuadBuilder();
			builder.Construct(descriptor, appender.AppendVertex, appender.AppendTriangle);
			
			var geometry = FromTriangleAppender(appender, buildTangents, out resourceDisposer);
			// Recycle only after the geometry is built from the appender's data.
			appenderPool.Recycle(appender);
			return geometry;
		}
		
		/// <summary>
		/// Creates a rounded rectangle
		/// </summary>
		/// <param name="descriptor">The rectangle descriptor</param>
		/// <param name="buildTangents">If set the tangents will be computed automatically</param>
		/// <param name="resourceDisposer">Resource disposer</param>
		/// <returns>The created geometry</returns>
		public Geometry CreateRoundedRectangle(RoundRectangle descriptor, bool buildTangents, out System.IDisposable resourceDisposer)
		{
			var appender = appenderPool.Acquire();
			var builder = new RoundRectangleBuilder();
			builder.Construct(descriptor, appender.AppendVertex, appender.AppendTriangle);
			
			var geometry = FromTriangleAppender(appender, buildTangents, out resourceDisposer);
			// Recycle only after the geometry is built from the appender's data.
			appenderPool.Recycle(appender);
			return geometry;
		}
		
		/// <summary>
		/// Creates a rounded rectangle on the ZY plane
		/// </summary>
		/// <param name="descriptor">The rectangle descriptor</param>
		/// <param name="buildTangents">If set the tangents will be computed automatically</param>
		/// <param name="resourceDisposer">Resource disposer</param>
		/// <returns>The created geometry</returns>
		public Geometry CreateRoundedRectangleZ(RoundRectangleZ descriptor, bool buildTangents, out System.IDisposable resourceDisposer)
		{
			var appender = appenderPool.Acquire();
			var builder = new RoundRectangleZBuilder();
			builder.Construct(descriptor, appender.AppendVertex, appender.AppendTriangle);
			
			var geometry = FromTriangleAppender(appender, buildTangents, out resourceDisposer);
			// Recycle only after the geometry is built from the appender's data.
			appenderPool.Recycle(appender);
			return geometry;
		}
		
		/// <summary>
		/// Creates a sphere
		/// </summary>
		/// <param name="descriptor">The sphere descriptor</param>
		/// <param name="buildTangents">If set the tangents will be computed automatically</param>
		/// <param name="resourceDisposer">Resource disposer</param>
		/// <returns>The created geometry</returns>
		public Geometry CreateSphere(Sphere descriptor, bool buildTangents, out System.IDisposable resourceDisposer)
		{
			var appender = appenderPool.Acquire();
			var builder = new SphereBuilder();
			builder.Construct(descriptor, appender.AppendVertex, appender.AppendTriangle);
			
			var geometry = FromTriangleAppender(appender, buildTangents, out resourceDisposer);
			// Recycle only after the geometry is built from the appender's data.
			appenderPool.Recycle(appender);
			return geometry;
		}
		
		/// <summary>
		/// Creates a tetrahedron
		/// </summary>
		/// <param name="descriptor">The tetrahedron descriptor</param>
		/// <param name="buildTangents">If set the tangents will be computed automatically</param>
		/// <param name="resourceDisposer">Resource disposer</param>
		/// <returns>The created geometry</returns>
		public Geometry CreateTetrahedron(Tetrahedron descriptor, bool buildTangents, out System.IDisposable resourceDisposer)
		{
			var appender = appenderPool.Acquire();
			var builder = new TetrahedronBuilder();
			builder.Construct(descriptor, appender.AppendVertex, appender.AppendTriangle);
			
			var geometry = FromTriangleAppender(appender, buildTangents, out resourceDisposer);
			// Recycle only after the geometry is built from the appender's data.
			appenderPool.Recycle(appender);
			return geometry;
		}
		
		/// <summary>
		/// Creates a torus
		/// </summary>
		/// <param name="descriptor">The torus descriptor</param>
		/// <param name="buildTangents">If set the tangents will be computed automatically</param>
		/// <param name="resourceDisposer">Resource disposer</param>
		/// <returns>The created geometry</returns>
		public Geometry CreateTorus(Torus descriptor, bool buildTangents, out System.IDisposable resourceDisposer)
		{
			var appender = appenderPool.Acquire();
			var builder = new TorusBuilder();
			builder.Construct(descriptor, appender.AppendVertex, appender.AppendTriangle);
			
			var geometry = FromTriangleAppender(appender, buildTangents, out resourceDisposer);
			// Recycle only after the geometry is built from the appender's data.
			appenderPool.Recycle(appender);
			return geometry;
		}
		
		/// <summary>
		/// Creates a triangle geometry
		/// </summary>
		/// <param name="descriptor">The triangle descriptor</param>
		/// <param name="buildTangents">If set the tangents will be computed automatically</param>
		/// <param name="resourceDisposer">Resource disposer</param>
		/// <returns>The created geometry</returns>
		public Geometry CreateTriangle(Triangle descriptor, bool buildTangents, out System.IDisposable resourceDisposer)
		{
			var appender = appenderPool.Acquire();
			var builder = new TriangleBuilder();
			builder.Construct(descriptor, appender.AppendVertex, appender.AppendTriangle);
			
			var geometry = FromTriangleAppender(appender, buildTangents, out resourceDisposer);
			// Recycle only after the geometry is built from the appender's data.
			appenderPool.Recycle(appender);
			return geometry;
		}
	}
}
