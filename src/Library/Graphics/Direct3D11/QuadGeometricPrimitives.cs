/*
 * Builds quad-based geometry for Direct3D 11 the same way GeometricPrimitives3d builds triangle
 * geometry. Each method releases the resource it kept from the previous build, fills a descriptor
 * from SeldaVik.Core.Graphics.Geometry, and asks the device's QuadGeometryFactory for a
 * QuadGeometry. The factory writes the new disposable resource into the shared field. Disposing
 * the instance releases whichever resource was built last.
 */
using System;
using System.Runtime.InteropServices;

using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Device = SharpDX.Direct3D11.Device;

using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Core.Attributes;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    /// <summary>
    /// Holds at most one live quad geometry resource, which is shared by Rectangle, Box, Grid and
    /// Sphere.
    /// </summary>
    [ServiceImporter]
    [ComVisible(false)]
    public class QuadGeometricPrimitives : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Set through the factory's out parameter on each build and cleared by Dispose.
        /// </summary>
        private IDisposable geometry;

        public QuadGeometricPrimitives(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");  
            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.quadprimitives.rectangle", "Rectangle", "Direct3D11", SubCategory = "Geometry.Quad", Author = "daldetro", Help = "")]
        [Operator(false), IfAnyChanged]
        public QuadGeometry Rectangle
        (
            [Default(1f)]
            Vector2 size,

            PlaneAxis planeAxis = PlaneAxis.XY
        )
        {
            // Releases the earlier resource first, because the out argument below overwrites the
            // field.
            Dispose();

            // size goes to the constructor, and planeAxis chooses the plane the quad lies in, XY
            // by default.
            var quad = new SeldaVik.Core.Graphics.Geometry.Quad(size) { PlaneAxis = planeAxis };
            return graphicsDevice.QuadGeometryFactory.CreateQuad(quad, out geometry);
        }

        [Metadata("flt.library.graphics.direct3d11.quadprimitives.box", "Box", "Direct3D11", SubCategory = "Geometry", Author = "daldetro", Help = "")]
        [Operator(false), IfAnyChanged]
        public QuadGeometry Box
        (
            [Default(1f)]
            Vector3 size
        )
        {
            Dispose();
            // Unlike Rectangle and Grid, the box takes no plane axis and no tangent flag.
            var box = new SeldaVik.Core.Graphics.Geometry.Box(size);
            return graphicsDevice.QuadGeometryFactory.CreateBox(box, out geometry);
        }

        //no uv per face
        [Metadata("flt.library.graphics.direct3d11.quadprimitives.grid", "Grid", "Direct3D11", SubCategory = "Geometry.Quad", Author = "daldetro", Help = "")]
        [Operator(false), IfAnyChanged]
        public QuadGeometry Grid
        (
           [Default(1f)]
            Vector2 size,
           	int resolutionX = 16,
            int resolutionY = 16,
            PlaneAxis planeAxis = PlaneAxis.XY,
            SeldaVik.Core.Graphics.Geometry.Grid.PanelType panelType = SeldaVik.Core.Graphics.Geometry.Grid.PanelType.Default

        )
        {
            Dispose();

            // panelType is stored under the property name Panel; the other inputs keep their
            // names.
            var grid = new SeldaVik.Core.Graphics.Geometry.Grid() { PlaneAxis = planeAxis, Size = size, ResolutionX = resolutionX, ResolutionY = resolutionY, Panel = panelType };
            return graphicsDevice.QuadGeometryFactory.CreateGrid(grid, out geometry);
        }

        //top is top
        [Metadata("flt.library.graphics.direct3d11.quadprimitives.sphere", "Sphere", "Direct3D11", SubCategory = "Geometry.Quad", Author = "daldetro", Help = "")]
        [Operator(false), IfAnyChanged]
        public QuadGeometry Sphere
        (
            [Default(0.5f)]
            float radius,
            float cyclesX = 1,
            float cyclesY = 1,
            int resolutionX = 16,
            int resolutionY = 16
        )
        {
            Dispose();

            // The quad sphere copies the same five inputs as the triangle Sphere, but has no
            // buildTangents option.
            var sphere = new SeldaVik.Core.Graphics.Geometry.Sphere() { Radius = radius, CyclesX = cyclesX, CyclesY = cyclesY, ResolutionX = resolutionX, ResolutionY = resolutionY };
            return graphicsDevice.QuadGeometryFactory.CreateSphere(sphere, out geometry);
        }

        /// <summary>
        /// Disposes and clears the kept resource, so a repeated call does nothing and the next
        /// build starts with an empty field.
        /// </summary>
        public void Dispose()
        {
            if (geometry != null)
            {
                geometry.Dispose();
                geometry = null;
            }
        }
    }

}
