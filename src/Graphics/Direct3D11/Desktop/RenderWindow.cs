/*
 * Ties a WinForms window to a swap chain that supports Direct2D drawing, and to a RenderOutput
 * that draws into that swap chain. Whenever the swap chain is created or resized, a new
 * RenderOutput is built on its current frame buffer and render view. Callers should therefore
 * fetch Output, FrameBufferView and RenderBitmap anew rather than keep them. Behaviours are
 * attached once the window is complete and detached first on Dispose. The graphics device and
 * Direct2D context are passed in and not disposed here.
 */
using System;
using System.Windows.Forms;
using SeldaVik.Core;
using SharpDX;
using SharpDX.Multimedia;
using SharpDX.Windows;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using DeviceContext = SharpDX.Direct3D11.DeviceContext;
using SharpDX.Direct3D;
using SharpDX.D3DCompiler;
using Matrix = SharpDX.Matrix;
using Device = SharpDX.Direct3D11.Device;
using SeldaVik.Core.Collections;
using System.Collections.Generic;
using System.Drawing;
using SharpDX.Direct2D1;
using SharpDX.Mathematics.Interop;
using SeldaVik.Graphics.Direct2D;


namespace SeldaVik.Graphics.Direct3D11.Desktop
{
    #region RenderWindow

    public class RenderWindow : IDisposable
    {
        #region Fields
        
        readonly Direct3D11GraphicsDevice graphicsDevice;
        readonly Direct2DRenderContext d2dContext;
        readonly DynamicConstantBuffer constantBuffer;

        RenderWindowCreationOptions creationOptions;
        public bool IgnorePosition { get; set; }

        public RenderWindowCreationOptions CreationOptions { get { return this.creationOptions; } }

        readonly IReadOnlyList<IRenderWindowBehaviour> behaviours;

        RenderWindowForm renderForm;
        public RenderWindowForm RenderForm { get { return this.renderForm; } }

        /// <summary>
        /// Starts at the enum default, Normal, so OnResize acts only on a minimise, maximise or
        /// restore. Drag resizing is handled by ResizeEnd instead.
        /// </summary>
        FormWindowState lastWindowState;

        SwapchainWithDirect2DSupport swapChain;

        RenderOutput renderOutput;
        public RenderOutput Output { get { return this.renderOutput; } }

        public FrameBufferView FrameBufferView { get { return this.swapChain.FrameBufferView; } }
        public Bitmap1 RenderBitmap { get { return this.swapChain.SurfaceBitmap; } }

        public bool FlipSequential
        {
            get
            {
                return this.creationOptions.PreferFlipSequential;
            }
            set
            {
                // The swap chain is rebuilt only when the value actually changes; CreateSwapChain
                // also replaces Output.
                if (this.creationOptions.PreferFlipSequential != value)
                {
                    this.creationOptions.PreferFlipSequential = value;

                    SeldaVik.Core.Utilities.SafeDispose(ref this.swapChain);
                    this.CreateSwapChain(this.creationOptions);
                }
            }
        }

        #endregion

        #region Properties

        public SharpDX.Rectangle Bounds
        {
            get
            {
                return new SharpDX.Rectangle(this.renderForm.Left, this.renderForm.Top, this.renderForm.Width, this.renderForm.Height);
            }
            set
            {
                // Ignored entirely while IgnorePosition is set. Setting an unchanged rectangle
                // does nothing; any difference moves and sizes the form and then resizes the swap
                // chain.
                if (!this.IgnorePosition)
                {
                    var oldValue = new SharpDX.Rectangle(this.renderForm.Left, this.renderForm.Top, this.renderForm.Width, this.renderForm.Height);

                    if (oldValue != value)
                    {
                        this.renderForm.Left = value.Left;
                        this.renderForm.Top = value.Top;
                        this.renderForm.Width = value.Width;
                        this.renderForm.Height = value.Height;

                        this.Resize();
                    }
                }
            }
        }

        #endregion


        #region Constructor        

        public RenderWindow(
            Direct3D11GraphicsDevice graphicsDevice, Direct2DRenderContext d2dContext, 
            INamed source, RenderWindowCreationOptions creationOptions,
            IReadOnlyList<IRenderWindowBehaviour> behaviours)
        {
            this.graphicsDevice = graphicsDevice;
            this.d2dContext = d2dContext;

            this.creationOptions = creationOptions;
            this.behaviours = behaviours;

            this.renderForm = new RenderWindowForm(source, creationOptions.CompositionMode);

            // Starts at 400 by 300 until Bounds or the user changes it.
            this.renderForm.Width = 400;
            this.renderForm.Height = 300;
            renderForm.BackColor = System.Drawing.Color.Black; // This stops flickering, but unfortunately doesn't allow for transparency. :(           
            renderForm.ResizeEnd += OnResizeEnd;
            renderForm.Resize += OnResize;

            // One Vector4 constant buffer is created here and handed to every RenderOutput this
            // window builds; it is disposed with the window.
            this.constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector4>();

            this.CreateSwapChain(creationOptions);

            // Behaviours attach last, so they see a window whose swap chain and Output already
            // exist. If CreateSwapChain throws, none are attached.
            foreach (var behaviour in behaviours)
                behaviour.Attach(this);
        }


        #endregion

        void OnResize(object sender, EventArgs e)
        {
            if (this.lastWindowState != this.renderForm.WindowState)
            {
                this.lastWindowState = this.renderForm.WindowState;
                this.Resize();
            }
        }

        public void SetOptions(RenderWindowCreationOptions creationOptions)
        {
            // Unlike FlipSequential, this always rebuilds the swap chain, even for identical
            // options.
            if (this.swapChain != null)
                this.swapChain.Dispose();

            this.creationOptions = creationOptions;
            CreateSwapChain(creationOptions);
        }

        #region Methods

        void OnResizeEnd(object sender, EventArgs e)
        {
            this.Resize();
        }

        public void Resize()
        {
            this.swapChain.Resize();
            // The swap chain's frame buffer and render view may change on resize, so Output is
            // rebuilt on them.
            this.renderOutput = new RenderOutput(graphicsDevice, this.swapChain.FrameBufferView, this.swapChain.RenderView, constantBuffer);
        }

        public void Present(bool verticalSync)
        {
            this.swapChain.Present(verticalSync);
        }

        #endregion

        public void Dispose()
        {
            // Behaviours are detached while the swap chain and form still exist. The swap chain is
            // then disposed before the form whose handle it uses.
            foreach (var behaviour in this.behaviours)
                behaviour.Detatch(this);

            this.swapChain.Dispose();
            this.renderForm.Dispose();
            this.constantBuffer.Dispose();
        }

        /// <summary>
        /// Only WindowCompositionMode.Disabled is handled. Any other mode throws, which also makes the
        /// constructor throw.
        /// </summary>
        private void CreateSwapChain(RenderWindowCreationOptions creationOptions)
        {
            switch (creationOptions.CompositionMode)
            {
                case WindowCompositionMode.Disabled:
                    this.swapChain = this.graphicsDevice.ResourceFactory.CreateSwapchainWithDirect2DSupport(this.graphicsDevice, this.renderForm.Handle, this.d2dContext.DeviceContext, creationOptions.PreferFlipSequential);
                    break;
                default:
                    throw new NotImplementedException("composition not supported yet");
            }

            this.renderOutput = new RenderOutput(graphicsDevice, this.swapChain.FrameBufferView, this.swapChain.RenderView, constantBuffer);
        }
    }

    #endregion
}
