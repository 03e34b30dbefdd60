/*
 * Holds the shader state that render layer actions share: camera, world matrix, opacity and frame
 * buffer size, each copied into its own dynamic constant buffer. It also has public slots for the
 * views and settings a layer may use. Camera and opacity live on stacks, and the top entry is
 * written to the GPU on every push and pop, so nested layers can change a value and later restore
 * the outer one. AttachBuffers binds the four buffers to fixed slots for all shader stages.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using SharpDX;

using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Interop;

namespace SeldaVik.Graphics.Direct3D11.LayerRenderer
{
    public sealed class RenderLayerContext : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;

        DynamicConstantBuffer cameraBuffer;
        CameraConstantBuffer cameraInnerData;

        DynamicConstantBuffer worldBuffer;

        DynamicConstantBuffer opacityBuffer;
        /// <summary>
        /// Stores the effective opacity at each nesting level, not the arguments that were pushed;
        /// the opacity field copies the top entry.
        /// </summary>
        Stack<float> opacityStack;
        float opacity;

        DynamicConstantBuffer textureSizeBuffer;

        /// <summary>
        /// Targets and inputs a layer action may use. Nothing in this class sets them; callers
        /// assign them before rendering.
        /// </summary>
        public Texture2dRenderView RenderView;
        public Texture2dUnorderedView TextureWriteView;
        public StructuredBufferWriteView StructuredBufferWriteView;
        public StructuredBufferWriteView StructuredBufferWriteView2;
        public RawBufferWriteView RawBufferWriteView;
        public Texture3dUnorderedView VolumeWriteView;
        public Texture3dRenderView VolumeRenderView;
        public Texture2dReadView OpacityMask;
        public Texture2dReadView DepthReadView;

        public Size2 FrameBufferSize { get; private set; }

        public RenderPhaseType RenderPhase
        {
            get { return renderPhase; }
            set { renderPhase = value; }
        }

        public Dispatcher CustomDispatcher;

        public int FrameIndex;

        public Plane? ClipPlane;

        public Direct3D11GraphicsContext GraphicsContext
        {
            get { return graphicsDevice.GraphicsContext; }
        }

        /// <summary>
        /// The bottom entry is defaultCamera, pushed by the constructor.
        /// </summary>
        Stack<Camera> cameraStack;
        Camera camera;

        public Camera Camera
        {
            get { return camera; }
        }

        public float Opacity
        {
            get { return opacity; }
        }

        Camera defaultCamera;
        RenderPhaseType renderPhase;

        /// <summary>
        /// Creates the camera, world, opacity and frame-size buffers. A default camera and an
        /// opacity of 1 are the base entries of their stacks.
        /// </summary>
        public RenderLayerContext(Direct3D11GraphicsDevice graphicsDevice, Direct3D11GraphicsContext graphicsContext)
        {
            this.graphicsDevice = graphicsDevice;

            cameraBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<CameraConstantBuffer>();
            worldBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Matrix>();
            opacityBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<float>();
            textureSizeBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector4>();

            // The identity matrix needs no transpose, so it is written as it is and stays until
            // SetWorldMatrix is called.
            graphicsContext.WriteConstantBuffer(worldBuffer, Matrix.Identity);

            defaultCamera = new Camera();
            cameraStack = new Stack<Camera>();
            PushCamera(graphicsContext, defaultCamera);

            opacityStack = new Stack<float>();
            // Replace mode makes 1 the bottom entry, regardless of the field's initial 0.
            PushOpacity(graphicsContext, 1f, OpacityOperationMode.Replace);
        }

        public void PushCamera(Direct3D11GraphicsContext graphicsContext, Camera camera)
        {
            cameraStack.Push(camera);
            this.camera = camera;
            WriteCamera(graphicsContext);
        }

        public void PopCamera(Direct3D11GraphicsContext graphicsContext)
        {
            // Popping the bottom entry empties the stack, and Stack.Peek then throws
            // InvalidOperationException, so every pop must match an earlier push.
            cameraStack.Pop();
            camera = cameraStack.Peek();
            WriteCamera(graphicsContext);
        }

        public void PushOpacity(Direct3D11GraphicsContext graphicsContext, float opacity, OpacityOperationMode mode)
        {
            float v;
            // Worked example: with the current opacity at 0.5, pushing 0.5 gives 0.25 with
            // Multiply, 1.0 with Add and 0.5 with Replace. Nothing clamps the result, so Add can
            // go above 1.
            if((mode == OpacityOperationMode.Multiply))
                v = this.opacity * opacity;
            else if((mode == OpacityOperationMode.Add))
                v = this.opacity + opacity;
            else
                v = opacity;
            opacityStack.Push(v);
            this.opacity = v;
            WriteOpacity(graphicsContext);
        }

        public void PopOpacity(Direct3D11GraphicsContext graphicsContext)
        {
            // Same rule as PopCamera: the constructor's entry must stay on the stack.
            opacityStack.Pop();
            opacity = opacityStack.Peek();
            WriteOpacity(graphicsContext);
        }

        /// <summary>
        /// Only binds the buffers. Their contents come from the write and set calls, which may
        /// happen before or after binding.
        /// </summary>
        public void AttachBuffers(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.ResourceBindings.AttachConstantBuffer(textureSizeBuffer, ConstantSlots.FrameBufferSizeSlot, ResourceBindingStageFlags.All);
            graphicsContext.ResourceBindings.AttachConstantBuffer(worldBuffer, ConstantSlots.WorldConstantBufferSlot, ResourceBindingStageFlags.All);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cameraBuffer, ConstantSlots.CameraConstantBufferSlot, ResourceBindingStageFlags.All);
            graphicsContext.ResourceBindings.AttachConstantBuffer(opacityBuffer, ConstantSlots.OpacityConstantBufferSlot, ResourceBindingStageFlags.All);
        }

        /// <summary>
        /// Writes the world matrix of the next draws, transposed for HLSL like the camera's.
        /// </summary>
        public void SetWorldMatrix(Direct3D11GraphicsContext graphicsContext, ref Matrix world)
        {
            Matrix transposed = Matrix.Transpose(world);
            graphicsContext.WriteConstantBuffer(worldBuffer, ref transposed);
        }

        void WriteCamera(Direct3D11GraphicsContext graphicsContext)
        {
            // cameraInnerData is refilled from the current camera before each upload.
            camera.SetConstantBuffer(ref cameraInnerData, true);
            graphicsContext.WriteConstantBuffer<CameraConstantBuffer>(cameraBuffer, ref cameraInnerData);
        }

        void WriteOpacity(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.WriteConstantBuffer<float>(opacityBuffer, ref opacity);
        }

        public void SetFrameBufferSize(Direct3D11GraphicsContext graphicsContext, Size2 outputSize)
        {
            FrameBufferSize = outputSize;
            // For 1920 by 1080 the vector is (1920, 1080, about 0.00052, about 0.00093), giving
            // shaders both the size and the step of one texel. A zero dimension gives an infinite
            // reciprocal.
            Vector4 v = new Vector4(outputSize.Width, outputSize.Height, 1.0f / outputSize.Width, 1.0f / outputSize.Height);
            graphicsContext.WriteConstantBuffer<Vector4>(textureSizeBuffer, ref v);
        }

        /// <summary>
        /// The device and the public views are not owned by this class, so they are not released
        /// here.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref cameraBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref opacityBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref worldBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref textureSizeBuffer);
        }
    }
}
