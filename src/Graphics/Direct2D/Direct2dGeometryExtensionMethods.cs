/*
 * Derives new Direct2D geometries from existing ones and streams outlines into extrusion sinks.
 * FlattenToLines, Outline and Widen follow one pattern: make an empty PathGeometry on the source's
 * factory, open its sink, let Direct2D write the derived figures into it, close it and return it.
 * The caller owns and must dispose the result. The WriteToSinks methods feed the outlined geometry
 * as line segments to an outline sink and as triangles to a tessellation sink.
 */
using Sn = System.Numerics;
using SharpDX.Direct2D1;
using SharpDX;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct2D
{
    [ComVisible(false)]
    public static class Direct2dGeometryExtensionMethods
    {
        public static Geometry FlattenToLines(this Geometry geometry, float tolerance)
        {
            var pathGeometry = new PathGeometry(geometry.Factory);
            using (var sink = pathGeometry.Open())
            {
                geometry.Simplify(GeometrySimplificationOption.Lines, tolerance, sink);
                // The sink must be closed before the path geometry can be used or returned.
                sink.Close();
            }

            return pathGeometry;
        }

        public static Geometry Outline(this Geometry geometry, float tolerance)
        {
            var pathGeometry = new PathGeometry(geometry.Factory);
            using (var sink = pathGeometry.Open())
            {
                geometry.Outline(tolerance, sink);
                sink.Close();
            }

            return pathGeometry;
        }

        public static Geometry Widen(this Geometry geometry, float tolerance, float strokeWidth, StrokeStyle strokeStyle)
        {
            var pathGeometry = new PathGeometry(geometry.Factory);
            using (var sink = pathGeometry.Open())
            {
                // A null stroke style selects the overload without one, which widens with a plain
                // solid stroke.
                if (strokeStyle != null)
                {
                    geometry.Widen(strokeWidth, strokeStyle, tolerance, sink);
                }
                else
                {
                    geometry.Widen(strokeWidth, tolerance, sink);
                }
                sink.Close();
            }

            return pathGeometry;
        }

        public static Geometry Transform(this Geometry geometry, SharpDX.Matrix3x2 transform)
        {
            // The result references the source geometry rather than copying its figures.
            return new TransformedGeometry(geometry.Factory, geometry, (SharpDX.Mathematics.Interop.RawMatrix3x2)transform);
        }

        public static void WriteToSinks(this TextOutlineGeometryBuilder outlineBuilder, ExtrudedTesselationSink insideSink, ExtrudedGeometryOutlineSink outlineSink, float tolerance)
        {
            foreach (var geometry in outlineBuilder.Geometries)
            {
                using (var flattenedGeometry = geometry.FlattenToLines(tolerance))
                using (var outlineGeometry = geometry.Outline(tolerance))
                {
                    // Either sink may be null, and that output is then skipped. The temporary
                    // geometries are disposed after each source geometry is written.
                    if (outlineSink != null)
                        outlineGeometry.Simplify(GeometrySimplificationOption.Lines, outlineSink);


                    if (insideSink != null)
                        outlineGeometry.Tessellate(insideSink);

                }
            }
        }

        public static void WriteToSinks(Geometry geometry, ExtrudedTesselationSink insideSink, ExtrudedGeometryOutlineSink outlineSink, float tolerance)
        {
            using (var flattenedGeometry = geometry.FlattenToLines(tolerance))
            using (var outlineGeometry = geometry.Outline(tolerance))
            {
                if (outlineSink != null)
                    outlineGeometry.Simplify(GeometrySimplificationOption.Lines, outlineSink);

                if (insideSink != null)
                    outlineGeometry.Tessellate(insideSink);
            }
        }
    }
}
