/*
 * Groups the five Direct3D 11 shader stages of a draw into one value. Factories build vertex–pixel
 * and vertex–geometry–pixel pipelines, a copy-and-modify step adds hull and domain shaders, and
 * Apply binds every stage to a device context at once. Because it is a struct, copies are
 * independent, so a stored pipeline can be extended without altering it.
 */
using SharpDX;
using SharpDX.Direct3D11;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11
{
    [ComVisible(false)]
    public struct PipelineState
    {
        /// <summary>
        /// A null field means that stage is left unbound when Apply runs.
        /// </summary>
        public VertexShaderResource vertexShader;
        public HullShaderResource hullShader;
        public DomainShaderResource domainShader;
        public GeometryShaderResource geometryShader;
        public PixelShaderResource pixelShader;

        public PipelineState(VertexShaderResource vertexShader, HullShaderResource hullShader, DomainShaderResource domainShader, GeometryShaderResource geometryShader, PixelShaderResource pixelShader)
        {
            this.vertexShader = vertexShader;
            this.hullShader = hullShader;
            this.domainShader = domainShader;
            this.geometryShader = geometryShader;
            this.pixelShader = pixelShader;
        }

        public static PipelineState VSPS(VertexShaderResource vertexShader, PixelShaderResource pixelShader)
        {
            return new PipelineState(vertexShader, null, null, null, pixelShader);
        }


        public static PipelineState VS_GS_PS(VertexShaderResource vertexShader, GeometryShaderResource geometryShader, PixelShaderResource pixelShader)
        {
            return new PipelineState(vertexShader, null, null, geometryShader, pixelShader);
        }

        /// <summary>
        /// Works on a copy of this struct, so the original keeps its hull and domain shaders; for
        /// example, VSPS(vs, ps).WithTesselation(hs, ds) returns a four-stage pipeline while the
        /// VSPS value stays two-stage.
        /// </summary>
        public PipelineState WithTesselation(HullShaderResource hullShader, DomainShaderResource domainShader)
        {
            var ret = this;
            ret.hullShader = hullShader;
            ret.domainShader = domainShader;
            return ret;
        }

        internal void Apply(DeviceContext deviceContext)
        {
            // Every stage is set, null ones included, so a shader left bound by an earlier
            // pipeline is cleared rather than kept.
            deviceContext.VertexShader.Set(vertexShader == null ? null : vertexShader.Shader);
            deviceContext.HullShader.Set(hullShader == null ? null : hullShader.Shader);
            deviceContext.DomainShader.Set(domainShader == null ? null : domainShader.Shader);
            deviceContext.GeometryShader.Set(geometryShader == null ? null : geometryShader.Shader);
            deviceContext.PixelShader.Set(pixelShader == null ? null : pixelShader.Shader);
        }
    }
}
