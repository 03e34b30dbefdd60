/*
 * Acts as a G-buffer pixel material whose pixel shader and buffers come from serialized shader
 * graph data. The constructor registers two boolean parameters and an output data source on the
 * node container, and it publishes itself as the output value. It then decodes the byte array into
 * a PixelShaderGraphData. Renderers get fixed requirements from GetMaterialOptions and the shader
 * from GetPixelShader, and they call Prepare to bind the graph's buffers.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.Core.Graphics.RenderPipeline;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Runtime.Graph;
using SharpDX.Direct3D;
using SharpDX.DXGI;
using System;

namespace SeldaVik.Runtime.ShaderGraph.Hosts
{
    public class GBufferMaterialShaderGraphHost : IDirect3D11PixelMaterial, IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        PixelShaderGraphData shaderGraphData;

        IDataSource<IDirect3D11PixelMaterial> output;
        INodeParameter<bool> enableTexCoord;
        INodeParameter<bool> enableObjectId;
        
        public GBufferMaterialShaderGraphHost(Direct3D11GraphicsDevice graphicsDevice, IRootNodeContainer container, byte[] data)
        {
            this.graphicsDevice = graphicsDevice;
            enableTexCoord = container.CreateParameter<bool>("Enable TexCoord",true);
            enableObjectId = container.CreateParameter<bool>("Enable Object Id", false);

            output = container.CreateDataSource<IDirect3D11PixelMaterial>(new PropertyMetadata("Output"));
            // The node output carries the host itself, so whatever consumes it calls back into
            // this object as a pixel material.
            output.Value = this;
            shaderGraphData = PixelShaderGraphData.FromByteArray(this.graphicsDevice, data);
        }

        public void Clean(RenderLayerContext layerContext)
        {
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref shaderGraphData);
        }

        public PixelMaterialOptions GetMaterialOptions(RenderPhaseType renderPhase)
        {
            // renderPhase is not consulted; every phase gets PBR metallic shading that needs only
            // normals and world position from the vertex source.
            PixelMaterialOptions options = new PixelMaterialOptions();
            options.FlatNormalsEnabled = false;
            options.PerformsClipping = false;
            options.ShadingModel = ShadingModel.PbrMetallic;
            options.NormalVector = FeatureRequirement.Required;
            options.WorldPosition = FeatureRequirement.Required;
            options.TangentSpace = FeatureRequirement.Disabled;
            options.TextureCoordinates = FeatureRequirement.Disabled;
            options.VertexColor = FeatureRequirement.Disabled;
            options.WritesCustomDepth = false;

            return options;
        }
        public PixelShaderResource GetPixelShader(ref VertexSourceResult vertexSourceResult, RenderPhaseType renderPhase)
        {
            // The same shader comes back for every vertex source result and every phase.
            return shaderGraphData.PixelShader;
        }

        public void Prepare(RenderLayerContext layerContext)
        {
            // Only the graph's hidden and noise buffers are bound here; the shader is handed out
            // separately through GetPixelShader.
            shaderGraphData.Attach(layerContext.GraphicsContext);
        }
    }
}
