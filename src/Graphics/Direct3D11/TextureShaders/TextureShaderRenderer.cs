/*
 * Sets up a texture shader from an effect file. It wraps each technique and its passes in info
 * objects and creates the pins: a technique chooser keyed by name, output size and format, mips,
 * first-pass clear, enable and preserve switches, and the texture Output. The renderer holds
 * pooled render targets, both intermediate ones and the previous frame's result, and unlocks them
 * on disposal. Pin actions and texture-context actions are built from the effect's variables so
 * that each pass can be filled in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SharpDX;
using SharpDX.DXGI;
using Buffer = SharpDX.Direct3D11.Buffer;
using Device = SharpDX.Direct3D11.Device;
using SeldaVik.Graphics.Direct3D11.Effects;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using Vector2 = SharpDX.Vector2;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;

namespace SeldaVik.Graphics.Direct3D11.TextureShaders
{
    public partial class TextureShaderRenderer : IRenderHost, IDisposable {

        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private readonly IRootNodeContainer container;
        private FullScreenTriangleShaders triShaders;

        private EffectInstance effect;
        private TextureShaderTechniqueInfo selectedTechnique;
        /// <summary>
        /// One entry per effect technique, in the effect's index order.
        /// </summary>
        private Spread<TextureShaderTechniqueInfo> techniques = new Spread<TextureShaderTechniqueInfo>();
        private IDataSink<Texture2dReadView> textureInput;
        private IDataSink<string> techniqueNames;
        private IDataSink<bool> useDefaultSize, preserveIfDisabled;
        private IDataSink<Vector2> defaultSize;
        private IDataSink<bool> useFormat;
        private IDataSink<Format> format;
        private IDataSink<bool> applyMipsOnLastPass;
        private IDataSink<bool> clearFirst;
        private IDataSink<Color4> clearFirstColor;
        private IDataSink<bool> enabled;

        private string techniqueName="";
        /// <summary>
        /// The previous result stays locked in the pool while held; it is null when none is kept.
        /// </summary>
        private ResourcePoolEntry<RenderTargetWithReadView,RenderTargetDesc> lastFrameResult;
        private TextureShaderContext textureContext;
        /// <summary>
        /// Pooled targets stay locked until they are unlocked, at the latest in Dispose.
        /// </summary>
        private List<ResourcePoolEntry<RenderTargetWithReadView, RenderTargetDesc>> intermediateTargets  = new List<ResourcePoolEntry<RenderTargetWithReadView, RenderTargetDesc>>();

        /// <summary>
        /// These pin actions take no slice index, unlike the layer renderers' per-slice versions.
        /// </summary>
        private List<Action> effectPinActions;
        private List<Action<TextureShaderContext>> contextActions;

        public IDataSource<Texture2dReadView> textureOutput;

        public TextureShaderRenderer(Direct3D11GraphicsDevice graphicsDevice, IRootNodeContainer container, byte[] bytecode) {
            this.graphicsDevice = graphicsDevice; this.container = container;

            textureContext = new TextureShaderContext(this.graphicsDevice);
            effect = EffectInstance.FromMemory(graphicsDevice, bytecode);
            triShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>();
            
            // The spread is sized to the effect's technique count; techniques[0] below needs at
            // least one technique.
            techniques.SliceCount = effect.TechniqueCount;
            for (int t = 0; t < techniques.SliceCount; t++) {
                techniques[t] = new TextureShaderTechniqueInfo(effect.GetTechniqueByIndex(t));
            }

            selectedTechnique = techniques[0];

            textureInput = container.CreateDataSink<Texture2dReadView>("Input");
            // Each technique name serves as both key and display text, and the pin defaults to the
            // first technique's name.
            var techSelector = techniques.Select(t => new Tuple<string, string>(t.Name, t.Name)).ToArray();
            var techniqueMetadata = new PropertyMetadata("Techniques");
            techniqueMetadata.SetOptionalAttribute(new StringOptions(()=>techSelector));
            techniqueMetadata.SetOptionalAttribute(StringType.KeyedChoice);
            techniqueNames = container.CreateDataSink<string>(techniqueMetadata, techSelector[0].Item1);
            useDefaultSize = container.CreateDataSink<bool>("Use Default Size", false);
            // A Vector2 built from a single value sets both components, so the default size is 256
            // by 256.
            defaultSize = container.CreateDataSink<Vector2>("Default Size", new Vector2(256));

            useFormat = container.CreateDataSink<bool>("Use Format", false);
            format = container.CreateDataSink<Format>("Format", Format.R8G8B8A8_UNorm);
            applyMipsOnLastPass = container.CreateDataSink<bool>("Mips On Last Pass", false);
            clearFirst = container.CreateDataSink<bool>("Clear First Pass", false);
            clearFirstColor = container.CreateDataSink<Color4>("Clear First Color", Color4.Black);

            enabled = container.CreateDataSink<bool>("Enabled", true);
            preserveIfDisabled = container.CreateDataSink<bool>("PreserveIfDisabled", false);
           
            textureOutput = container.CreateDataSource<Texture2dReadView>("Output");

            effectPinActions = EffectActionFactory.ProcessStandardPinActions(graphicsDevice, container, effect);
            contextActions = TextureEffectActionFactory.ProcessTextureShadersActions(graphicsDevice, container, effect);
            selectedTechnique = techniques[0];
        }

        /// <summary>
        /// Pooled targets are unlocked back to their pool rather than disposed, since the pool owns
        /// them.
        /// </summary>
        public void Dispose() {
            for (int i = 0; i < intermediateTargets.Count; i++) {
                intermediateTargets[i].Unlock();
            }
            intermediateTargets.Clear();
            if (lastFrameResult != null) {
                lastFrameResult.Unlock();
                lastFrameResult = null;
            }
            effect.SafeDispose();
            graphicsDevice.ShaderCollectionFactory.Release(triShaders);
        }
    }

    /// <summary>
    /// Wraps one effect technique with a pass info for each of its passes, built once in pass index
    /// order.
    /// </summary>
    public sealed class TextureShaderTechniqueInfo
    {
        private EffectTechnique technique;
        private TextureShaderPassInfo[] passes;

        public TextureShaderTechniqueInfo(EffectTechnique technique) {
            this.technique = technique;
            passes = new TextureShaderPassInfo[technique.PassCount];

            for (int i = 0; i < technique.PassCount; i++)
            {
                passes[i] = new TextureShaderPassInfo(technique.GetPassByIndex(i));
            }
        }

        public string Name { get { return technique.Name; } }
        public TextureShaderPassInfo[] Passes { get { return passes; } }
    }
}
