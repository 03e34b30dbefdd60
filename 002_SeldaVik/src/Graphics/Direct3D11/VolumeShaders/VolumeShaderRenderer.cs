using System;
using System.Collections.Generic;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

using SeldaVik.Core;
using SeldaVik.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Graph;

using SeldaVik.Graphics.Direct3D11.Effects;
using SeldaVik.Graphics.Direct3D11.TextureShaders;

namespace SeldaVik.Graphics.Direct3D11.VolumeShaders
{
    /// <summary>
    /// Renders a multi-pass volume effect. Its input and output pins are created on the container
    /// at construction.
    /// </summary>
    public class VolumeShaderRenderer : IRenderHost, IDisposable
    {
        readonly Direct3D11GraphicsDevice graphicsDevice;
        readonly IRootNodeContainer container;

        EffectInstance effect;
        VolumeShaderTechniqueInfo techniqueInfo;
        VolumeShaderTechniqueInfo selectedTechnique;

        IDataSink<Texture3dReadView> textureInput;
        IDataSink<bool> useDefaultSize;
        IDataSink<bool> preserveIfDisabled;
        IDataSink<Vector3> defaultSize;
        IDataSink<bool> useFormat;
        IDataSink<Format> format;
        IDataSink<bool> applyMipsOnLastPass;
        IDataSink<bool> clearFirst;
        IDataSink<Color4> clearFirstColor;
        IDataSink<bool> enabled;

        ResourcePoolEntry<WriteableVolumeTexturetWithReadView, RenderVolumeDesc> lastFrameResult;
        VolumeShaderContext textureContext;

        List<Action> effectPinActions;
        List<Action<VolumeShaderContext>> contextActions;

        public IDataSource<Texture3dReadView> textureOutput;

        List<ResourcePoolEntry<WriteableVolumeTexturetWithReadView, RenderVolumeDesc>> intermediateTargets = new List<ResourcePoolEntry<WriteableVolumeTexturetWithReadView, RenderVolumeDesc>>();

        public VolumeShaderRenderer(Direct3D11GraphicsDevice graphicsDevice, IRootNodeContainer container, byte[] bytecode)
        {
            this.graphicsDevice = graphicsDevice;
            this.container = container;

            this.textureContext = new VolumeShaderContext(this.graphicsDevice);
            this.effect = EffectInstance.FromMemory(graphicsDevice, bytecode);
            // Only technique 0 is used, and its pass annotations are parsed once here.
            this.techniqueInfo = new VolumeShaderTechniqueInfo(effect.GetTechniqueByIndex(0));
            this.selectedTechnique = this.techniqueInfo;

            this.textureInput = container.CreateDataSink<Texture3dReadView>("Input", null);
            this.useDefaultSize = container.CreateDataSink<bool>("Use Default Size", false);
            // The default size is 32 on each axis.
            this.defaultSize = container.CreateDataSink<Vector3>("Default Size", new Vector3(32f));
            this.useFormat = container.CreateDataSink<bool>("Use Format", false);
            this.format = container.CreateDataSink<Format>("Format", Format.R8G8B8A8_UNorm);
            this.applyMipsOnLastPass = container.CreateDataSink<bool>("Mips On Last Pass", false);
            this.clearFirst = container.CreateDataSink<bool>("Clear First Pass", false);
            this.clearFirstColor = container.CreateDataSink<Color4>("Clear First Color", Color4.Black);
            this.enabled = container.CreateDataSink<bool>("Enabled", true);
            this.preserveIfDisabled = container.CreateDataSink<bool>("PreserveIfDisabled", false);
            this.textureOutput = container.CreateDataSource<Texture3dReadView>("Output");

            // Standard pin actions and context actions both come from the same effect variables.
            // The context actions read the current VolumeShaderContext.
            this.effectPinActions = EffectActionFactory.ProcessStandardPinActions(this.graphicsDevice, container, this.effect);
            this.contextActions = VolumeEffectActionFactory.ProcessTextureShadersActions(this.graphicsDevice, container, this.effect);
        }

        public void Dispose()
        {
            // Pooled targets are unlocked, which hands them back to the pool rather than
            // destroying them.
            for (int i = 0; i < intermediateTargets.Count; i++)
            {
                intermediateTargets[i].Unlock();
            }

            intermediateTargets.Clear();

            // The last frame's result also goes back to the pool, and the effect is disposed last.
            if (lastFrameResult != null)
            {
                lastFrameResult.Unlock();
                lastFrameResult = null;
            }

            SeldaVik.Core.Utilities.SafeDispose(ref effect);
        }
    }
}
