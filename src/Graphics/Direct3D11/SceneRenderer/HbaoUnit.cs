/*
 * Computes horizon-based ambient occlusion for a frame and composites it into the output
 * framebuffer. Apply first has PrepareCbuffer fill the data field from the camera, the input size
 * and EffectProperties, and uploads it. It then chains passes that hand textures from one to the
 * next: depth is linearized and optionally halved, two compute AO passes run over rows and then
 * columns, and two compute blur passes bring the result back to input size. A pixel shader finally
 * combines the AO with the input. Intermediate textures are borrowed from the device resource
 * cache for one Apply call, and the constructor creates the constant buffer and shader collection
 * that Dispose releases.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ComVisible(false)]
    public class HbaoUnit : IScenePostProcessorUnit, IDisposable
    {
        /// <summary>
        /// Tuning values read on every Apply, so a change takes effect on the next frame; the
        /// instance is created in the constructor and cannot be replaced from outside.
        /// </summary>
        public Properties EffectProperties { get; private set; }

        private Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Scratch copy of the constant buffer contents, fully rewritten by PrepareCbuffer before
        /// each upload.
        /// </summary>
        private HBAOCBuffer data;
        private DynamicConstantBuffer constantBuffer;

        /// <summary>
        /// Shader collection obtained from the device factory; Dispose hands it back through
        /// ShaderCollectionFactory.Release.
        /// </summary>
        private HbaoShaders shaders;
        private ScenePostProcessorUnitDescriptor descriptor;


        public ScenePostProcessorUnitDescriptor Descriptor
        {
            get
            {
                return this.descriptor;
            }
        }

        public string Name
        {
            get
            {
                return "Hbao";
            }
        }

        /// <summary>
        /// Throws ArgumentNullException for a null device; otherwise allocates a GPU constant
        /// buffer sized for HBAOCBuffer and marks the unit as an ambient-occlusion post processor.
        /// </summary>
        public HbaoUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;

            constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<HBAOCBuffer>();

            shaders = this.graphicsDevice.ShaderCollectionFactory
                 .CreateShaderCollection(() => new HbaoShaders(this.graphicsDevice), SchaderCollectionStorage.Default);


            descriptor = new ScenePostProcessorUnitDescriptor();
            EffectProperties = new Properties();
            descriptor.Kind = ScenePostProcessorKind.AmbientOcclusion;

        }


        /// <summary>
        /// Derives every constant-buffer field from the camera, the input size and
        /// EffectProperties; it writes only the data field, and Apply uploads it right afterwards.
        /// </summary>
        private void PrepareCbuffer(IScenePostProcessorContext processorContext, Size2 inputSize)
        {

            float zNear = processorContext.Camera.NearPlane;
            float zFar = processorContext.Camera.FarPlane;

            // The world radius and the blur depth threshold below are both scaled by the camera
            // near plane through this factor.
            float contrastScale = zNear;
            const float Log2E = 1.442695f;
            const float sqrtLn2 = 0.83255464f;

            const float maxRadiusPixels = 0.1f;

            data.FullResolution = new Vector2(inputSize.Width, inputSize.Height);
            data.InvFullResolution = Vector2.One / data.FullResolution;

            // At half resolution the size uses integer division, so 1921x1081 becomes 960x540.
            // This matches the downsampled depth target that Apply allocates with the same
            // division.
            if (EffectProperties.FullResolution)
                data.AOResolution = new Vector2(inputSize.Width, inputSize.Height);
            else
                data.AOResolution = new Vector2(inputSize.Width / 2, inputSize.Height / 2);

            data.InvAOResolution = Vector2.One / data.AOResolution;

            // FieldOfView is in degrees, and DegreesToRadians converts it to radians. X is scaled by the
            // AO aspect ratio: at 90 degrees on 640x360, Y is 1.0 and X is 0.5625.
            data.FocalLen.X = (1.0f / (float)Math.Tan(ConstsF.DegreesToRadians * processorContext.Camera.FieldOfView * 0.5f)) * (data.AOResolution.Y / data.AOResolution.X);
            data.FocalLen.Y = 1.0f / (float)Math.Tan(ConstsF.DegreesToRadians * processorContext.Camera.FieldOfView * 0.5f);
            data.InvFocalLen = Vector2.One / data.FocalLen;
            // With these two values, uv * UVToViewA + UVToViewB gives ((2u - 1) / FocalLen.X, (1 -
            // 2v) / FocalLen.Y). So u = 0 maps to -1/FocalLen.X and v = 0 maps to +1/FocalLen.Y,
            // which means texture Y runs opposite to view Y.
            data.UVToViewA = data.InvFocalLen * new Vector2(2.0f, -2.0f);
            data.UVToViewB = data.InvFocalLen * new Vector2(-1.0f, 1.0f);

            // Clamping to 1e-6 keeps R2 above zero, so NegInvR2 stays finite even when Radius is
            // zero or negative.
            float R = Math.Max(EffectProperties.Radius, 1.0e-6f);

            // Example: Radius 10 and a near plane of 0.1 give R = 1, R2 = 1 and NegInvR2 = -1.
            data.R = R * contrastScale;
            data.R2 = data.R * data.R;
            data.NegInvR2 = -1.0f / data.R2;
            // Capped at a tenth of the shorter full-resolution side; 1920x1080 gives 108 pixels.
            data.MaxRadiusPixels = maxRadiusPixels * Math.Min(data.FullResolution.X, data.FullResolution.Y);
            data.AngleBias = EffectProperties.AngleBias * 0.0174532925f; // deg to rad
            // The default AngleBias of 10 degrees becomes about 0.1745 rad, with a tangent of
            // about 0.176.
            data.TanAngleBias = (float)Math.Tan(data.AngleBias);

            data.PowExponent = EffectProperties.PowerExponent;
            data.Strength = EffectProperties.Strength;
            // Sigma is half of (the kernel enum's integer value plus one). An integer value of 8
            // gives 4.5, and BlurFalloff then becomes 1.442695 / 40.5, about 0.0356.
            float blurSigma = ((int)EffectProperties.BlurRadius + 1.0f) * 0.5f;
            // BlurSharpness is a divisor here, so it must be non-zero for the threshold to stay
            // finite; a larger sharpness shrinks the threshold.
            data.BlurDepthThreshold = 2.0f * sqrtLn2 * (contrastScale / EffectProperties.BlurSharpness);
            data.BlurFalloff = Log2E / (2.0f * blurSigma * blurSigma);

            // These satisfy 1 / (LinA * d + LinB) = zNear at d = 0 and zFar at d = 1. A near plane
            // of 0.1 and a far plane of 1000 give LinA = -9.999 and LinB = 10.
            data.LinA = 1.0f / zFar - 1.0f / zNear;
            data.LinB = 1.0f / zNear;
        }

        /// <summary>
        /// Runs the whole effect for one frame. input supplies the size of the full-resolution
        /// targets and the color composited at the end, while depth and normals come from
        /// processorContext.
        /// </summary>
        public void Apply(IScenePostProcessorContext processorContext, Texture2dReadView input, FrameBufferView outputFrameBuffer)
        {
            var graphicsContext = processorContext.GraphicsContext;
            // The buffer must be filled and uploaded before any pass, since the pixel and compute
            // stages below read it from slot 0.
            PrepareCbuffer(processorContext, input.Size);
            graphicsContext.WriteConstantBuffer(this.constantBuffer, ref data);

            // No vertex buffer is bound; each DrawPoints(3, 0) below issues three vertices that
            // form one triangle.
            graphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);
            graphicsContext.ResourceBindings.AttachConstantBuffer(this.constantBuffer, 0, ResourceBindingStageFlags.Pixel | ResourceBindingStageFlags.Compute);


            // Every target locked from this cache is unlocked at the end of Apply.
            var cache = graphicsDevice.ResourceCache;


            //linear depth texture R32_Float - point
            var linearDepthTarget = cache.LockRenderTarget(new RenderTargetDesc
            {

                Format = Format.R32_Float,
                MipChain = false,
                Size = input.Size

            });

            //downsample depth texture R32_Float - point
            var linearDepthTargetDonsample = linearDepthTarget;

            // The linear depth and downsample shaders sample with point clamping through pixel
            // sampler slot 0.
            graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointClamp), 0, ResourceBindingStageFlags.Pixel);

            //Linear Depth
            graphicsContext.PushFrameBuffer(linearDepthTarget.Resource.FrameBuffer);
            graphicsContext.ResourceBindings.AttachTextureReadView(processorContext.DepthTexture, 0, ResourceBindingStageFlags.Pixel);

            // A multisampled depth buffer, with a sample count above one, needs a separate
            // pipeline to read it.
            if (processorContext.DepthTexture.ParentTexture.Description.SampleDescription.Count > 1)
            {
                graphicsContext.SetPipelineState(shaders.GetLinearDepthPipelineStateMsaa());
            }
            else
            {
                graphicsContext.SetPipelineState(shaders.GetLinearDepthPipelineState());
            }

            graphicsContext.DrawPoints(3, 0);
            graphicsContext.PopFrameBuffer();
            // Unbinding slot 0 here lets the target just written be bound as input to the next
            // pass.
            graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);

            // At full resolution this block is skipped, and the downsample variable still refers
            // to the full-size linear depth target, so the later passes read that target directly.
            if (!EffectProperties.FullResolution)
            {
                //Donsampling for hi fps
                linearDepthTargetDonsample = cache.LockRenderTarget(new RenderTargetDesc
                {

                    Format = Format.R32_Float,
                    MipChain = false,
                    Size = new Size2(input.Size.Width / 2, input.Size.Height / 2)

                });

                graphicsContext.PushFrameBuffer(linearDepthTargetDonsample.Resource.FrameBuffer);
                // Reads the full-size R32 linear depth and writes a half-size copy.
                graphicsContext.ResourceBindings.AttachTextureReadView(linearDepthTarget.Resource.ReadView, 0, ResourceBindingStageFlags.Pixel);
                graphicsContext.SetPipelineState(shaders.GetDownsampleDepthPipelineState());
                graphicsContext.DrawPoints(3, 0);

                graphicsContext.PopFrameBuffer();
                graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);
            }

            //pass 1 - linear depth texture R16_float - point
            var linearDepthMipTarget = cache.LockRenderTarget(new RenderTargetDesc
            {

                Format = Format.R16_Float,
                MipChain = false,
                Size = linearDepthTargetDonsample.Resource.ReadView.Size,
                IsComputeVisible = true

            });

            //pass 2 - AO texture R16G16_Float - point
            var aoTarget = cache.LockRenderTarget(new RenderTargetDesc
            {

                Format = Format.R16G16_Float,
                MipChain = false,
                Size = linearDepthTargetDonsample.Resource.ReadView.Size,
                IsComputeVisible = true

            });

            //blurx - R16G16_Float
            var blurxTarget = cache.LockRenderTarget(new RenderTargetDesc
            {

                Format = Format.R16G16_Float,
                MipChain = false,
                Size = input.Size,
                IsComputeVisible = true

            });

            //blury - R16_Float
            var bluryTarget = cache.LockRenderTarget(new RenderTargetDesc
            {

                Format = Format.R16_Float,
                MipChain = false,
                Size = input.Size,
                IsComputeVisible = true

            });

            // Compute dispatches use thread groups of 320 by 1, so each group spans part of a row.
            var threadX = 320;
            var threadY = 1;

            // Compute shaders get a point-clamp sampler in slot 0 and a linear-clamp sampler in
            // slot 1.
            graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointClamp), 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 1, ResourceBindingStageFlags.Compute);

            //pass 1
            graphicsContext.SetComputeState(shaders.GetHBAOXCompute(EffectProperties.StepSize));
            // Pass 1 reads the linear depth, full or half size, and writes the R16 intermediate
            // through its unordered view; StepSize selects the shader variant.
            graphicsContext.ResourceBindings.AttachTextureReadView(linearDepthTargetDonsample.Resource.ReadView, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachComputeTextureWriteView(linearDepthMipTarget.Resource.UnorderedView, slot: 0);
            graphicsContext.DispatchXY(linearDepthTargetDonsample.Resource.ReadView.Size, new Size2(threadX, threadY));

            //pass 2
            graphicsContext.SetComputeState(shaders.GetHBAOYCompute(EffectProperties.StepSize));
            graphicsContext.ResourceBindings.AttachComputeTextureWriteView(aoTarget.Resource.UnorderedView, 0);
            graphicsContext.ResourceBindings.AttachTextureReadView(linearDepthMipTarget.Resource.ReadView, 1, ResourceBindingStageFlags.Compute);
            // Width and height are swapped so that the same 320x1 row groups cover the texture's
            // columns in this pass. It reads the pass 1 result from slot 1 and writes the
            // two-channel AO target.
            graphicsContext.DispatchXY(new Size2(linearDepthTargetDonsample.Resource.ReadView.Size.Height, linearDepthTargetDonsample.Resource.ReadView.Size.Width), new Size2(threadX, threadY));

            graphicsContext.ResourceBindings.DetachWriteViewCompute(1);

            //pass 3
            if (EffectProperties.FullResolution)
                graphicsContext.SetComputeState(shaders.GetBlurXCompute(EffectProperties.BlurRadius));
            else
                graphicsContext.SetComputeState(shaders.GetBlurXCompute_Upsample(EffectProperties.BlurRadius));

            // Blur X reads the AO target and writes at input size; at half resolution the upsample
            // variant fills the larger target from the half-size AO.
            graphicsContext.ResourceBindings.AttachComputeTextureWriteView(blurxTarget.Resource.UnorderedView, 0);
            graphicsContext.ResourceBindings.AttachTextureReadView(aoTarget.Resource.ReadView, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.DispatchXY(input.Size, new Size2(threadX, threadY));

            //pass 4
            graphicsContext.SetComputeState(shaders.GetBlurYCompute(EffectProperties.BlurRadius));
            graphicsContext.ResourceBindings.AttachComputeTextureWriteView(bluryTarget.Resource.UnorderedView, 0);
            graphicsContext.ResourceBindings.AttachTextureReadView(blurxTarget.Resource.ReadView, 0, ResourceBindingStageFlags.Compute);
            // Blur Y swaps the dimensions, as pass 2 does, and writes the final single-channel AO
            // into bluryTarget.
            graphicsContext.DispatchXY(new Size2(input.Size.Height, input.Size.Width), new Size2(threadX, threadY));

            graphicsContext.ResourceBindings.DetachWriteViewCompute(0);

            //Render output
            graphicsContext.PushFrameBuffer(outputFrameBuffer);

            // The composite reads the original input from slot 0 and the blurred AO from slot 1.
            graphicsContext.ResourceBindings.AttachTextureReadView(input, 0, ResourceBindingStageFlags.Pixel);
            graphicsContext.ResourceBindings.AttachTextureReadView(bluryTarget.Resource.ReadView, 1, ResourceBindingStageFlags.Pixel);

            // The factor variant also binds normals in slot 2. It is used only when UseAOFactor is
            // set and the context provides a normal texture.
            if (EffectProperties.UseAOFactor && processorContext.NormalTexture != null)
            {
                graphicsContext.SetPipelineState(shaders.GetCompositeFactorPipelineState());
                graphicsContext.ResourceBindings.AttachTextureReadView(processorContext.NormalTexture, 2, ResourceBindingStageFlags.Pixel);
            }
            else
            {
                graphicsContext.SetPipelineState(shaders.GetCompositePipelineState());
            }

            graphicsContext.DrawPoints(3, 0);
            graphicsContext.PopFrameBuffer();

            // Clears read slots 0 through 2 for both the pixel and compute stages after the last
            // draw.
            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 3, ResourceBindingStageFlags.Pixel | ResourceBindingStageFlags.Compute);
            // Targets are unlocked only after every pass that uses them has been issued.
            linearDepthTarget.Unlock();
            linearDepthTargetDonsample.Unlock();
            linearDepthMipTarget.Unlock();
            aoTarget.Unlock();
            blurxTarget.Unlock();
            bluryTarget.Unlock();

        }

        /// <summary>
        /// Frees the constant buffer and returns the shader collection to the device factory.
        /// </summary>
        public void Dispose()
        {
            constantBuffer.Dispose();
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }

        /// <summary>
        /// Uploaded as raw bytes, so field order and types fix the layout the shaders see: eight
        /// Vector2 values (64 bytes), then twelve floats (48 bytes), 112 bytes in total, a multiple
        /// of 16.
        /// </summary>
        private struct HBAOCBuffer
        {
            public Vector2 FullResolution;
            public Vector2 InvFullResolution;
            public Vector2 AOResolution;
            public Vector2 InvAOResolution;

            public Vector2 FocalLen;
            public Vector2 InvFocalLen;
            public Vector2 UVToViewA;
            public Vector2 UVToViewB;

            public float R;
            public float R2;
            public float NegInvR2;

            public float MaxRadiusPixels;

            public float AngleBias;
            public float TanAngleBias;

            public float PowExponent;
            public float Strength;
            public float BlurDepthThreshold;
            public float BlurFalloff;

            public float LinA;
            public float LinB;
        };

        /// <summary>
        /// The defaults give a radius of 10, step size Four, a 10-degree angle bias, unit strength
        /// and exponent, full resolution and kernel radius Eight.
        /// </summary>
        public class Properties
        {
            public bool UseAOFactor;

            public float Radius = 10.0f;
            public HbaoShaders.StepSize StepSize = HbaoShaders.StepSize.Four;
            public float AngleBias = 10.0f;
            public float Strength = 1.0f;
            public float PowerExponent = 1.0f;

            /// <summary>
            /// Setting this to false halves the depth and AO targets, and the first blur then
            /// upsamples back to input size.
            /// </summary>
            public bool FullResolution = true;

            public HbaoShaders.KernelRadius BlurRadius = HbaoShaders.KernelRadius.Eight;
            public float BlurSharpness = 1.0f;

        }

    }
}
