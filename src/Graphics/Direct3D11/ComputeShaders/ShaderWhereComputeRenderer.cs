/*
 * Runs a compute shader that appends elements into a structured buffer and exposes the result as
 * graph outputs. The constructor loads the effect from bytecode, uses its first pass, creates the
 * input and output pins, and collects two lists of per-frame actions from the effect's variables.
 * Process (re)creates the buffer views when needed, runs those actions, and dispatches the shader
 * when the Enabled pin is set. It then publishes the read view. The views and the effect are owned
 * here and released by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.Core;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11.Effects;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Graphics.Direct3D11.ComputeShaders
{
    public class ShaderWhereComputeRenderer : IDisposable
    {
        readonly Direct3D11GraphicsDevice graphicsDevice;
        readonly IRootNodeContainer container;
        EffectInstance effect;
        EffectPass pass;
        /// <summary>
        /// SRV over the same buffer as writeView, published on the Output pin.
        /// </summary>
        StructuredBufferReadView readView;

        // UAV bound to CS to write.
        StructuredBufferWriteView writeView;

        IDataSink<int> outputSize;
        IDataSource<StructuredBufferReadView> output;
        IDataSource<StructuredBufferCounterSource> outputCounter;
        IDataSink<bool> enabled;

        /// <summary>
        /// Built by EffectActionFactory from the effect's variables, these copy pin values into the
        /// effect before each dispatch.
        /// </summary>
        List<Action<int>> effectPinActions;
        /// <summary>
        /// Each action reads fields of renderContext and writes them into matching effect
        /// variables.
        /// </summary>
        List<Action<ComputeRenderContext>> contextActions;

        /// <summary>
        /// One context object is reused every frame, and its fields are overwritten before the
        /// actions run.
        /// </summary>
        ComputeRenderContext renderContext = new ComputeRenderContext();

        public ShaderWhereComputeRenderer(Direct3D11GraphicsDevice graphicsDevice, IRootNodeContainer container, byte[] shaderByteCode)
        {
            this.container = container;
            this.graphicsDevice = graphicsDevice;
            this.container = container;

            this.effect = EffectInstance.FromMemory(graphicsDevice, shaderByteCode);
            this.pass = this.effect.GetTechniqueByIndex(0).GetPassByIndex(0);


            this.outputSize = container.CreateDataSink<int>("Output Element Count", 128, 0);
            this.enabled = container.CreateDataSink<bool>("Enabled", true, 10000);

            this.output = container.CreateDataSource<StructuredBufferReadView>("Output", 0);
            this.outputCounter = container.CreateDataSource<StructuredBufferCounterSource>("Counter Source", 0);

            // Both action lists are built once from the effect's variables, so they stay fixed for
            // the renderer's lifetime.
            this.contextActions = ComputeActionFactory.ProcessLayerContextActions(this.graphicsDevice, container, this.effect);
            this.effectPinActions = EffectActionFactory.ProcessStandardPinActionsSpread(this.graphicsDevice, container, this.effect);
        }

        public void Process()
        {
            // Both views belong to one buffer, so a change in the requested count releases them
            // together. For example, if the count goes from 128 to 256, the 128-element views are
            // dropped and a 256-element buffer is built below.
            if (this.writeView != null && this.writeView.ElementCount != this.outputSize.Value)
            {
                Utilities.SafeDispose(ref writeView);
                Utilities.SafeDispose(ref readView);
            }

            if (this.writeView == null)
            {
                // Only the two views are kept in fields; the buffer object itself leaves scope at
                // the end of this block.
                using (var memory2D = this.graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer(this.outputSize.Value, 4))
                {
                    this.readView = memory2D.AcquireReadView();
                    // The write view is opened in append mode, so the shader appends rather than
                    // writing by index. The counter source built next lets downstream nodes read
                    // how many elements were appended.
                    this.writeView = memory2D.AcquireWriteView(StructuredBufferWriteViewOption.Append);
                }

                // A new counter source is issued only when the buffer is recreated.
                this.outputCounter.Value = new StructuredBufferCounterSource(this.writeView);
            }

            var graphicsContext = graphicsDevice.GraphicsContext;

            if (this.enabled.Value)
            {

                this.renderContext.OutputView = this.writeView;
                this.renderContext.OutputElementCount = this.writeView.ElementCount;

                // Context actions run before the pass is applied, so values such as
                // OUTPUTELEMENTCOUNT are already in the effect when Apply uploads it.
                for (var i = 0; i < this.contextActions.Count; i++)
                {
                    this.contextActions[i](this.renderContext);
                }

                for (int i = 0; i < this.effectPinActions.Count; i++)
                {
                    // Each pin action is called with index 0.
                    this.effectPinActions[i](0);
                }
                pass.Apply(graphicsContext);
                // The UAV is bound to compute slot 0 after Apply. It is detached right after the
                // dispatch so it does not stay attached to the compute stage.
                graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(this.writeView, 0, 0);
                graphicsContext.DispatchX(this.readView.ElementCount);
                graphicsContext.ResourceBindings.DetachWriteViewCompute(0);
            }


            // This is published even when disabled, so downstream nodes keep getting the last
            // buffer contents.
            this.output.Value = this.readView;
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref writeView);
            Utilities.SafeDispose(ref readView);
            Utilities.SafeDispose(ref effect);
        }
    }

}
