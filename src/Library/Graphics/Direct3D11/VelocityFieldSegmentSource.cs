/*
 * Draws a grid of line segments sampled from a 2D texture. This stores the texture, a direction
 * scale and the grid resolution. Attach writes the texture size and the reciprocal grid resolution
 * into a constant buffer, binds it and the texture to the vertex stage, and picks a solid-color
 * pipeline, with or without a gradient. Draw issues one point per grid cell. The source reports no
 * color and no extrusion.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics.Direct3D11;
using LayerRenderer = SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Core.Collections;

using SharpDX;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ComVisible(false)]
    [ServiceImporter]
    public class VelocityFieldSegmentSource : IDisposable, ISegmentSource
    {
        Direct3D11GraphicsDevice graphicsDevice;
        SegmentFieldSourceShaders shaders;

        Texture2dReadView fieldView;

        /// <summary>
        /// The grid resolution, used both for the reciprocal values in the constant buffer and for
        /// the draw counts.
        /// </summary>
        int rx, ry;

        /// <summary>
        /// Written as one block into the constant buffer, so its field order and types must keep
        /// matching the vertex shader's constant buffer.
        /// </summary>
        private struct cbData
        {
            public Int3 TextureDim;
            public float DirectionScale;
            public Vector3 InvTextureDim;
        };

        /// <summary>
        /// Kept between calls: This sets DirectionScale, and Attach fills in the dimensions before
        /// each upload.
        /// </summary>
        cbData data;
        DynamicConstantBuffer cbuffer;


        public LineSegmentSourceOptions Options
        {
            get => new LineSegmentSourceOptions()
            {
                EnableColor = false,
                AllowExtrusion = false,
                OutputTopology = LineSegmentSourceOutputTopology.PointFromTo,
            };
        }

        public VelocityFieldSegmentSource(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;

            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SegmentFieldSourceShaders>(SeldaVik.Core.Graphics.SchaderCollectionStorage.Default);
            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbData>();

        }

        [Metadata("flt.library.graphics.direct3d11.layers.field2dsegmentsource", "Field2dSource", "Direct3D11", SubCategory = "LineSegment", Author ="daldetro", Help = "")]
        [Operator(false)]
        public ISegmentSource This( Texture2dReadView fieldView,
                                    float DirectionScale = 1,
                                    int resolutionX = 32,int resolutionY = 32)
        {
            this.fieldView = fieldView;
            rx = resolutionX;
            ry = resolutionY;

            data.DirectionScale = DirectionScale;

            return this;
        }

        public bool Enabled
        {
            get { return fieldView != null; }
        }

        public void Attach(LayerRenderer.RenderLayerContext layerContext, ref LineSegmentRendererOptions options)
        {
            // The Z components of TextureDim and InvTextureDim are never assigned and stay 0.
            data.TextureDim.X = fieldView.Size.Width;
            data.TextureDim.Y = fieldView.Size.Height;

            // Uses the grid resolution, not the texture size: rx = 32 gives 0.03125. A resolution
            // of 0 gives infinity, not an exception, because this is float division.
            data.InvTextureDim.X = 1.0f / rx;
            data.InvTextureDim.Y = 1.0f / ry;

            var l = layerContext.GraphicsContext;

            l.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.PointList);
            l.ResourceBindings.AttachTextureReadView( fieldView,0,ResourceBindingStageFlags.Vertex);
            l.ResourceBindings.AttachConstantBuffer( cbuffer, 0, ResourceBindingStageFlags.Vertex);

            l.WriteConstantBuffer<cbData>(cbuffer, ref data);

            if (options.GenerateTexCoord)
            {
                    l.SetPipelineState( shaders.Get2dFieldViewSolidColorGradient(options.PixelShader));
            }
            else
            {
                    l.SetPipelineState( shaders.Get2dFieldViewSolidColor(options.PixelShader));
            }
        }

        public void Draw( LayerRenderer.RenderLayerContext layerContext )
        {
            // Draws rx points per instance and ry instances, so a 32 × 32 grid gives 1024 segment
            // points.
            layerContext.GraphicsContext.DrawPointsInstanced(rx, ry);
        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            Core.Utilities.SafeDispose(ref cbuffer);

        }

    }
}
