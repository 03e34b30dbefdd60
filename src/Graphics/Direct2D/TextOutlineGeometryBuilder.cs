namespace SeldaVik.Graphics.Direct2D
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using SharpDX;
    using SharpDX.DirectWrite;
    using SharpDX.Mathematics.Interop;
    using SharpDX.Direct2D1;

    /// <summary>
    /// Text outline geometry builder.
    /// </summary>
    [ComVisible(false)]
    public class TextOutlineGeometryBuilder : TextRendererBase
    {
        
        List<Geometry> geometries = new List<Geometry>();
        
        /// <summary>
        /// Gets the geometries.
        /// </summary>
        /// <value>
        /// The geometries.
        /// </value>
        public IReadOnlyList<Geometry> Geometries { 
            get
            {
                return geometries;
            }
        }
        
        /// <summary>
        /// Gets the combined geometry.
        /// </summary>
        /// <returns>
        /// The combined geometry.
        /// </returns>
        public Geometry GetCombinedGeometry() 
        {
            // The combined path is not stored in geometries, so the caller owns it and must
            // dispose it; with no geometries the result is an empty path.
            var path = new PathGeometry(d2dFactory);

            using (var geoSink = path.Open())
            {
                geoSink.Close();
            }

            // Combine reads a closed path, so each union is written into a new path that then
            // takes the place of the one before it.
            for (int i = 0; i < geometries.Count; i++)
            {
                var union = new PathGeometry(d2dFactory);
                using (var geoSink = union.Open())
                {
                    path.Combine(geometries[i], CombineMode.Union, geoSink);
                    geoSink.Close();
                }
                path.Dispose();
                path = union;
            }

            return path;
        }

        /// <summary>
        /// The d2d factory.
        /// </summary>
        private readonly SharpDX.Direct2D1.Factory1 d2dFactory;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="TextOutlineGeometryBuilder"/> class.
        /// </summary>
        /// <param name='d2dFactory'>
        /// D2d factory.
        /// </param>
        public TextOutlineGeometryBuilder(SharpDX.Direct2D1.Factory1 d2dFactory)
        {
            if (d2dFactory == null)
            {
                throw new ArgumentNullException("d2dFactory");
            }

            this.d2dFactory = d2dFactory;
        }

        /// <summary>
        /// Parses glyph runs.
        /// </summary>
        /// <returns>
        /// The glyph run.
        /// </returns>
        /// <param name='clientDrawingContext'>
        /// Client drawing context.
        /// </param>
        /// <param name='baselineOriginX'>
        /// Baseline origin x.
        /// </param>
        /// <param name='baselineOriginY'>
        /// Baseline origin y.
        /// </param>
        /// <param name='measuringMode'>
        /// Measuring mode.
        /// </param>
        /// <param name='glyphRun'>
        /// Glyph run.
        /// </param>
        /// <param name='glyphRunDescription'>
        /// Glyph run description.
        /// </param>
        /// <param name='clientDrawingEffect'>
        /// Client drawing effect.
        /// </param>
        public override SharpDX.Result DrawGlyphRun(object clientDrawingContext, float baselineOriginX, float baselineOriginY, SharpDX.Direct2D1.MeasuringMode measuringMode, SharpDX.DirectWrite.GlyphRun glyphRun, SharpDX.DirectWrite.GlyphRunDescription glyphRunDescription, SharpDX.ComObject clientDrawingEffect)
        {
            // An empty run adds no geometry, so Geometries holds only runs that have glyphs.
            if (glyphRun.Indices.Length == 0)
            {
                return Result.Ok;
            }

            using (var path = new PathGeometry(d2dFactory))
            {
                using (var geoSink = path.Open())
                {
                    glyphRun.FontFace.GetGlyphRunOutline(
                        glyphRun.FontSize,
                        glyphRun.Indices,
                        glyphRun.Advances,
                        glyphRun.Offsets,
                        glyphRun.IsSideways,
                        glyphRun.BidiLevel % 2 == 1,
                        geoSink
                    );
                    geoSink.Close();

                    // The outline is built around the origin and moved onto the run's baseline, so
                    // each stored geometry sits where the text layout placed it.
                    TransformedGeometry geo = new TransformedGeometry(d2dFactory, path,
                        Matrix3x2.Translation(baselineOriginX, baselineOriginY));

                    // Store the path object for later use
                    geometries.Add(geo);
                }
            }

            // Ok then
            return Result.Ok;
        }

        /// <summary>
        /// Draws the strikethrough.
        /// </summary>
        /// <returns>
        /// The strikethrough.
        /// </returns>
        /// <param name='clientDrawingContext'>
        /// Client drawing context.
        /// </param>
        /// <param name='baselineOriginX'>
        /// Baseline origin x.
        /// </param>
        /// <param name='baselineOriginY'>
        /// Baseline origin y.
        /// </param>
        /// <param name='strikethrough'>
        /// Strikethrough.
        /// </param>
        /// <param name='clientDrawingEffect'>
        /// Client drawing effect.
        /// </param>
        public override SharpDX.Result DrawStrikethrough(object clientDrawingContext, float baselineOriginX, float baselineOriginY, ref Strikethrough strikethrough, SharpDX.ComObject clientDrawingEffect)
        {
            // Create a rectangle to represent the strikethrough.
            using(var path = new PathGeometry(d2dFactory)) {
                using(var sink = path.Open())
                {
                    // The rectangle is Width wide and Thickness tall, starting Offset below the
                    // baseline at x = 0.
                    var pt = new RawVector2(0, strikethrough.Offset);
                    sink.BeginFigure(pt, FigureBegin.Filled);
                    pt.X += strikethrough.Width;
                    sink.AddLine(pt);
                    pt.Y += strikethrough.Thickness;
                    sink.AddLine(pt);
                    pt.X -= strikethrough.Width;
                    sink.AddLine(pt);
                    sink.EndFigure(FigureEnd.Closed);
                    sink.Close();

                    // Transform and store the rectangle for later use.
                    var matrix = Matrix3x2.Translation(baselineOriginX, baselineOriginY);
                    var geo = new TransformedGeometry(d2dFactory, path, matrix);
                    // Only the transformed geometry is kept; the builder disposes it in Dispose.
                    geometries.Add(geo);
                }
            }

            return Result.Ok;
        }

        /// <summary>
        /// Draws the underline.
        /// </summary>
        /// <returns>
        /// The underline.
        /// </returns>
        /// <param name='clientDrawingContext'>
        /// Client drawing context.
        /// </param>
        /// <param name='baselineOriginX'>
        /// Baseline origin x.
        /// </param>
        /// <param name='baselineOriginY'>
        /// Baseline origin y.
        /// </param>
        /// <param name='underline'>
        /// Underline.
        /// </param>
        /// <param name='clientDrawingEffect'>
        /// Client drawing effect.
        /// </param>
        public override SharpDX.Result DrawUnderline(object clientDrawingContext, float baselineOriginX, float baselineOriginY, ref Underline underline, SharpDX.ComObject clientDrawingEffect)
        {
            // Create a rectangle to represent the underline.
            using (var path = new PathGeometry(d2dFactory))
            {
                using (var sink = path.Open())
                {
                    // Same rectangle as the strikethrough: Width by Thickness, Offset from the
                    // baseline.
                    var pt = new RawVector2(0, underline.Offset);
                    sink.BeginFigure(pt, FigureBegin.Filled);
                    pt.X += underline.Width;
                    sink.AddLine(pt);
                    pt.Y += underline.Thickness;
                    sink.AddLine(pt);
                    pt.X -= underline.Width;
                    sink.AddLine(pt);
                    sink.EndFigure(FigureEnd.Closed);
                    sink.Close();

                    // Transform and store the rectangle for later use.
                    var matrix = Matrix3x2.Translation(baselineOriginX, baselineOriginY);
                    var geo = new TransformedGeometry(d2dFactory, path, matrix);
                    geometries.Add(geo);
                }
            }

            return Result.Ok;
        }

        /// <summary>
        /// Gets the current transform.
        /// </summary>
        /// <returns>
        /// The current transform.
        /// </returns>
        /// <param name='clientDrawingContext'>
        /// Client drawing context.
        /// </param>
        public override RawMatrix3x2 GetCurrentTransform(object clientDrawingContext)
        {
            // Outlines are produced in layout coordinates; placement comes only from the baseline
            // translation in each draw call.
            return Matrix3x2.Identity;
        }

        /// <summary>
        /// Determines whether this instance is pixel snapping disabled the specified clientDrawingContext.
        /// </summary>
        /// <returns>
        /// <c>true</c> if this instance is pixel snapping disabled the specified clientDrawingContext; otherwise,
        /// <c>false</c>.
        /// </returns>
        /// <param name='clientDrawingContext'>
        /// Client drawing context.
        /// </param>
        public override bool IsPixelSnappingDisabled(object clientDrawingContext)
        {
            // Snapping off keeps outline coordinates as laid out instead of rounding them to
            // pixels.
            return true;
        }

        /// <summary>
        /// Gets the pixels per dip.
        /// </summary>
        /// <returns>
        /// The pixels per dip.
        /// </returns>
        /// <param name='clientDrawingContext'>
        /// Client drawing context.
        /// </param>
        public override float GetPixelsPerDip(object clientDrawingContext)
        {
            // One pixel per DIP leaves sizes unscaled, so outlines come out in DIPs.
            return 1.0f;
        }

        /// <summary>
        /// Release geometries specified by the disposing flag.
        /// </summary>
        /// <param name="disposing">If set to <c>true</c> disposing.</param>
        protected override void Dispose(bool disposing)
        {
            // Every stored geometry is released here, so references taken from Geometries are
            // invalid after disposal.
            for (int i = 0; i < geometries.Count; i++)
            {
                geometries[i].Dispose();
            }
            geometries.Clear();
            
            base.Dispose(disposing);
        }
    }
}
