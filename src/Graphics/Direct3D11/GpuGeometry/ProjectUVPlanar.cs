/*
 * Writes planar-projected texture coordinates onto GPU geometry. A compute pass reads vertex
 * positions and the min and max bounds, then writes the texcoord attribute. Axis picks the shader
 * variant, which sets the projection plane. Apply returns early when disabled or when the geometry
 * has no texture coordinates. After its own pass it hands the context on to parentModifiers. The
 * constructor creates the Vector4 constant buffer and Dispose frees it.
 */
using System;

using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Geometry;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    public class ProjectUVPlanar : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice = null;
        PlanarProjectUVShaders shaders;
        DynamicConstantBuffer cbuffer = null;

        public bool Enabled = false;
        public Vector2 minBounds;
        public Vector2 maxBounds;
        /// <summary>
        /// Selects the shader variant through PlanarProjectUVShaders.CS, so each enum value needs
        /// its own compiled variant.
        /// </summary>
        public PlaneAxis Axis;

        public Spread<GeometryModifierDelegate> parentModifiers;

        public void Dispose()
        {
            Utilities.SafeDispose(ref cbuffer);
        }

        public ProjectUVPlanar(Direct3D11GraphicsDevice graphicsDevice, PlanarProjectUVShaders shaders)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            this.shaders = shaders;
            this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector4>();
        }


        public void Apply(GeometryModifierContext modifierContext)
        {
            if (!Enabled)
                return;

            // nothing to project onto without texture coordinates
            if (!modifierContext.geometryData.Description.EnableTexCoord)
                return;

            GpuGeometryDataStore geoData = modifierContext.geometryData;
            Direct3D11GraphicsContext graphicsContext = modifierContext.GraphicsContext;

            // write bounds to constant buffer
            Vector4 bounds = new Vector4(this.minBounds.X, this.minBounds.Y, this.maxBounds.X, this.maxBounds.Y);
            // The two 2D bounds travel as one Vector4 (minX, minY, maxX, maxY), filling the whole
            // constant buffer; min (0, 0) and max (2, 1) become (0, 0, 2, 1).
            graphicsContext.WriteConstantBuffer(this.cbuffer, ref bounds);
            graphicsContext.ResourceBindings.AttachConstantBuffer(this.cbuffer, 0, ResourceBindingStageFlags.Compute);

            // project
            graphicsContext.SetComputeState(shaders.CS(this.Axis));
            graphicsContext.ResourceBindings.AttachBufferReadView(geoData.readCountBuffer.ReadView, 0, ResourceBindingStageFlags.Compute);
            // Positions sit at read slot 10, not slot 1; slots 0 and 10 are the only inputs of
            // this pass.
            graphicsContext.ResourceBindings.AttachBufferReadView(geoData.GetVertexBuffer(GeometryVertexAttribute.Position).ReadView, 10, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(geoData.GetVertexBuffer(GeometryVertexAttribute.Texcoord).WriteView, 0);

            // One thread per vertex, each writing its own texcoord entry.
            modifierContext.DispatchPerVertex();

            // detach
            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 2, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.DetachWriteViewCompute(0);

            // traverse
            parentModifiers.ApplyAll(modifierContext);
        }
    }
}
