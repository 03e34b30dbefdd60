/*
 * Emits particles by rasterizing a mesh, with particle data written through resources that the
 * binder attaches to the output merger rather than through a compute dispatch. Emit checks that
 * the geometry has position and normal streams, builds the attribute mask from what the
 * destination particle buffers carry, picks a pipeline variant and uploads the constant buffer.
 * When a depth texture is set, the draw tests against it without writing depth. Render state and
 * frame buffer are pushed before the draw and popped after it, and the emit count is read back
 * from the binder's position counter.
 */
using System;
using System.Drawing;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;
using Device = SharpDX.Direct3D11.Device;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class GeometryPixelEmitter : IParticleEmitter, IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;

        public enum DepthMode
        {
            Ignore = 0,
            Closer = 1,
            Equal = 2
        }

        public bool Enabled = true;

        public string Name { get { return "Geometry Pixel"; } }

        public Geometry Geometry;

        public Texture2dReadView InputTexture;
        public ViewportF Viewport;

        public Texture2dDepthView DepthTexture;
        /// <summary>
        /// Only read when DepthTexture is set; Ignore leaves the depth test disabled.
        /// </summary>
        public DepthMode ReadDepthMode = DepthMode.Closer;

        GeometryPixelEmitterShaders shaders;

        /// <summary>
        /// CPU copy of the constant buffer; the matrix setters store transposed values here, and
        /// Emit adds the frame delta just before uploading it.
        /// </summary>
        data bufferData;
        DynamicConstantBuffer cbuffer;


        RenderState renderState;

        public Matrix ViewProjectionMatrix { set { bufferData.ViewProjection = Matrix.Transpose(value); } }
        public Matrix Transform { set { bufferData.Transform = Matrix.Transpose(value); } } 

        public Matrix PreviousTransform { set { bufferData.PreviousWorldTransform = Matrix.Transpose(value); } } 

        public Color4 BaseColor { set { bufferData.BaseColor = value; } }

        public int EmitterID { set { bufferData.EmitterID = value; } }

        public Vector3 VelocityNormalFactor { set { bufferData.VelocityNormalFactor = value; } }
        public Vector3 VelocityTransformFactor { set { bufferData.VelocityTransformFactor = value; } }

        /// <summary>
        /// WriteConstantBuffer uploads this struct as-is, so its field order and sizes are the
        /// constant buffer layout.
        /// </summary>
        struct data
        {
            public Matrix ViewProjection;
            public Matrix PreviousWorldTransform;
            public Matrix Transform;
            public Color4 BaseColor;
            public Vector3 VelocityNormalFactor;
            public int EmitterID;
            public Vector3 VelocityTransformFactor;
            public float deltaTime;


        }

        public GeometryPixelEmitter(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;

            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<GeometryPixelEmitterShaders>(SchaderCollectionStorage.Default);

            this.cbuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();

            this.renderState = new RenderState();
            // Additive blending and no culling are set once here; Emit changes only the depth
            // state on each run.
            this.renderState.Blend = this.graphicsDevice.RenderStates.Blend.GetState(BlendStatePreset.Additive);
            this.renderState.Rasterizer = this.graphicsDevice.RenderStates.Rasterizer.GetState(RasterizerStatePreset.NoCull);


        }


        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
            Utilities.SafeDispose(ref this.cbuffer);
        }

        public ParticleEmitterResult Emit(Direct3D11GraphicsContext graphicsContext, ParticleEmitterContext emitterContext)
        {
            if (this.Geometry == null || !this.Enabled)
            {
                return ParticleEmitterResult.DidNotRun();
            }
            RawBufferReadView temp;


            // Only presence matters here; the views are discarded, and binding the streams is left
            // to TryAttachGeometry.
            bool hasPosition = this.Geometry.TryGetReadView("POSITION", out temp);
            bool hasNormal = this.Geometry.TryGetReadView("NORMAL", out temp);
            bool hasUV = this.Geometry.TryGetReadView("TEXCOORD", out temp);


            bool destHasPosition = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.InitialPosition);
            bool destHasColor = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Color);
            bool destHasNormal = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Normals);
            bool destHasEmitterID = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.EmitterID);

            // Both a position and a normal stream are needed to run; geometry missing either
            // cannot feed the emitter shader.
            if ((!hasPosition || !hasNormal))
            {
                return ParticleEmitterResult.DidNotRun();
            }

            // Position and velocity are always written; the other attributes join the mask only
            // when the destination buffers carry them.
            ParticleAttribute attr = ParticleAttribute.Position | ParticleAttribute.Velocity;

            if (destHasColor)
                attr |= ParticleAttribute.Color;

            // Velocity is already in the mask, so this branch changes it only by adding Normals.
            if (destHasNormal)
                attr |= ParticleAttribute.Normals | ParticleAttribute.Velocity;

            if (destHasEmitterID)
                attr |= ParticleAttribute.EmitterID;

            if (destHasPosition)
                attr |= ParticleAttribute.InitialPosition;

            bool enableTexture = false;
            if (destHasColor)
            {
                // Texturing needs a destination color attribute, a UV stream and an input texture;
                // if any of these is absent, the untextured variant is chosen.
                enableTexture = hasUV && (this.InputTexture != null);
            }

            GeometryBindingContext geometryBinding;
            // geometryBinding comes back alongside the pipeline and is passed to TryAttachGeometry
            // later, so the streams are bound for the chosen variant.
            PipelineState pipeline = this.shaders.GetEmitter(destHasPosition, destHasColor, true, destHasNormal, enableTexture, destHasEmitterID, out geometryBinding);

            graphicsContext.SetPipelineState(pipeline);

            bufferData.deltaTime = emitterContext.DeltaTime;

            // Written after deltaTime is set so the upload holds the current frame's step, then
            // bound at slot 0 for both the vertex and pixel stages.
            graphicsContext.WriteConstantBuffer(this.cbuffer, ref this.bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(this.cbuffer, 0, ResourceBindingStageFlags.Vertex);
            graphicsContext.ResourceBindings.AttachConstantBuffer(this.cbuffer, 0, ResourceBindingStageFlags.Pixel);


            if (this.DepthTexture != null)
            {
                // Closer maps to a less-or-equal test and Equal to an equality test, both
                // read-only; Ignore keeps the test disabled.
                DepthStencilStatePreset stencilPreset = DepthStencilStatePreset.Disabled;

                if (this.ReadDepthMode == DepthMode.Closer)
                    stencilPreset = DepthStencilStatePreset.LessEqualReadOnly;

                if (this.ReadDepthMode == DepthMode.Equal)
                    stencilPreset = DepthStencilStatePreset.EqualReadOnly;

                this.renderState.DepthStencil = this.graphicsDevice.RenderStates.DepthStencil.GetState(stencilPreset);
            } else {
                this.renderState.DepthStencil = this.graphicsDevice.RenderStates.DepthStencil.GetState(DepthStencilStatePreset.Disabled);
            }


            // Pushed after the depth state is chosen so the draw uses it; PopState at the end
            // restores the caller's state.
            graphicsContext.PushState(this.renderState);

            if (enableTexture)
            {
                graphicsContext.ResourceBindings.AttachTextureReadView(this.InputTexture, 0, ResourceBindingStageFlags.Pixel);
                graphicsContext.ResourceBindings.AttachSampler(this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 0, ResourceBindingStageFlags.Pixel);
            }



            DeviceContext native = (DeviceContext)graphicsContext;

            if (DepthTexture != null)
            {
                // With a depth texture, the frame buffer carries it for the depth test and the
                // binder receives it too; without one, only the viewport is set.
                graphicsContext.PushFrameBuffer(FrameBufferView.FromDepthAndRenderViews(DepthTexture));
                emitterContext.ResourceBinder.AttachToOutputMerger(graphicsContext, attr, 0, DepthTexture);
            } else {
                graphicsContext.PushFrameBuffer(FrameBufferView.ViewportOnly(ref this.Viewport));
                emitterContext.ResourceBinder.AttachToOutputMerger(graphicsContext, attr, 0, null);
            }

            graphicsContext.TryAttachGeometry(this.Geometry, geometryBinding);
            this.Geometry.Draw(graphicsContext);

            // Slots 0 to 4 are cleared after the draw so the particle buffers no longer stay bound
            // to the output merger.
            native.OutputMerger.SetUnorderedAccessView(0, null);
            native.OutputMerger.SetUnorderedAccessView(1, null);
            native.OutputMerger.SetUnorderedAccessView(2, null);
            native.OutputMerger.SetUnorderedAccessView(3, null);
            native.OutputMerger.SetUnorderedAccessView(4, null);

            // Unwound in reverse order: the frame buffer first, then the pixel texture at slot 0,
            // then the render state.
            graphicsContext.PopFrameBuffer();
            graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);

            graphicsContext.PopState();

            // The result comes from the binder's position view counter for the written attributes
            // and is not computed here.
            return emitterContext.ResourceBinder.GetPositionViewCounterEmitResult(attr);
        }
    }
}
