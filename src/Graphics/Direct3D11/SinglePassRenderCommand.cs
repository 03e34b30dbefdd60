/*
 * Draws one full-screen triangle pass into a render target it owns and exposes that target's read
 * view for later passes. SetOutputProperties creates or rebuilds the target, and SetPipelineState
 * picks the shaders. ResourceTable is returned by reference so callers can fill bindings in place,
 * and an optional clear color and render state adjust the draw. Execute runs any registered
 * callbacks, then binds state, frame buffer and resources, clears if asked, and draws three
 * vertices with no input layout. It then unbinds in reverse order and rebuilds mips if they were
 * requested. The frame buffer Execute pushes is the one made by SetOutputProperties.
 */
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;


namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Convienence implementation of IGraphicsCommand for simple 1-pass Fullscreen
    /// </summary>
    [ComVisible(false)]
    public class SinglePassRenderCommand : IGraphicsCommand, IDisposable
    {
        #region Runtime

        private Direct3D11GraphicsDevice graphicsDevice;
        private string name;

        private Texture2dRenderView renderView;
        private Texture2dReadView readView;
        private FrameBufferView frameBuffer;

        /// <summary>
        /// The Solid2d preset is fetched once at construction and used on every Execute in which no
        /// custom render state has been set.
        /// </summary>
        private RenderState defaultRenderState;
        private PipelineState pipelineState;
        private RenderState customRenderState;
        /// <summary>
        /// Null means the target is not cleared before drawing, so earlier contents remain wherever
        /// the draw does not write.
        /// </summary>
        private Color4? clearColor;

        private bool generateMips;

        private Format outputFormat = Format.R8G8B8A8_UNorm;

        /// <summary>
        /// Exposed through a ref-returning property and passed by ref to attach and detach, so
        /// callers and Execute work on this field itself.
        /// </summary>
        private ResourceBindingTable resourceTable;

        #endregion

        public void AddCallback(Action<Direct3D11GraphicsContext> callback)
        {
            callbacks.Add(callback);
        }

        /// <summary>
        /// Callbacks run in insertion order at the start of every Execute, before any state is
        /// bound, and this class offers no way to remove one.
        /// </summary>
        private List<Action<Direct3D11GraphicsContext>> callbacks = new List<Action<Direct3D11GraphicsContext>>();

        #region ctor
        public SinglePassRenderCommand(Direct3D11GraphicsDevice graphicsDevice,
                                       ResourceBindingTableBuilder resourceTableBuilder, 
                                       string name)
        {
            this.graphicsDevice = graphicsDevice;
            this.name = name;

            this.defaultRenderState = graphicsDevice.RenderStates.Combined.GetState(SeldaVik.Core.Graphics.RenderStatePreset.Solid2d);
            this.resourceTable = resourceTableBuilder.Build();
        }
        #endregion

        public void SetPipelineStateRef(ref PipelineState pipelineState)
        {
            this.pipelineState = pipelineState;
        }

        public void SetPipelineState(PipelineState pipelineState)
        {
            this.pipelineState = pipelineState;
        }

        public void SetRenderState(RenderState renderState)
        {
            this.customRenderState = renderState;
        }

        public Color4? ClearColor
        {
            set
            {
                this.clearColor = value;
            }
        }

        public ref ResourceBindingTable ResourceTable
        {
            get
            {
                return ref resourceTable;
            }
        }

        public Texture2dReadView ReadView
        {
            get
            {
                return readView;
            }
        }


        /// <summary>
        /// Example: a first call with 512x512 and no mips creates a single-mip target, and a second
        /// identical call keeps it. Changing to 256x256, to generateMips true or to another format
        /// disposes both views and builds new ones.
        /// </summary>
        public void SetOutputProperties(Size2 outputSize, bool generateMips, Format outputFormat = Format.R8G8B8A8_UNorm)
        {
            if(this.renderView != null)
            {
                // shape changed? -> reset
                if (outputSize != this.renderView.Size ||
                    generateMips != this.generateMips ||
                    outputFormat != this.outputFormat)
                {
                    // Both views are dropped together, so a null renderView is the only signal for
                    // building a new target below. frameBuffer is not disposed here; it is
                    // replaced when the target is rebuilt.
                    this.renderView.Dispose();
                    this.readView.Dispose();
                    this.readView = null;
                    this.renderView = null;
                }
            }

            // CreateRenderView
            if (this.renderView == null)
            {
                this.generateMips = generateMips;
                this.outputFormat = outputFormat;
                if (this.generateMips)
                {
                    // With mips the target is created with a full chain, and Execute fills the
                    // lower levels from level 0 through BuildMipChain after each draw.
                    using (var target = RenderTarget2d.WithFullMip(graphicsDevice, outputSize, outputFormat, false))
                    {
                        this.readView = target.AcquireReadView();
                        this.renderView = target.AcquireRenderView();
                        this.frameBuffer = new FrameBufferView(this.renderView);
                    }
                }
                else
                {
                    using (var target = RenderTarget2d.SingleMip(graphicsDevice, outputSize, outputFormat, false))
                    {
                        this.readView = target.AcquireReadView();
                        this.renderView = target.AcquireRenderView();
                        this.frameBuffer = new FrameBufferView(this.renderView);
                    }
                }
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }
        

        public void Execute(Direct3D11GraphicsContext graphicsContext)
        {
            for(int i = 0; i < callbacks.Count; i++)
            {
                callbacks[i].Invoke(graphicsContext);
            }

            graphicsContext.SetPipelineState(pipelineState);
            graphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);
            graphicsContext.PushFrameBuffer(this.frameBuffer);
            graphicsContext.ResourceBindings.AttachTable(ref this.resourceTable);

            if (clearColor.HasValue)
            {
                graphicsContext.ClearRenderTarget(renderView, clearColor.Value);
            }
            if (customRenderState != null)
            {
                graphicsContext.PushState(customRenderState);
            }
            else
            {
                graphicsContext.PushState(defaultRenderState);
            }

            // Three vertices with a null input layout: one triangle covering the target, with no
            // vertex buffer, so positions come from the pipeline's vertex shader.
            graphicsContext.DrawPoints(3, 0);

            // The frame buffer is popped before BuildMipChain runs, so the texture is no longer
            // bound as the output when its mip levels are generated.
            graphicsContext.ResourceBindings.DetachTable(ref this.resourceTable);
            graphicsContext.PopFrameBuffer();
            graphicsContext.PopState();
            
            if (generateMips)
            {
                graphicsContext.BuildMipChain(this.readView);
            }
        }

        public void Dispose()
        {
            // The two views and the resource table are disposed here; frameBuffer and the
            // callbacks are left as they are.
            SeldaVik.Core.Utilities.SafeDispose(ref this.readView);
            SeldaVik.Core.Utilities.SafeDispose(ref this.renderView);
            resourceTable.Dispose();
        }
    }
}
