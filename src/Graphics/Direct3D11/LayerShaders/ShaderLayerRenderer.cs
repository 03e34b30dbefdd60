/*
 * Runs effect-file shaders as render layers. Each renderer takes pass 0 of technique 0 and
 * publishes a named command on its Output pin that invokes its Render method.
 * ShaderLayerComputeRenderer loops over the transform slices, filling pin and per-object variables
 * for each, and then applies the pass and dispatches once. ShaderLayerRenderer draws every
 * geometry slice. It reads topology, per-vertex and instance-count annotations from the pass at
 * construction and uses them to choose how each slice is drawn. Both run context actions once per
 * render before the per-slice work.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;
using Device = SharpDX.Direct3D11.Device;
using SeldaVik.Graphics.Direct3D11.Effects;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;

namespace SeldaVik.Graphics.Direct3D11.LayerShaders
{

    /// <summary>
    /// Per-slice data handed to object actions; each renderer reuses a single instance and
    /// overwrites it for every slice, so an action reading it later sees the last slice's values.
    /// </summary>
    public sealed class LayerRenderObject
    {
        public Geometry Geometry;
        public Matrix WorldMatrix;
        public int Index;
    }

    /// <summary>
    /// Compute variant: it has no geometry and ends with a dispatch instead of draws.
    /// </summary>
    public class ShaderLayerComputeRenderer : IRenderHost, IDisposable
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private readonly IRootNodeContainer container;

        private EffectInstance effect;
        private EffectPass pass;
        private IDataSink<Dispatcher> dispatcher;
        private IDataSink<Spread<Matrix>> transform;
        private IDataSource<RenderLayerItem> output;
        private IDataSink<bool> enabled;
        private LayerRenderObject renderObject = new LayerRenderObject();
        
        /// <summary>
        /// Pin actions take the slice index, context actions run once per render, and object
        /// actions run once per slice with the shared render object.
        /// </summary>
        private List<Action<int>> effectPinActions;
        private List<Action<RenderLayerContext>> contextActions;
        private List<Action<RenderLayerContext, LayerRenderObject>> objectActions;

        public ShaderLayerComputeRenderer(Direct3D11GraphicsDevice graphicsDevice, IRootNodeContainer container, byte[] shaderByteCode)
        {
            this.container = container;
            this.graphicsDevice = graphicsDevice;
            this.container = container;


            effect = EffectInstance.FromMemory(graphicsDevice, shaderByteCode);
            var technique = effect.GetTechniqueByIndex(0);
            pass = technique.GetPassByIndex(0);
            dispatcher = container.CreateDataSink<Dispatcher>("Dispatcher");
            transform = container.CreateDataSink<Spread<Matrix>>("Transform In", Spread<Matrix>.SingleItem(Matrix.Identity), -8);
            enabled = container.CreateDataSink<bool>("Enabled", true, 10000);
            output = container.CreateDataSource<RenderLayerItem>("Output");
            output.Value = RenderLayerItem.Command(this.container.Title.Value, Render);

            effectPinActions = EffectActionFactory.ProcessStandardPinActionsSpread(graphicsDevice, container, effect);
            contextActions = LayerActionFactory.ProcessLayerContextActions(graphicsDevice, container, effect);
            objectActions = LayerActionFactory.ProcessLayerContextObjectActions(graphicsDevice, container, effect);
        }

        private void Render(RenderLayerContext layerContext)
        {
            // With neither a pin dispatcher nor a context dispatcher there is nothing to run, so
            // the method returns before touching the context.
            if (dispatcher.Value == null && layerContext.CustomDispatcher ==null) return;
            if (enabled.Value)
            {
                var context = layerContext.GraphicsContext;
                context.ClearPipelineState();
                var matrices = transform.Value;
                var matrixSpread = matrices.Buffer;

                // Compute objects carry no geometry, so object actions always see Geometry as null
                // here.
                renderObject.Geometry = null;
                for (int t = 0; t < contextActions.Count; t++)
                {
                    contextActions[t].Invoke(layerContext);
                }

                // All slices are processed before a single pass apply and dispatch, so with three
                // matrices the actions run three times but only the values left by slice 2 are in
                // place for the dispatch.
                for (int s = 0; s < transform.Value.SliceCount; s++)
                {
                    renderObject.WorldMatrix = transform.Value[s];

                    for (int i = 0; i < effectPinActions.Count; i++)
                    {
                        effectPinActions[i].Invoke(s);
                    }

                    for (int i = 0; i < objectActions.Count; i++)
                    {
                        objectActions[i].Invoke(layerContext, renderObject);
                    }

                }

                
                // Applied after every action has written its effect variables and before the
                // dispatch reads them.
                pass.Apply(context);
                
                // A dispatcher supplied by the layer context overrides the Dispatcher pin.
                if (layerContext.CustomDispatcher != null)
                {
                    layerContext.CustomDispatcher.Dispatch(context);
                    return;
                }

                dispatcher.Value.Dispatch(context);
                
            }
        }

        public void Dispose()
        {
            effect.SafeDispose();
        }


        public void Apply(Direct3D11GraphicsContext graphicsContext)
        {
        }

        
    }

    /// <summary>
    /// Draw variant: it renders every geometry slice with the effect pass, one draw call per
    /// non-null slice.
    /// </summary>
    public class ShaderLayerRenderer : IRenderHost, IDisposable
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private readonly IRootNodeContainer container;

        private EffectInstance effect;
        private EffectPass pass;

        /// <summary>
        /// Built from the pass signature; geometry is attached through it unless Force Null Layout
        /// is set.
        /// </summary>
        private GeometryBindingContext bindingContext;

        private LayerRenderObject renderObject = new LayerRenderObject();

        private IDataSink<RenderState> renderState;
        private IDataSink<Spread<Geometry>> geometry;
        private IDataSink<Spread<Matrix>> transform;
        private IDataSink<Spread<int>> instanceCounts;
        private IDataSink<bool> forceNullLayout;
        private IDataSource<RenderLayerItem> output;
        private IDataSink<bool> enabled;

        private List<Action<int>> effectPinActions;
        private List<Action<RenderLayerContext>> contextActions;
        private List<Action<RenderLayerContext, LayerRenderObject>> objectActions;
        /// <summary>
        /// Stays at the enum default, Undefined, unless the topology annotation parses; Undefined
        /// leaves the geometry's own topology in place.
        /// </summary>
        private PrimitiveTopology forcedTopology;
        private bool drawPerVertex;
        private int instanceCount;

        public ShaderLayerRenderer(Direct3D11GraphicsDevice graphicsDevice, IRootNodeContainer container, byte[] shaderByteCode)
        {
            this.container = container;
            this.graphicsDevice = graphicsDevice;
            this.container = container;


            effect = EffectInstance.FromMemory(graphicsDevice, shaderByteCode);
            var technique = effect.GetTechniqueByIndex(0);
            pass = technique.GetPassByIndex(0);

            renderState = container.CreateDataSink<RenderState>("Render State", null, -10);
            geometry = container.CreateDataSink<Spread<Geometry>>("Geometry", null, -9);
            transform = container.CreateDataSink<Spread<Matrix>>("Transform In", Spread<Matrix>.SingleItem(Matrix.Identity), -8);
            // -1 per slice means "no pin override", so the annotation count or a plain draw
            // decides.
            instanceCounts = container.CreateDataSink<Spread<int>>("Instances Count", Spread<int>.SingleItem(-1), -7);
            forceNullLayout = container.CreateDataSink<bool>("Force Null Layout", false, -6);
            enabled = container.CreateDataSink<bool>("Enabled", true, 10000);

            output = container.CreateDataSource<RenderLayerItem>("Output");
            output.Value = RenderLayerItem.Command(this.container.Title.Value, Render);

            string top = null;
            // Parsed case-insensitively, so "trianglestrip" gives TriangleStrip; a name that fails
            // to parse is ignored and leaves the field Undefined.
            if (pass.TryGetStringAnnotationByName("topology", ref top))
            {
                try
                {
                    forcedTopology = (PrimitiveTopology)Enum.Parse(typeof(PrimitiveTopology), top, true);
                }
                catch
                {
                }
            }

            drawPerVertex = false;
            // Left false when the pass has no pervertex annotation.
            pass.TryGetBoolAnnotationByName("pervertex", ref drawPerVertex);

            instanceCount = 0;
            // Left 0 when absent; only a value above 1 leads to instanced drawing.
            pass.TryGetIntAnnotationByName("instancecount", ref instanceCount);

            effectPinActions = EffectActionFactory.ProcessStandardPinActionsSpread(graphicsDevice, container, effect);
            contextActions = LayerActionFactory.ProcessLayerContextActions(graphicsDevice, container, effect);
            objectActions = LayerActionFactory.ProcessLayerContextObjectActions(graphicsDevice, container, effect);
            bindingContext = graphicsDevice.CreateGeometryBindingContext(pass.Signature);
        }

        /// <summary>
        /// Carries the layer context and renderer so Execute can run the whole draw sequence
        /// against any graphics context.
        /// </summary>
        private struct LayerRenderTask : IGraphicsCommand
        {
            public RenderLayerContext layerContext;
            public ShaderLayerRenderer renderer;

            public string Name { get { return renderer.container.Title.Value; } }

            public void Execute(Direct3D11GraphicsContext graphicsContext)
            {
                 graphicsContext.ClearPipelineState();
                var matrices = renderer. transform.Value;
                var matrixSpread = matrices.Buffer;

                // The state is pushed only when set, and the identical check at the end pops it,
                // so push and pop stay paired.
                if (renderer.renderState.Value != null)
                {
                    graphicsContext.PushState(renderer.renderState.Value);
                }

                for (int t = 0; t < renderer.contextActions.Count; t++)
                {
                    renderer.contextActions[t].Invoke(layerContext);
                }

                // The loop runs for the larger slice count; with one geometry and three matrices,
                // i runs 0 to 2 and both spreads are read at each index.
                int count = SpreadUtilities.SpreadMax(renderer.transform.Value.SliceCount, renderer.geometry.Value.SliceCount);
                for (int i = 0; i < count; i++)
                {
                    var geometry = renderer.geometry.Value[i];
                    // A null geometry slice is skipped entirely: no attach, no actions and no draw
                    // for that index.
                    if (geometry != null)
                    {
                        // Force Null Layout attaches no input layout with TriangleList and lets
                        // the geometry attach its own buffers, bypassing the signature-matched
                        // binding context.
                        if (renderer.forceNullLayout.Value)
                        {
                            graphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);
                            geometry.Attach(graphicsContext);
                        }
                        else
                        {
                            graphicsContext.TryAttachGeometry(geometry, renderer.bindingContext);
                        }

                        // The render object is filled before the actions so object actions see
                        // this slice's geometry, index and matrix.
                        renderer.renderObject.Geometry = geometry;
                        renderer.renderObject.Index = i;
                        renderer.renderObject.WorldMatrix = renderer.transform.Value[i];
                        for (int j = 0; j < renderer.effectPinActions.Count; j++)
                        {
                            renderer.effectPinActions[j].Invoke(i);
                        }

                        for (int t = 0; t < renderer.objectActions.Count; t++)
                        {
                            renderer.objectActions[t].Invoke(layerContext, renderer.renderObject);
                        }

                        // Applied after the per-slice actions set the variables; the forced
                        // topology is set afterwards so it replaces the one from attaching.
                        renderer.pass.Apply(graphicsContext);

                        if (renderer.forcedTopology != PrimitiveTopology.Undefined)
                        {
                            graphicsContext.SetPrimitiveTopology(renderer.forcedTopology);
                        }

                        // Draw selection order: the pervertex annotation first, then a pin
                        // instance count of 0 or more, then an annotation count above 1, and
                        // otherwise a plain draw. For example, a pin value of -1 with an
                        // annotation of 4 draws 4 instances.
                        if (renderer.drawPerVertex)
                        {
                            renderer.geometry.Value[i].DrawPerVertex(graphicsContext);
                        }
                        else
                        {
                            if (renderer.instanceCounts.Value[i] > -1)
                            {
                                geometry.DrawInstanced(graphicsContext,renderer.instanceCounts.Value[i]);
                            }
                            else
                            {
                                if (renderer.instanceCount > 1)
                                {
                                    geometry.DrawInstanced(graphicsContext, renderer.instanceCount);
                                }
                                else
                                {
                                    geometry.Draw(graphicsContext);
                                }
                            }
                        }

                    }
                }

                if (renderer.renderState.Value != null)
                {
                    graphicsContext.PopState();
                }
            }
        }

        private void Render(RenderLayerContext layerContext)
        {
            // Without a geometry spread nothing runs, not even the context actions.
            if (geometry.Value == null) return;
            if (enabled.Value)
            {
                // The task is built and executed at once on the layer context's graphics context.
                LayerRenderTask task = new LayerRenderTask { layerContext = layerContext, renderer = this };
                task.Execute(layerContext.GraphicsContext);
            }
        }

        public void Dispose()
        {
            // Both the effect and the binding context created in the constructor are released
            // here.
            effect.SafeDispose();
            bindingContext.SafeDispose();
        }


        public void Apply(Direct3D11GraphicsContext graphicsContext)
        {
        }

        
    }
}
