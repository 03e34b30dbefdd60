/*
 * Draws each particle as a line segment for the line segment renderer. A segment starts at the
 * particle position and either follows a direction (velocity or force) or ends at a stored initial
 * or target position. This stores the reader and settings, and Enabled and Options report what the
 * reader can supply. Attach uploads the direction scale, binds position, the second buffer, color
 * and size to vertex slots 0 to 3, and chooses one of four shader pipelines. Draw issues one point
 * per particle and unbinds those slots. The shader collection and the one-float constant buffer
 * live from the constructor until Dispose.
 */
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Runtime.Attributes;
using System;
using System.Runtime.InteropServices;
using SharpDX.Direct3D;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    [ComVisible(false)]
    public class ParticlerSegmentSource : IDisposable, ISegmentSource
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Pipelines for the position, color and gradient variants; obtained from the device
        /// factory and released back to it in Dispose.
        /// </summary>
        private SegmentShaders shaders;
        /// <summary>
        /// Holds the single float direction scale at vertex constant slot 0.
        /// </summary>
        private DynamicConstantBuffer cbuffer;

        public ParticlerSegmentSource(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SegmentShaders>(SchaderCollectionStorage.Default);
            this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<float>();
        }

        /// <summary>
        /// Rebuilt on every read: color is offered when the reader has a Color attribute, and
        /// radius only when it has Size and sizeAsRadius is set; a null reader turns both off.
        /// </summary>
        public LineSegmentSourceOptions Options
        {
            get
            {
                LineSegmentSourceOptions options = new LineSegmentSourceOptions();
                options.EnableColor = particleSystem == null ? false : particleSystem.HasAttribute(ParticleAttribute.Color);
                options.AllowExtrusion = true;
                options.AllowRadius = particleSystem == null ? false : particleSystem.HasAttribute(ParticleAttribute.Size) && sizeAsRadius;
                options.OutputTopology = LineSegmentSourceOutputTopology.PointFromTo;

                return options;
            }
        }

        /// <summary>
        /// Picks which vector or end point forms the second half of each segment.
        /// </summary>
        public enum SegmentType
        {
            Velocity,
            Force,
            InitialToPosition,
            TargetToPosition
        }

        #region Properties
        /// <summary>
        /// Settings captured by This and applied on the next Attach.
        /// </summary>
        bool useColor;
        SegmentType mode;
        bool scaleByStepSize;
        float directionScale;
        bool sizeAsRadius;
        float maxLength;
        ParticleReader particleSystem;
        #endregion

        /// <summary>
        /// Stores the settings and returns this same instance as the segment source.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.layers.particlesource", "ParticleSource", "Direct3D11", SubCategory = "LineSegment", Author = "daldetro", Help = "")]
        [Operator(false)]
        public ISegmentSource This(
            ParticleReader particleSystem,
            float directionScale = 1f,
            float maxLength = 100f,
            bool scaleByStepSize = true,
            bool useColor = true,
            bool sizeAsRadius = false,
            SegmentType mode = SegmentType.Velocity)
        {
            this.particleSystem = particleSystem;
            this.useColor = useColor;
            this.mode = mode;
            this.directionScale = directionScale;
            this.scaleByStepSize = scaleByStepSize;
            this.sizeAsRadius = sizeAsRadius;
            this.maxLength = maxLength;

            return this;
        }

        /// <summary>
        /// The two position modes need their attribute on the reader; for example, TargetToPosition
        /// on a reader without TargetPosition reports disabled, which matches the early return in
        /// Attach.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return this.particleSystem != null
                    && (this.mode != SegmentType.InitialToPosition || this.particleSystem.HasAttribute(ParticleAttribute.InitialPosition))
                    && (this.mode != SegmentType.TargetToPosition || this.particleSystem.HasAttribute(ParticleAttribute.TargetPosition));
            }
        }

        public void Attach(RenderLayerContext layerContext, ref LineSegmentRendererOptions options)
        {
            if (this.particleSystem != null)
            {
                var ctx = layerContext.GraphicsContext;

                // A local copy keeps the stored scale unchanged; with scaleByStepSize, a scale of
                // 1 and a last step of 0.016 uploads 0.016.
                float directionScale = this.directionScale;

                if (this.scaleByStepSize)
                {
                    directionScale = directionScale * this.particleSystem.LastStepSize;
                }

                // The scale is uploaded before any binding and goes to vertex constant slot 0.
                ctx.WriteConstantBuffer(this.cbuffer, ref directionScale);
                // No vertex buffer or input layout: one point per particle, with data read from
                // the bound buffers.
                ctx.AttachNullLayout(PrimitiveTopology.PointList);
                ctx.ResourceBindings.AttachConstantBuffer(this.cbuffer, 0, ResourceBindingStageFlags.Vertex);
                ctx.ResourceBindings.AttachBufferReadView(this.particleSystem.GetReadView(ParticleAttribute.Position), 0, ResourceBindingStageFlags.Vertex);

                // Velocity and Force keep the direction fetch mode; the two position modes switch
                // to from-to, where slot 1 holds an end point instead of a vector.
                var fetchMode = SegmentShaders.FetchMode.FromDirection_SeparateBuffers;
                switch (this.mode)
                {
                    case SegmentType.Velocity:
                        ctx.ResourceBindings.AttachBufferReadView(this.particleSystem.GetReadView(ParticleAttribute.Velocity), 1, ResourceBindingStageFlags.Vertex);
                        break;
                    case SegmentType.Force:
                        ctx.ResourceBindings.AttachBufferReadView(this.particleSystem.GetReadView(ParticleAttribute.Force), 1, ResourceBindingStageFlags.Vertex);
                        break;
                    case SegmentType.InitialToPosition:
                        // Returning here comes after the constant buffer and position were bound,
                        // and no pipeline is set.
                        if (!this.particleSystem.HasAttribute(ParticleAttribute.InitialPosition))
                            return;
                        ctx.ResourceBindings.AttachBufferReadView(this.particleSystem.GetReadView(ParticleAttribute.InitialPosition), 1, ResourceBindingStageFlags.Vertex);
                        fetchMode = SegmentShaders.FetchMode.FromTo_SeparateBuffers;
                        break;
                    case SegmentType.TargetToPosition:
                        if (!this.particleSystem.HasAttribute(ParticleAttribute.TargetPosition))
                            return;
                        ctx.ResourceBindings.AttachBufferReadView(this.particleSystem.GetReadView(ParticleAttribute.TargetPosition), 1, ResourceBindingStageFlags.Vertex);
                        fetchMode = SegmentShaders.FetchMode.FromTo_SeparateBuffers;
                        break;
                }

                // Color needs both the useColor setting and the attribute.
                var hasColor = useColor && this.particleSystem.HasAttribute(ParticleAttribute.Color);
                if (hasColor)
                {
                    ctx.ResourceBindings.AttachBufferReadView(this.particleSystem.GetReadView(ParticleAttribute.Color), 2, ResourceBindingStageFlags.Vertex);
                }

                // Size is bound to slot 3 only when Options allows a radius; the same flag picks
                // the shader variant below.
                if (this.Options.AllowRadius)
                {
                    ctx.ResourceBindings.AttachBufferReadView(this.particleSystem.GetReadView(ParticleAttribute.Size), 3, ResourceBindingStageFlags.Vertex);
                }

                // Four pipelines come from two choices, the renderer's texture coordinate request
                // and color; each one also takes the renderer's extrude geometry shader and pixel
                // shader.
                if (options.GenerateTexCoord)
                {
                    if (hasColor)
                    {
                        ctx.SetPipelineState(this.shaders.PositionColorGradient(fetchMode, this.Options.AllowRadius, options.ExtrudeGeometryShader, options.PixelShader));
                    }
                    else
                    {
                        ctx.SetPipelineState(this.shaders.PositionGradient(fetchMode, this.Options.AllowRadius, options.ExtrudeGeometryShader, options.PixelShader));
                    }
                }
                else
                {
                    if (hasColor)
                    {
                        ctx.SetPipelineState(this.shaders.PositionColor(fetchMode, this.Options.AllowRadius, options.ExtrudeGeometryShader, options.PixelShader));
                    }
                    else
                    {
                        ctx.SetPipelineState(this.shaders.PositionOnly(fetchMode, this.Options.AllowRadius, options.ExtrudeGeometryShader, options.PixelShader));
                    }
                }
            }
        }

        /// <summary>
        /// Call after Attach; unbinds four vertex slots from 0, covering position, direction or end
        /// point, color and size.
        /// </summary>
        public void Draw(RenderLayerContext layerContext)
        {
            this.particleSystem.DrawPoints(layerContext.GraphicsContext);
            layerContext.GraphicsContext.ResourceBindings.DetachResourceReadViews(0, 4, ResourceBindingStageFlags.Vertex);
        }

        /// <summary>
        /// Releases the shader collection to the factory and disposes the constant buffer.
        /// </summary>
        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
            this.cbuffer.Dispose();
        }
    }
}
