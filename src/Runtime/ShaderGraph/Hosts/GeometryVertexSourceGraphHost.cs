/*
 * Exposes a shader-graph vertex shader, loaded from a byte array, as a vertex source node that
 * draws a connected geometry. The constructor registers parameters, sinks and an output on the
 * container, then publishes itself as the output. CheckPixelMaterialOptions negotiates vertex
 * features with a pixel material and stores the outcome. Prepare binds shaders and input, sets the
 * world matrix and draws.
 */
using System;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Graphics.RenderPipeline;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Runtime.ShaderGraph.Hosts
{
    public class GeometryVertexSourceGraphHost : 
        IDirect3D11VertexSource, IVertexSource, IDisposable
    {
        public void Clean(RenderLayerContext layerContext)
        {
        }

        /// <summary>
        /// Returns without drawing or touching pipeline state when the vertex shader or the
        /// geometry is missing.
        /// </summary>
        public void Prepare(RenderLayerContext layerContext, PixelShaderResource pixelShader)
        {
            if (shaderGraphData.VertexShader == null) {
                return;
            }
            if (geometry.Value == null) {
                return;
            }

            var graphicsContext = layerContext.GraphicsContext;

            // Pairs the graph's vertex shader with the caller's pixel shader before any input is
            // attached.
            var vsps = PipelineState.VSPS(shaderGraphData.VertexShader, pixelShader);
            graphicsContext.SetPipelineStateRef(ref vsps);

            var vertexBinder = shaderGraphData.BindingContext;

            // With Force Null Input on, the geometry's vertex data is not attached; only its
            // topology is set before drawing.
            if (forceNullInput.Value) {
                graphicsContext.AttachNullLayout(geometry.Value.Topology);
                shaderGraphData.Attach(graphicsContext);
                var nullInputWorld = worldTransform.Value;
                layerContext.SetWorldMatrix(graphicsContext, ref nullInputWorld);
                geometry.Value.Draw(graphicsContext);
                return;
            }

            // If the geometry cannot be attached through the graph's binding context, nothing is
            // drawn.
            if (!graphicsContext.TryAttachGeometry(geometry.Value, vertexBinder)) {
                return;
            }

            // Shader resources are attached only after input succeeds, and the world matrix is set
            // just before the draw call.
            shaderGraphData.Attach(graphicsContext);
            var world = worldTransform.Value;
            layerContext.SetWorldMatrix(graphicsContext, ref world);
            geometry.Value.Draw(graphicsContext);
        }

        private Direct3D11GraphicsDevice graphicsDevice;

        private VertexShaderGraphData shaderGraphData;

        private IDataSource<IDirect3D11VertexSource> output;
        private INodeParameter<bool> forceNullInput;
        private INodeParameter<bool> enableTexCoord;
        private INodeParameter<bool> enableInstanceId;
        private INodeParameter<bool> enableVertexId;
        private INodeParameter<bool> enableObjectId;

        private IDataSink<Geometry> geometry;
        private IDataSink<SharpDX.Matrix> worldTransform;

        public GeometryVertexSourceGraphHost(
            Direct3D11GraphicsDevice graphicsDevice, 
            IRootNodeContainer container,
            byte[] data)
        {
            this.graphicsDevice = graphicsDevice;
            // Defaults: null input and object id output off; texture coordinates, instance id and
            // vertex id on.
            forceNullInput = container.CreateParameter<bool>("Force Null Input", false);
            enableTexCoord = container.CreateParameter<bool>("Enable TexCoord", true);
            enableInstanceId = container.CreateParameter<bool>("Enable Instance Id", true);
            enableVertexId = container.CreateParameter<bool>("Enable Vertex Id", true);
            enableObjectId = container.CreateParameter<bool>("Enable Object Id Out", false);
            geometry = container.CreateDataSink<Geometry>(new PropertyMetadata("Geometry", 0));
            // Defaults to identity, so an unconnected transform leaves the geometry untransformed.
            worldTransform = container.CreateDataSink<SharpDX.Matrix>(new PropertyMetadata("World Transform", 0), SharpDX.Matrix.Identity);

            // Built before the output is published, so the shader graph exists for any later
            // Prepare call.
            shaderGraphData = VertexShaderGraphData.FromByteArray(this.graphicsDevice, data);
            output = container.CreateDataSource<IDirect3D11VertexSource>(new PropertyMetadata("Output", 0));
            output.Value = this;
        }

        public bool CheckPixelMaterialOptions(
            ref PixelMaterialOptions pixelMaterialOptions, 
            out VertexSourceResult result)
        {
            // World position is always required, and tangent space and vertex colour are never
            // requested; object id is optional only when its parameter is on.
            var options = new VertexSourceOptions() {
                NormalVector = FeatureRequirement.Optional,
                TangentSpace = FeatureRequirement.Disabled,
                TextureCoordinates = FeatureRequirement.Optional,
                VertexColor = FeatureRequirement.Disabled,
                WorldPosition = FeatureRequirement.Required,
                ObjectId = enableObjectId.Value ? FeatureRequirement.Optional : FeatureRequirement.Disabled,
            };
            // The match result is returned as is, while the granted features in result set the
            // stored options; depth-only rendering and tessellation stay off.
            var pipelineResult = RenderPipelineUtilities.TryMatchPipeline(ref options, ref pixelMaterialOptions, out result);
            this.options.DepthOnlyRendering = false;
            this.options.TexturingEnabled = result.TextureCoordinates;
            this.options.NormalMappingEnabled = result.TangentSpace;
            this.options.ShadingModel = pixelMaterialOptions.ShadingModel;
            this.options.TesselationEnabled = false;
            this.options.ObjectIdEnabled = result.ObjectId;
            return pipelineResult;
        }

        private GeometryRendererOptions options;

        public void Dispose()
        {
            Utilities.SafeDispose(ref shaderGraphData);
        }
    }
}
