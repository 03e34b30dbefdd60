/*
 * A scene post-processing unit that draws its input texture into an output frame buffer with a
 * reset-alpha shader, using a depth or a stencil reference. The constructor creates a dynamic
 * constant buffer and gets a shader collection from the device's factory. Apply binds the input
 * and the buffer to pixel slot 0, pushes the output, picks the pipeline by EffectProperties.Mode,
 * writes the matching reference, draws, then pops and unbinds. Dispose frees the buffer and hands
 * the collection back to the factory.
 */
using System;
using System.Runtime.InteropServices;

using SharpDX;
using SharpDX.Direct3D;
using SharpDX.DXGI;
using SharpDX.Direct3D11;

using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ComVisible( false )]
    public class ResetAlphaUnit : IScenePostProcessorUnit , IDisposable {
        private Direct3D11GraphicsDevice graphicsDevice;
        private DynamicConstantBuffer constantBuffer;
        private ResetAlphaShaders shaders;

        private ScenePostProcessorUnitDescriptor descriptor;
        public ScenePostProcessorUnitDescriptor Descriptor {
            get { return this.descriptor; }
        }

        public Properties EffectProperties {
            get;
            private set;
        }

        public String Name {
            get { return "Tonemap"; }
        }

        public enum Mode {
            Depth , Stencil
        }

        public class Properties {
            public Mode Mode;
            public float DepthReference;
            public UInt32 StencilReference;
        }
        
        public ResetAlphaUnit( Direct3D11GraphicsDevice graphicsDevice ) {
            if ( graphicsDevice == null ) {
                throw new ArgumentNullException( "graphicsDevice" );
            }

            this.graphicsDevice = graphicsDevice;
            // The buffer is typed on float. Both references that Apply writes, the float depth
            // value and the UInt32 stencil value, are four bytes.
            constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<float>();
            // The factory gets a lambda that builds ResetAlphaShaders for this device. The
            // collection it returns is handed back through Release in Dispose.
            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ResetAlphaShaders>( () => new ResetAlphaShaders( this.graphicsDevice ) , SchaderCollectionStorage.Default );
            descriptor = new ScenePostProcessorUnitDescriptor();
            descriptor.Kind = ScenePostProcessorKind.ResetAlpha;
            // The output format is fixed to 8-bit normalized RGBA, whatever the input format is.
            descriptor.CustomOutputFormat = SharpDX.DXGI.Format.R8G8B8A8_UNorm;

            // Until a caller edits this object, Mode is Depth (the first enum value) and both
            // references are 0.
            EffectProperties = new Properties();
        }

        public void Apply( IScenePostProcessorContext processorContext , Texture2dReadView input , FrameBufferView outputFrameBuffer ) {
            var context = this.graphicsDevice.GraphicsContext;
            // No vertex layout is bound. With the triangle-list topology set here, the three
            // vertices drawn below form a single triangle.
            context.AttachNullLayout( PrimitiveTopology.TriangleList );

            context.ResourceBindings.AttachTextureReadView( input , slot: 0 , stageFlags: ResourceBindingStageFlags.Pixel );
            context.ResourceBindings.AttachConstantBuffer( constantBuffer , slot: 0 , stageFlags: ResourceBindingStageFlags.Pixel );
            
            // Push and pop bracket the draw, so the frame buffer that was bound before is restored
            // afterwards.
            context.PushFrameBuffer( outputFrameBuffer );
            // Each call sends only one of the two references to the shader. The property for the
            // other mode is ignored.
            if ( EffectProperties.Mode == Mode.Depth ) {
                context.SetPipelineState( shaders.GetPipelineState_Depth() );
                context.WriteConstantBuffer( constantBuffer , EffectProperties.DepthReference );
            }
            else {
                context.SetPipelineState( shaders.GetPipelineState_Stencil() );
                context.WriteConstantBuffer( constantBuffer , EffectProperties.StencilReference );
            }

            context.DrawPoints( 3 , 0 );

            context.PopFrameBuffer();
            // Only the texture at slot 0 is unbound; the constant buffer stays attached.
            context.ResourceBindings.DetachResourceReadView( slot: 0 , stageFlags: ResourceBindingStageFlags.Pixel );
        }

        public void Dispose() {
            constantBuffer.Dispose();
            this.graphicsDevice.ShaderCollectionFactory.Release( shaders );
        }
    }
}
