/*
 * Puts a desktop render window into the root patch as a node. AssignContainer creates the Texture
 * sink, the Vertical Sync parameter (default on) and the Control source, then builds the window
 * and a FlareControl around its form, adds that control to the output window collector and
 * publishes the node itself through Control. Evaluate draws the current texture into the window
 * and Present shows it with the parameter's vertical sync. Dispose takes the control out of the
 * collector before disposing it and the window.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Input;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Desktop;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Nodes.RootPatch {

    /// <summary>
    /// The output window: draws its input texture into the window each frame and shows it on
    /// Present. Its control joins the output windows, so input and timeline keys come from it.
    /// </summary>
    [RootPatchNode(Name = "Window", Category = "Direct3D11", SystemName = "flt.root.dx11.window", AlwaysRun = true)]
    [ComVisible(false)]
    public class RenderWindowNode : IRootNodeInstance, IFlareControlState, IPresentable, IDisposable {

        private readonly IRenderWindowFactory windowFactory;
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private readonly OutputWindowCollector windowCollector;

        private RenderWindow renderWindow;
        private FlareControl control;

        /// <summary>
        /// The pins, the window and the control are all created in AssignContainer, so Evaluate,
        /// Present and Dispose expect it to have run first.
        /// </summary>
        private IDataSink<Texture2dReadView> texture;
        private INodeParameter<bool> verticalSync;
        private IDataSource<IFlareControlState> controlOutput;

        public RenderWindowNode(IRenderWindowFactory windowFactory, Direct3D11GraphicsDevice graphicsDevice, OutputWindowCollector windowCollector) {
            this.windowFactory = windowFactory;
            this.graphicsDevice = graphicsDevice;
            this.windowCollector = windowCollector;
        }

        public string Name { get { return "Window"; } }

        public FlareControl AttachedControl { get { return this.control; } }

        public void AssignContainer(IRootNodeContainer container) {
            this.texture = container.CreateDataSink<Texture2dReadView>("Texture");
            this.verticalSync = container.CreateParameter<bool>("Vertical Sync", true);
            this.controlOutput = container.CreateDataSource<IFlareControlState>("Control");

            this.renderWindow = this.windowFactory.CreateRenderWidow(this, new RenderWindowCreationOptions() {
                CompositionMode = WindowCompositionMode.Disabled,
                EnableDirect2d = true,
                EnableDirect3dRendering = true,
                PreferFlipSequential = false
            });
            // The control wraps the window's form, so it lives exactly as long as the window.
            this.control = new FlareControl(this.renderWindow.RenderForm);
            this.windowCollector.Add(this.control);
            // The node is its own control state, so downstream nodes reach the window through
            // AttachedControl.
            this.controlOutput.Value = this;
        }

        public void Evaluate() {
            // An unconnected texture still clears the window to opaque black, and a connected one
            // keeps its aspect ratio.
            var options = new OutputDrawOptions() {
                ClearColor = new SharpDX.Color4(0, 0, 0, 1),
                Luminance = 1,
                ClearIfNullTexture = true,
                PreserveAspectRatio = true
            };
            this.renderWindow.Output.DrawTexture(this.graphicsDevice.GraphicsContext, this.texture.Value, null, ref options);
        }

        public void Present() {
            this.renderWindow.Present(this.verticalSync.Value);
        }

        public void Dispose() {
            // The control leaves the collector before it is disposed, and the window whose form it
            // wraps is disposed last.
            this.windowCollector.Remove(this.control);
            this.control.Dispose();
            this.renderWindow.Dispose();
        }
    }
}
