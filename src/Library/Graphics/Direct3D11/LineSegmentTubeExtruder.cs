/*
 * Supplies the geometry shader that turns line segments into tubes of a chosen radius, together
 * with the constant buffer holding that radius. This stores the radius and returns the object as
 * an ISegmentExtruder. GetShader picks a geometry shader variant from the source's output
 * topology, the source's radius and colour flags, and the renderer's texture-coordinate flag.
 * Attach uploads the radius and binds it at geometry-stage slot 0; Detach does nothing.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    /// <summary>
    /// Extrudes a line ordering in a tube.
    /// </summary>
    [ServiceImporter]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class LineSegmentTubeExtruder : IDisposable, ISegmentExtruder
    {

        Direct3D11GraphicsDevice graphicsDevice;        
        public LineSegmentTubeExtruder(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<LineSegmentTubeExtrudeShaders>(SchaderCollectionStorage.Default);
            // The buffer is sized for one float and holds the tube radius. Like the shader
            // collection, it is released in Dispose.
            this.cbuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<float>();
        }

        private LineSegmentTubeExtrudeShaders shaders;
        DynamicConstantBuffer cbuffer;
        /// <summary>
        /// This is 0.1 unless This is called with another value, and it is copied to the GPU only
        /// in Attach.
        /// </summary>
        float radius;

        [Metadata("flt.library.graphics.direct3d11.linesegment.extruders.tube", "TubeExtruder", "Direct3D11", SubCategory = "LineSegment", Author = "jdoe", Help = "")]
        [Operator(false)]
        public ISegmentExtruder This(float radius = 0.1f)
        {
            this.radius = radius;
            return this;
        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            cbuffer.Dispose();
        }

        public GeometryShaderResource GetShader(ref LineSegmentRendererOptions rendererOptions, ref LineSegmentSourceOptions sourceOptions)
        {
            // Line topology uses GS_Line. Any other topology, including the PointFromTo that
            // FromToBufferSegmentSource reports, uses GS_PointFromTo.
            if (sourceOptions.OutputTopology == LineSegmentSourceOutputTopology.Line)
            {
                return shaders.GS_Line(sourceOptions.AllowRadius, sourceOptions.EnableColor, rendererOptions.GenerateTexCoord);
            }
            return shaders.GS_PointFromTo(sourceOptions.AllowRadius, sourceOptions.EnableColor, rendererOptions.GenerateTexCoord);
        }

        public void Attach(Direct3D11GraphicsContext graphicsContext)
        {
            // The radius is written on every Attach, so a value changed through This takes effect
            // on the next attach.
            graphicsContext.WriteConstantBuffer(cbuffer, ref radius);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer,0, ResourceBindingStageFlags.Geometry);
        }

        public void Detach(Direct3D11GraphicsContext graphicsContext)
        {
            
        }
    }
}
