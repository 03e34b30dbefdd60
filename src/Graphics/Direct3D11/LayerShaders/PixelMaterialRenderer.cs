/*
 * Compiles the given bytecode into a pixel shader and publishes this instance as a material on its
 * Output pin. The constructor reflects the bytecode once: the shader's input and output semantics
 * fix the material options, and the reflected resources set up a parameter reflector for the pixel
 * stage. The render pipeline then asks for the shader and the options. It calls Prepare before
 * drawing with this material and Clean afterwards, and these two bind and unbind the shader's
 * parameters through the reflector.
 */
#region Using Directives
using System;
using System.Linq;
using SeldaVik.Core;
using SeldaVik.Core.D3DCompiler.Reflection;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.Core.Graphics.RenderPipeline;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11.Effects;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Runtime.Graph;
using SharpDX.D3DCompiler;
#endregion

namespace SeldaVik.Graphics.Direct3D11.LayerShaders
{
    /// <summary>
    /// Pixel shader used as a surface material; the vertex data it asks for comes from its input
    /// semantics.
    /// </summary>
    public class PixelMaterialRenderer : IDirect3D11PixelMaterial, IDisposable
    {
        #region Fields
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private readonly IRootNodeContainer container;
        private IDataSink<bool> enabled;
        private IDataSource<IDirect3D11PixelMaterial> output;
        /// <summary>
        /// Built from the bytecode reflection and bound to the pixel stage only. It is used only in
        /// Prepare and Clean.
        /// </summary>
        private ShaderInputReflector inputReflector;
        private PixelShaderResource pixelShader;
        /// <summary>
        /// Filled once in the constructor and handed out unchanged for every render phase. A change
        /// of semantics needs a new instance.
        /// </summary>
        private PixelMaterialOptions materialOptions;
        #endregion

        #region Properties
        public bool Enabled
        {
            // Reads the sink on each call, so a change on the Enabled pin takes effect without
            // rebuilding the shader.
            get { return enabled.Value; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Both reflections need the same bytecode the shader was made from. For example, a shader
        /// that reads NORMAL and TANGENT gets NormalVector and TangentSpace as Required and every
        /// other vertex feature as Disabled.
        /// </summary>
        public PixelMaterialRenderer(Direct3D11GraphicsDevice graphicsDevice, IRootNodeContainer container, byte[] shaderByteCode)
        {
            this.container = container;
            this.graphicsDevice = graphicsDevice;
            this.container = container;
            enabled = container.CreateDataSink(new PropertyMetadata("Enabled", 0), true);
            output = container.CreateDataSource<IDirect3D11PixelMaterial>(new PropertyMetadata("Output", 0));
            // The output value is this object itself, so downstream nodes call back into
            // GetPixelShader, Prepare and Clean on it.
            output.Value = this;
            pixelShader = this.graphicsDevice.ResourceFactory.CreatePixelShader(new ShaderByteCode(ShaderByteCodeType.PixelShader, shaderByteCode));
            
            // This result feeds the input reflector, while the separate ShaderReflection below is
            // used only for the semantics.
            var reflection = ShaderReflectionBuilder.ReflectShaderBytecode(shaderByteCode);

            var r = new ShaderReflection(shaderByteCode);
            var inputSemantics = ShaderReflectionBuilder.ReflectShaderFunctionInputSemantics(r);
            var outputSemantics = ShaderReflectionBuilder.ReflectShaderFunctionOutputSemantics(r);
            // Semantics are copied out first, so disposing the reflection here does not affect
            // them.
            r.Dispose();

            // Each vertex feature is required only when the shader reads its semantic; tangent
            // space is enabled by either TANGENT or BINORMAL.
            materialOptions = new PixelMaterialOptions()
            {
                FlatNormalsEnabled = false,
                PerformsClipping = false,
                ShadingModel = ShadingModel.PbrMetallic,
                NormalVector = inputSemantics.Contains("NORMAL") ? FeatureRequirement.Required : FeatureRequirement.Disabled,
                WorldPosition = inputSemantics.Contains("POSITIONWORLD") ? FeatureRequirement.Required : FeatureRequirement.Disabled,
                TangentSpace = inputSemantics.Contains("TANGENT") || inputSemantics.Contains("BINORMAL") ? FeatureRequirement.Required : FeatureRequirement.Disabled,
                TextureCoordinates = inputSemantics.Contains("TEXCOORD") ? FeatureRequirement.Required : FeatureRequirement.Disabled,
                VertexColor = inputSemantics.Contains("COLOR") ? FeatureRequirement.Required : FeatureRequirement.Disabled,
                ObjectId = inputSemantics.Contains("OBJECTID") ? FeatureRequirement.Required : FeatureRequirement.Disabled,
                MaterialId = inputSemantics.Contains("MATERIALID") ? FeatureRequirement.Required : FeatureRequirement.Disabled,

                WritesCustomDepth = outputSemantics.Contains("SV_Depth"),
            };
            
            // Created last, after the material options, from the reflection made above with the
            // pixel-material predicate.
            inputReflector = new ShaderInputReflector(this.graphicsDevice, container, new PixelMaterialReflectionPredicate(), reflection, ResourceBindingStageFlags.Pixel);
        }
        #endregion

        #region Methods
        public void Dispose()
        {
            Utilities.SafeDispose(ref inputReflector);
            Utilities.SafeDispose(ref pixelShader);
        }
        /// <summary>
        /// The same shader is returned whatever the vertex source or render phase.
        /// </summary>
        public PixelShaderResource GetPixelShader(ref VertexSourceResult vertexSourceResult, RenderPhaseType renderPhase)
        {
            return pixelShader;
        }
        public void Prepare(RenderLayerContext layerContext)
        {
            // Prepare and Clean should get the same graphics context, so that Clean detaches from
            // the context that Prepare bound to.
            var gfx = layerContext.GraphicsContext;
            
            // Parameters are bound in Prepare and released in Clean, so the two must be called in
            // pairs around each draw.
            inputReflector.Apply(gfx);
        }
        public void Clean(RenderLayerContext layerContext)
        {
            var gfx = layerContext.GraphicsContext;
            
            inputReflector.Detach(gfx);
        }
        /// <summary>
        /// The render phase is ignored here, so every phase sees the same options.
        /// </summary>
        public PixelMaterialOptions GetMaterialOptions(RenderPhaseType renderPhase)
        {
            return materialOptions;
        }
        #endregion
    }
}
