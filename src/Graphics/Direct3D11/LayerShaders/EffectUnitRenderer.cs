/*
 * Builds an effect unit from bytecode that must split into exactly two pixel shaders: index 0
 * draws without a mask and index 1 draws with one. The Output pin carries Call as a delegate. When
 * a layer context invokes it, Call lets the parent delegates act first and then registers this
 * unit if Enabled is set. The effect processor later calls Apply with the input texture. Apply
 * binds the reflected shader inputs, picks the mask-aware or plain shader, and queues the
 * unbinding of those inputs as a clean-up task.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.D3DCompiler.Reflection;
using SeldaVik.Core.Graphics;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Effects;

namespace SeldaVik.Graphics.Direct3D11.LayerShaders
{
    public class EffectUnitRenderer : IRenderHost, IDisposable, IEffectUnit
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private FullScreenTriangleShaders triShaders;
        private readonly IRootNodeContainer container;
        private PixelShaderResource[] pixelShaders;
        /// <summary>
        /// Descriptor exposed to the processor: no clear colour, input texture in slot 0, no custom
        /// output format and no mip chain; nothing in this class changes it.
        /// </summary>
        private EffectUnitDescriptor descriptor = new EffectUnitDescriptor
        {
            ClearColor = null,
            ContextOnlyOperation = false,
            InputTextureSlot = 0,
            OutputCustomFormat = false,
            RequiresMipChain = false
        };
        private IDataSink<bool> enabled;
        private IDataSink<EffectUnitMaskProperties> maskProperties;
        private IDataSink<Spread<EffectLayerDelegate>> parents;
        private IDataSource<EffectLayerDelegate> output;
        private ShaderInputReflector inputReflector;

        public EffectUnitDescriptor Descriptor
        {
            get { return descriptor; }
        }

        public EffectUnitRenderer(Direct3D11GraphicsDevice graphicsDevice, IRootNodeContainer container, byte[] shaderByteCode)
        {
            this.container = container;
            this.graphicsDevice = graphicsDevice;
            this.container = container;


            enabled = container.CreateDataSink<bool>("Enabled", true);
            parents = container.CreateDataSink<Spread<EffectLayerDelegate>>("Parents");

            maskProperties = container.CreateDataSink<EffectUnitMaskProperties>("Mask Properties", new EffectUnitMaskProperties());
            output = container.CreateDataSource<EffectLayerDelegate>("Output");
            // Downstream effect layers receive Call itself through this pin and invoke it with
            // their own context.
            output.Value = Call;
            
            triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>();

            var ranges = MultiPartShaderReader.Split(shaderByteCode);

            // Any other part count fails construction before any reflector or shader is created.
            if (ranges.Count != 2)
            {
                throw new ArgumentOutOfRangeException("we should have 2 pixel shaders");
            }

            // Only the first part is reflected, so the input pins and bindings come from shader
            // 0's pixel-stage resources alone.
            var reflection = ShaderReflectionBuilder.ReflectShader(new ShaderReflection(ranges[0]));
            inputReflector = new ShaderInputReflector(graphicsDevice, container, new EffectUnitReflectionPredicate(), reflection, ResourceBindingStageFlags.Pixel);
            pixelShaders = new PixelShaderResource[ranges.Count];
            pixelShaders[0] = graphicsDevice.ResourceFactory.CreatePixelShader(new ShaderByteCode(ShaderByteCodeType.PixelShader, ranges[0]));
            pixelShaders[1] = graphicsDevice.ResourceFactory.CreatePixelShader(new ShaderByteCode(ShaderByteCodeType.PixelShader, ranges[1]));
        }

        public void Dispose()
        {
            inputReflector.Dispose();
            pixelShaders.SafeDisposeAll();
            graphicsDevice.ShaderCollectionFactory.Release(triShaders);
        }

        /// <summary>
        /// The parent delegates are applied even when this unit is disabled, so a disabled unit
        /// only drops itself from the chain and not its parents.
        /// </summary>
        public void Call(IEffectLayerContext context)
        {
            if (parents.Value != null)
                parents.Value.ApplyAll(context);

            if (enabled.Value)
                context.Register(this);
        }

        public void Apply(IEffectProcessorContext process, Texture2dReadView input)
        {
            // A null mask pin value falls back to EffectUnitMaskProperties.Default.
            var maskProps = maskProperties.Value == null ? EffectUnitMaskProperties.Default : maskProperties.Value;
            var context = graphicsDevice.GraphicsContext;
            inputReflector.Apply(context);
            
            // A local mask takes precedence: it is handed to the processor and shader 1 is used
            // whatever UseMask says.
            if (maskProps.UseLocalMask)
            {
                process.ApplyCustomMask(maskProps.LocalMask);
                
                PipelineState state = PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, pixelShaders[1]);
                context.SetPipelineState(state);
                
            }else if (process.MaskTexture != null && maskProps.UseMask)
            {
                PipelineState state = PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, pixelShaders[1]);
                context.SetPipelineState(state);
            }
            else
            {
                PipelineState state = PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, pixelShaders[0]);
                context.SetPipelineState(state);
               
            }
            // Detaching is deferred to the processor's clean-up, so the inputs bound above stay on
            // the context until the draw that uses them is done.
            process.AppendCustomCleanTask(()=>inputReflector.Detach(context));
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext)
        {
        }

        
    }
}
