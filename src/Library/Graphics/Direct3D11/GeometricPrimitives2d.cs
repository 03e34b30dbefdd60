/*
 * Builds two-dimensional meshes on a Direct3D11 device from node inputs. Each builder first calls
 * Dispose to release the resource held from the previous build, fills a description object from
 * the core geometry namespace with its parameters, and passes it to one of the device's factories.
 * The factory returns the geometry and also writes the resource to keep into the shared geometry
 * field through an out parameter. Because all builders share that one field, the class holds at
 * most one such resource at a time, and running any builder releases whatever an earlier call left
 * there. BezierSurface differs from the other builders by taking its control points and texture
 * coordinates from a surface object on a fixed four by four grid.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Maths.Surfaces;

using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    #region GemeotricPrimitives2d
    /// <summary>
    /// Builds 2D mesh nodes; only the last geometry created is kept, and it is released before the
    /// next build and on disposal.
    /// </summary>
    [ServiceImporter]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class GeometricPrimitives2d : IDisposable
    {
        /// <summary>
        /// Every builder reaches its factory through this device; it is set once in the constructor
        /// and never replaced.
        /// </summary>
        SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Owns the most recently created geometry; every builder overwrites it through its out
        /// parameter.
        /// </summary>
        IDisposable geometry;

        /// <summary>
        /// The device is checked here, so no builder checks it again before using its factories.
        /// </summary>
        public GeometricPrimitives2d(SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) { throw new ArgumentNullException("graphicsDevice"); }

            this.graphicsDevice = graphicsDevice;
        }

        #region meshes

        /// <summary>
        /// Rectangle has only a size, a plane axis and a tangent switch; tangents are built only
        /// when buildTangents is true.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.primitives.rectangle", "Rectangle", "Direct3D11", SubCategory = "Geometry", Author = "nodeauthor", Help = "")]
        [Operator(false)]
        [IfAnyChanged]
        public SeldaVik.Graphics.Direct3D11.Geometry Rectangle(
            [Default(1.0f)] Vector2 size,
            PlaneAxis planeAxis = PlaneAxis.XY,
            bool buildTangents = false)
        {
            // Releases the previous mesh first, since the factory replaces the held resource and
            // the old one would otherwise stay alive.
            Dispose();
            Core.Graphics.Geometry.Quad quad = new Core.Graphics.Geometry.Quad(size);
            // The plane axis is set after construction because the Quad constructor takes only the
            // size.
            quad.PlaneAxis = planeAxis;

            // The factory both returns the mesh and stores its resource in geometry, which the
            // next builder call or Dispose releases.
            return graphicsDevice.GeometryFactory.CreateQuad(quad, buildTangents, out geometry);
        }

        /// <summary>
        /// RectangleArray uses QuadGeometryFactory instead of GeometryFactory, returns a
        /// QuadGeometry and has no tangent option.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.primitives.rectanglearray", "RectangleArray", "Direct3D11", SubCategory = "Geometry", Author = "nodeauthor", Help = "")]
        [Operator(false)]
        [IfAnyChanged]
        public SeldaVik.Graphics.Direct3D11.QuadGeometry RectangleArray(
            [Default(1.0f)] Vector2 size,
            [Default(1)] int count,
            PlaneAxis planeAxis = PlaneAxis.XY)
        {
            Dispose();
            Core.Graphics.Geometry.Quad quad = new Core.Graphics.Geometry.Quad(size);
            quad.PlaneAxis = planeAxis;

            // count is passed to the factory unchanged, with no range check in this method.
            return graphicsDevice.QuadGeometryFactory.CreateRectangleArray(quad, count, out geometry);
        }

        /// <summary>
        /// Grid is the only builder here with a panel type; the remaining inputs go into the
        /// description unchanged.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.primitives.grid", "Grid", "Direct3D11", SubCategory = "Geometry", Author = "nodeauthor", Help = "")]
        [Operator(false)]
        [IfAnyChanged]
        public SeldaVik.Graphics.Direct3D11.Geometry Grid(
            [Default(1.0f)] Vector2 size,
            [Default(16)] int resolutionX,
            [Default(16)] int resolutionY,
            PlaneAxis planeAxis = PlaneAxis.XY,
            Core.Graphics.Geometry.Grid.PanelType panelType = Core.Graphics.Geometry.Grid.PanelType.Default,
            bool buildTangents = false)
        {
            Dispose();
            Core.Graphics.Geometry.Grid grid = new Core.Graphics.Geometry.Grid()
            {
                PlaneAxis = planeAxis, Size = size, ResolutionX = resolutionX, ResolutionY = resolutionY, Panel = panelType
            };

            // resolutionX and resolutionY reach the factory exactly as given, so any limits on
            // them are left to the factory.
            return graphicsDevice.GeometryFactory.CreateGrid(grid, buildTangents, out geometry);
        }

        [Metadata("flt.library.graphics.direct3d11.primitives.icogrid", "IcoGrid", "Direct3D11", SubCategory = "Geometry", Author = "nodeauthor", Help = "")]
        [Operator(false)]
        [IfAnyChanged]
        public SeldaVik.Graphics.Direct3D11.Geometry IcoGrid(
            [Default(1.0f)] Vector2 size,
            [Default(16)] int resolutionX,
            [Default(16)] int resolutionY,
            PlaneAxis planeAxis = PlaneAxis.XY,
            bool buildTangents = false)
        {
            // IcoGrid takes the same size, resolution and plane inputs as Grid, but it has no
            // panel type.
            Dispose();

            SeldaVik.Core.Graphics.Geometry.IcoGrid grid = new Core.Graphics.Geometry.IcoGrid()
            {
                PlaneAxis = planeAxis, Size = size, ResolutionX = resolutionX, ResolutionY = resolutionY
            };
            return graphicsDevice.GeometryFactory.CreateIcoGrid(grid, buildTangents, out geometry);
        }

        /// <summary>
        /// Disc copies cycles, both radii, phase and resolution into the description, and
        /// flatTexture becomes its Flat setting.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.primitives.disc", "Disc", "Direct3D11", SubCategory = "Geometry", Author = "nodeauthor", Help = "")]
        [Operator(false)]
        [IfAnyChanged]
        public SeldaVik.Graphics.Direct3D11.Geometry Disc(
            [Default(1.0f)] float cycles,
            [Default(1.0f)] float outerRadius,
            float innerRadius,
            float phase,
            [Default(32)] int resolution,
            bool flatTexture,
            bool buildTangents = false)
        {
            Dispose();
            Core.Graphics.Geometry.Disc disc = new Core.Graphics.Geometry.Disc()
            {
                Cycles = cycles, Flat = flatTexture, InnerRadius = innerRadius, Phase = phase, Resolution = resolution, OuterRadius = outerRadius
            };

            return graphicsDevice.GeometryFactory.CreateDisc(disc, buildTangents, out geometry);
        }

        /// <summary>
        /// Superformula2d takes the same ring inputs as Disc, plus the shape parameters a, b, m,
        /// n1, n2 and n3, which map to A, B, M, N1, N2 and N3.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.primitives.superformula2d", "Superformula2d", "Direct3D11", SubCategory = "Geometry", Author = "nodeauthor", Help = "")]
        [Operator(false)]
        [IfAnyChanged]
        public SeldaVik.Graphics.Direct3D11.Geometry Superformula2d(
            [Default(1.0f)] float a,
            [Default(1.0f)] float b,
            [Default(0.0f)] float m,
            [Default(1.0f)] float n1,
            [Default(1.0f)] float n2,
            [Default(1.0f)] float n3,
            [Default(1.0f)] float cycles,
            [Default(1.0f)] float outerRadius,
            float innerRadius,
            float phase,
            [Default(32)] int resolution,
            bool flatTexture,
            bool buildTangents = false)
        {
            // The release comes first so that the old mesh is freed even if building the new one
            // fails.
            Dispose();

            Core.Graphics.Geometry.Superformula2d formula2d = new Core.Graphics.Geometry.Superformula2d()
            {
                Cycles = cycles,
                Flat = flatTexture,
                InnerRadius = innerRadius,
                OuterRadius = outerRadius,
                Phase = phase,
                Resolution = resolution,
                A = a,
                B = b,
                M = m,
                N1 = n1,
                N2 = n2,
                N3 = n3
            };

            return graphicsDevice.GeometryFactory.CreateSuperformula2d(formula2d, buildTangents, out geometry);
        }

        /// <summary>
        /// RoundedRectangle takes its defaults as ordinary optional parameters rather than Default
        /// attributes, for example eight segments per corner and the center enabled.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.primitives.roundedrectangle", "RoundedRectangle", "Direct3D11", SubCategory = "Geometry", Author = "nodeauthor", Help = "")]
        [Operator(false)]
        [IfAnyChanged]
        public SeldaVik.Graphics.Direct3D11.Geometry RoundedRectangle(
            Vector2 innerRadius,
            float outerRadius = 1.0f,
            int cornerResolution = 8,
            bool enableCenter = true,
            bool buildTangents = false)
        {
            Dispose();
            Core.Graphics.Geometry.RoundRectangle roundRect = new Core.Graphics.Geometry.RoundRectangle()
            {
                CornerResolution = cornerResolution, EnableCenter = enableCenter, InnerRadius = innerRadius, OuterRadius = outerRadius
            };

            return graphicsDevice.GeometryFactory.CreateRoundedRectangle(roundRect, buildTangents, out geometry);
        }

        /// <summary>
        /// BezierPatch runs through the Apply flow control instead of IfAnyChanged, so it rebuilds
        /// only when triggered.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.primitives.bezierPatch2d", "BezierPatch", "Direct3D11", SubCategory = "Geometry", Author = "nodeauthor", Help = "")]
        [Operator(false)]
        [FlowControl("Apply", true)]
        public SeldaVik.Graphics.Direct3D11.Geometry BezierPatch(
            Spread<Vector2> controlPoints,
            int controlResolutionX = 2,
            int controlResolutionY = 2,
            int subDivisionLevelX = 16, 
            int subDivisionLevelY = 16,
            bool absolute = false,
            bool buildTangents = false)
        {
            // Dispose runs before the points are copied, so each triggered build first drops the
            // previous mesh.
            Dispose();

            // Exactly controlResolutionX times controlResolutionY points are copied, for example 2
            // by 2 takes the first 4 points; extra input points are ignored.
            Vector2[] pts = new Vector2[controlResolutionX * controlResolutionY];
            for (int i = 0;i < pts.Length;i++)
            {
                // Indexing relies on the spread's own handling of indices beyond its slice count.
                pts[i] = controlPoints[i];
            }

            // The subdivision levels become the patch resolution, and absolute passes through
            // unchanged to select how the control points are read.
            Core.Graphics.Geometry.BezierPatch2d patch = new Core.Graphics.Geometry.BezierPatch2d()
            {
                ControlResolutionX = controlResolutionX,
                ControlResolutionY = controlResolutionY,
                ResolutionX = subDivisionLevelX,
                ResolutionY = subDivisionLevelY,
                ControlPoints = pts,
                Absolute = absolute
            };
            
            // This is the same factory call BezierSurface uses, so both nodes build through one
            // patch path.
            return graphicsDevice.GeometryFactory.CreateBezierPatch(patch, buildTangents, out geometry);
        }

        /// <summary>
        /// BezierSurface carries neither IfAnyChanged nor a FlowControl attribute, unlike the other
        /// builders here.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.primitives.bezierSurface", "BezierSurface", "Direct3D11", SubCategory = "Geometry", Author = "nodeauthor", Help = "")]
        [Operator(false)]
        public SeldaVik.Graphics.Direct3D11.Geometry BezierSurface(
            BicubicBezierSurface surface,
            bool buildTangents = false)
        {
            // Disposing before the null check means a null surface also clears the previous mesh
            // and returns null.
            Dispose();

            if (surface == null) return null;
            

            // The control grid is fixed at 4 by 4 for a bicubic surface, so 16 control points
            // describe the patch, and Absolute is always true here.
            Core.Graphics.Geometry.BezierPatch2d patch = new Core.Graphics.Geometry.BezierPatch2d()
            {
                ControlResolutionX = 4,
                ControlResolutionY = 4,
                ResolutionX = surface.SubdivisionLevelX,
                ResolutionY = surface.SubdivisionLevelY,
                ControlPoints = surface.ControlPoints,
                Absolute = true
            };

            // The four texture coordinates of the surface are copied one by one into the patch.
            patch.TextureCoordinates[0] = surface.TextureCoordinates[0];
            patch.TextureCoordinates[1] = surface.TextureCoordinates[1];
            patch.TextureCoordinates[2] = surface.TextureCoordinates[2];
            patch.TextureCoordinates[3] = surface.TextureCoordinates[3];


            // The subdivision levels come from the surface itself, not from node inputs.
            return graphicsDevice.GeometryFactory.CreateBezierPatch(patch, buildTangents, out geometry);
        }

        #endregion

        /// <summary>
        /// Dispose is public through IDisposable, and each builder also calls it before creating a
        /// new mesh.
        /// </summary>
        public void Dispose()
        {
            // Clearing the field makes a second Dispose call do nothing, so the builders can call
            // it freely.
            if (geometry != null)
            {
                geometry.Dispose();
                // Only this class's field is cleared; a geometry already returned to a caller is
                // still the same object and is not replaced here.
                geometry = null;
            }
        }
    }
    #endregion GemeotricPrimitives2d
}
