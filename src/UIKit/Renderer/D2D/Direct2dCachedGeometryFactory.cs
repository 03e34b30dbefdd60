/*
 * Builds Direct2D path geometries from arrays of Path objects and hands them out as cached
 * geometry handles. CreatePath opens one geometry sink, adds one figure per Path starting at its
 * start position plus origin, maps each element to a line or Bezier segment, closes the sink, and
 * wraps the geometry in a Direct2dCachedGeometry. Release casts the handle back to that wrapper
 * and disposes it, so only handles from this factory can be released here.
 */
using SharpDX.Direct2D1;
using SharpDX.Mathematics.Interop;
using SeldaVik.Core;
using SeldaVik.Hud.Base.Rendering;
using SeldaVik.Hud.Base.Shapes;
using SeldaVik.Hud.Base.Text;

namespace SeldaVik.UIKit.Renderer.D2D
{
	/// <summary>
	/// Direct2D <see cref="ICachedGeometryFactory"/> implementation
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class Direct2dCachedGeometryFactory : ICachedGeometryFactory
	{
		private Factory d2dfactory;
		
		public Direct2dCachedGeometryFactory(Factory d2dfactory)
		{
			if (d2dfactory == null)
				throw new System.ArgumentNullException("d2dfactory");
			
			this.d2dfactory = d2dfactory;
		}
		
		public ICachedGeometry CreatePath(SharpDX.Vector2 origin, Path[] pathData)
		{
			var g = new PathGeometry(this.d2dfactory);
			
			using (var sink = g.Open())
			{
				for (int i = 0; i < pathData.Length; i++)
				{
					var p = pathData[i];
					// Filled paths begin a filled figure; every other shape kind begins a hollow
					// one.
					sink.BeginFigure(origin + p.StartPosition, p.ShapeKind == PathShapeKind.Filled ? FigureBegin.Filled : FigureBegin.Hollow);
					var elems = p.PathElements;
					for (int j = 0; j < elems.Length; j++)
					{
						var e = elems[j];
						// Element kinds not matched below add no segment, so the figure simply
						// continues from its previous point.
						switch (e.Kind)
						{
							case PathElementKind.Line:
								sink.AddLine(e.To);
								break;
							case PathElementKind.QuadraticBezier:
								// A quadratic segment uses only the first control point; the cubic
								// case below uses both.
								sink.AddQuadraticBezier(new QuadraticBezierSegment() { Point1 = e.ControlPoint1, Point2 = e.To });
								break;
							case PathElementKind.CubicBezier:
								sink.AddBezier(new BezierSegment() { Point1 = e.ControlPoint1, Point2 = e.ControlPoint2, Point3 = e.To });
								break;
						}
					}
					sink.EndFigure(p.IsClosed ? FigureEnd.Closed : FigureEnd.Open);
				}
				sink.Close();
			}
			
			// The sink is closed before the geometry is wrapped; the caller
			// owns the result and gives it back through Release.
			return new Direct2dCachedGeometry(g);
		}
		
		public void Release(ICachedGeometry geometry)
		{
			((Direct2dCachedGeometry)geometry).Dispose();
		}
	}
	
	/// <summary>
	/// Cached geometry for Direct2D <see cref="ICachedGeometry"/>
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class Direct2dCachedGeometry : ICachedGeometry, System.IDisposable
	{
		private Geometry geometry;
		
		public Direct2dCachedGeometry(Geometry geometry)
		{
			if (geometry == null)
				throw new System.ArgumentNullException("geometry");
			
			this.geometry = geometry;
		}
		
		public void Dispose()
		{
			// SafeDispose also nulls the field, so calling Dispose a second time does nothing.
			Utilities.SafeDispose(ref geometry);
		}
	}
}
