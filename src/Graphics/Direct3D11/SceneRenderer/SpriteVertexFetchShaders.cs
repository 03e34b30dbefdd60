/*
 * Provides the vertex and geometry shader variants that fetch sprite geometry, and joins a chosen
 * pair with the caller's pixel shader into a VS-GS-PS pipeline. Each array is indexed by a
 * four-bit number built from flags, one bit per listed macro, with the first macro as the highest
 * bit.
 */
using System;
using System.Runtime.InteropServices;

using SharpDX;

using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ShaderCollection( name: "Sprite vertex fetch" , storage: SchaderCollectionStorage.PreferShared )]
    [ComVisible( false )]
    public class SpriteVertexFetchShaders : IDisposable {
        protected Direct3D11GraphicsDevice graphicsDevice;

        [ShaderDescriptor( effectPath: @"/fx/scene/vertexfetch/SpriteGeometryFetch.fx" , entryPoint: "VS" , shaderType: ShaderByteCodeType.VertexShader )]
        [ShaderBoolMacro( name: "ENABLE_COLOR" , mode: ShaderBoolMacro.Mode.ZeroOne )]
        [ShaderBoolMacro( name: "ENABLE_SIZE" , mode: ShaderBoolMacro.Mode.ZeroOne )]
        [ShaderBoolMacro( name: "ENABLE_OBJECT_ID" , mode: ShaderBoolMacro.Mode.ZeroOne )]
        [ShaderBoolMacro( name: "ENABLE_CUSTOM_OBJECT_ID" , mode: ShaderBoolMacro.Mode.ZeroOne )]
        protected VertexShaderResource[] vs;

        [ShaderDescriptor( effectPath: @"/fx/scene/vertexfetch/SpriteGeometryFetch.fx" , entryPoint: "GS" , shaderType: ShaderByteCodeType.GeometryShader )]
        [ShaderBoolMacro( name: "ENABLE_COLOR" , mode: ShaderBoolMacro.Mode.ZeroOne )]
        [ShaderBoolMacro( name: "ENABLE_SIZE" , mode: ShaderBoolMacro.Mode.ZeroOne )]
        [ShaderBoolMacro( name: "ENABLE_OBJECT_ID" , mode: ShaderBoolMacro.Mode.ZeroOne )]
        [ShaderBoolMacro( name: "ENABLE_TEXCOORD" , mode: ShaderBoolMacro.Mode.ZeroOne )]
        protected GeometryShaderResource[] gs;

        /// <summary>
        /// Vertex index weights are colour 8, size 4, object ID 2 and custom object ID 1. Example:
        /// size, object ID and custom ID on with colour off gives 4+2+1 = 7.
        /// </summary>
        public PipelineState GetVertexfetcher( bool custopmObjectId , bool enableSize , GeometryRendererOptions rendererOptions , PixelShaderResource pixelShader ) {
            //vertex fetch
            int vsIndex = 0;
            if ( rendererOptions.SourceProvidesColor == true ) {
                vsIndex += 8;
            }
            if ( enableSize == true ) {
                vsIndex += 4;
            }
            if ( rendererOptions.ObjectIdEnabled == true ) {
                vsIndex += 2;
            }
            // The custom object ID flag counts only when object IDs are enabled. On its own,
            // custopmObjectId leaves the index unchanged.
            if ( rendererOptions.ObjectIdEnabled && custopmObjectId == true ) {
                vsIndex += 1;
            }
            var vsResource = this.vs[vsIndex];

            //geometry fetch
            int gsIndex = 0;
            // The geometry index shares the first three weights, but its last bit is texturing
            // rather than custom ID. So colour plus texturing gives 8+1 = 9.
            if ( rendererOptions.SourceProvidesColor == true ) {
                gsIndex += 8;
            }
            if ( enableSize == true ) {
                gsIndex += 4;
            }
            if ( rendererOptions.ObjectIdEnabled == true ) {
                gsIndex += 2;
            }
            if ( rendererOptions.TexturingEnabled == true ) {
                gsIndex += 1;
            }
            var gsResource = this.gs[gsIndex];

            // Both shaders are chosen independently here. The pixel shader is used exactly as the
            // caller supplied it.
            return PipelineState.VS_GS_PS( vsResource , gsResource , pixelShader );
        }

        /// <summary>
        /// Frees both variant arrays. The pixel shader passed to GetVertexfetcher is not owned
        /// here.
        /// </summary>
        public void Dispose() {
            SeldaVik.Core.Utilities.SafeDisposeAll( this.vs );
            SeldaVik.Core.Utilities.SafeDisposeAll( this.gs );
        }
    }
}
