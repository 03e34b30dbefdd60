/*
 * Runs a compute effect into one structured output buffer each time Process is called, and
 * publishes that buffer's read view on the "Output" pin. The constructor loads the effect from
 * bytecode and creates the graph pins. It also builds two action lists from the effect: context
 * actions that receive a shared ComputeRenderContext, and pin actions that push pin values into
 * the effect. Process keeps the buffer views across frames and rebuilds them only when the
 * requested element count or stride changes. It then runs both action lists, applies the first
 * pass, dispatches with the write view bound at slot 0 and unbinds it.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11.Effects;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Graph;
using SharpDX.D3DCompiler;
#endregion

namespace SeldaVik.Graphics.Direct3D11.ComputeShaders
{
    public class ShaderSlicewiseComputeRenderer : IDisposable
    {
        #region Nested
        public enum OutputMode
        {
            Fixed,
            Max,
            First
        }
        #endregion
        #region Fields
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private readonly IRootNodeContainer container;

        private EffectInstance effect;
        private EffectPass pass;

        private StructuredBufferReadView readView;
        private StructuredBufferWriteView writeView;

        private IDataSink<OutputMode> outputMode;
        private IDataSink<int> outputSize;
        private IDataSink<int> outputStride;
        private IDataSource<StructuredBufferReadView> output;
        private IDataSink<bool> enabled;

        private List<Action<int>> effectPinActions;
        private List<Action<ComputeRenderContext>> contextActions;
        /// <summary>
        /// Reused across frames; Process overwrites its output view and element count before the
        /// context actions read it.
        /// </summary>
        private ComputeRenderContext renderContext = new ComputeRenderContext();
        #endregion

        #region Constructors
        public ShaderSlicewiseComputeRenderer(Direct3D11GraphicsDevice graphicsDevice, IRootNodeContainer container, byte[] shaderByteCode)
        {
            this.container = container;
            this.graphicsDevice = graphicsDevice;
            this.container = container;


            effect = EffectInstance.FromMemory(graphicsDevice, shaderByteCode);
            
            outputMode = container.CreateDataSink("Output Mode", OutputMode.Max);
            outputSize = container.CreateDataSink("Output Element Count", 128);
            // Default stride is sizeof(float) * 3 = 12, three floats per element.
            outputStride = container.CreateDataSink("Output Stride", sizeof(float) * 3, 1);
            enabled = container.CreateDataSink("Enabled", true, 10000);
            output = container.CreateDataSource<StructuredBufferReadView>("Output", 0);

            // Only technique 0, pass 0 is applied by Process.
            pass = effect.GetTechniqueByIndex(0).GetPassByIndex(0);

            contextActions = ComputeActionFactory.ProcessLayerContextActions(graphicsDevice, container, effect);
            effectPinActions = EffectActionFactory.ProcessStandardPinActionsSpread(graphicsDevice,container, effect);
        }
        #endregion

        #region Methods
        public void Process()
        {
            // When disabled nothing is dispatched, and the Output pin keeps whatever view it was
            // last given.
            if (!enabled.Value)
            {
                return;
            }
            if (writeView != null)
            {
                // Example: views built for 128 elements of stride 12 are kept while the pins stay
                // at 128 and 12; changing the count to 256 disposes both views, so the block below
                // recreates them at the new size.
                if (writeView.ElementCount != outputSize.Value || writeView.Stride != outputStride.Value)
                {
                    Utilities.SafeDispose(ref writeView);
                    Utilities.SafeDispose(ref readView);
                }
            }
            if (writeView == null)
            {
                // The buffer object is held only for the using block; the renderer keeps just its
                // read and write views, and these two are always replaced together.
                using (var outbuffer = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer(outputSize.Value, outputStride.Value))
                {
                    readView = outbuffer.AcquireReadView();
                    writeView = outbuffer.AcquireWriteView();
                }
            }

            var gfx = graphicsDevice.GraphicsContext;

            // The context must carry the current write view and its count before the context
            // actions run, since they read both from renderContext.
            renderContext.OutputView = writeView;
            renderContext.OutputElementCount = writeView.ElementCount;

            for (int i = 0;i<contextActions.Count;i++)
            {
                contextActions[i](renderContext);
            }
            for(int i = 0;i< effectPinActions.Count;i++)
            { 
                // Pin actions are invoked with slice index 0 only.
                effectPinActions[i](0);
            }

            pass.Apply(gfx);
            // Binding after the pass is applied puts the output buffer on compute write slot 0 for
            // the dispatch.
            gfx.ResourceBindings.AttachBufferWriteViewCompute(writeView, 0, 0);
            gfx.DispatchX( readView.ElementCount,64);
            // Unbinding after the dispatch lets downstream code read the same buffer through
            // readView, because Direct3D 11 does not let a resource stay bound for writing while
            // it is bound for reading.
            gfx.ResourceBindings.DetachWriteViewCompute(0);
            
            output.Value = readView;
        }
        public void Dispose()
        {
            Utilities.SafeDispose(ref effect);
            Utilities.SafeDispose(ref readView);
            Utilities.SafeDispose(ref writeView);
        }
        #endregion
    }
}
