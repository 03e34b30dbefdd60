/*
 * Renders a multi-pass volume effect into pooled 3D render targets and publishes the last one on
 * the Output pin. The constructor loads the effect, creates the node's pins and builds two action
 * lists from the effect's variables. Each Apply releases the previous call's intermediate targets
 * and works out a starting size and format. It then runs every pass into a freshly locked target.
 * After each pass it records that target in the shared VolumeShaderContext, so later passes can
 * read it as PREVIOUS or PASSRESULTn. The final target is held across calls until a newer result,
 * a disabled frame or Dispose releases it.
 */
using System;
using System.Collections.Generic;
using SharpDX;
using SharpDX.Direct3D;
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
        /// <summary>
        /// Apply reads its passes from selectedTechnique, which the constructor sets to the same
        /// object as techniqueInfo.
        /// </summary>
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

        /// <summary>
        /// The target whose read view is on Output. It stays locked across Apply calls so that view
        /// remains valid until it is replaced or released.
        /// </summary>
        ResourcePoolEntry<WriteableVolumeTexturetWithReadView, RenderVolumeDesc> lastFrameResult;
        VolumeShaderContext textureContext;

        List<Action> effectPinActions;
        List<Action<VolumeShaderContext>> contextActions;

        public IDataSource<Texture3dReadView> textureOutput;

        /// <summary>
        /// Holds every target locked during an Apply except the final one. They stay locked until
        /// the start of the next Apply or Dispose.
        /// </summary>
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

        /// <summary>
        /// Runs the passes of the technique, each into a pooled volume whose slices are drawn as
        /// one instance each; the last volume becomes the output and stays locked until the next
        /// frame replaces it.
        /// </summary>
        public void Apply(Direct3D11GraphicsContext graphicsContext)
        {
            // Targets from the previous Apply go back to the pool before any new ones are locked,
            // so the pool can hand them out again this frame.
            for (int i = 0; i < intermediateTargets.Count; i++)
            {
                intermediateTargets[i].Unlock();
            }
            intermediateTargets.Clear();

            // When disabled, the held result is released and Output cleared only if
            // PreserveIfDisabled is false. Otherwise the last output stays published and locked.
            if (!enabled.Value)
            {
                if (!preserveIfDisabled.Value && lastFrameResult != null)
                {
                    lastFrameResult.Unlock();
                    lastFrameResult = null;
                    textureOutput.Value = null;
                }
                return;
            }

            var input = textureInput.Value;
            // Each default axis is truncated to an int and clamped to at least 1. For example,
            // (0.5, 40.7, -3) gives (1, 40, 1).
            var initialSize = useDefaultSize.Value || input == null
                ? new Int3(Math.Max(1, (int)defaultSize.Value.X), Math.Max(1, (int)defaultSize.Value.Y), Math.Max(1, (int)defaultSize.Value.Z))
                : input.Size;
            // As with the size, a missing input forces the Format pin value.
            var initialFormat = useFormat.Value || input == null ? format.Value : input.Format;

            // Standard pin actions run once per Apply, while context actions run once per pass
            // below.
            foreach (var action in effectPinActions)
                action();

            // This clears the stored pass results, so PASSRESULT indices count from the first pass
            // of this Apply.
            textureContext.SetInitial(input);

            var currentSize = initialSize;
            var currentFormat = initialFormat;
            ResourcePoolEntry<WriteableVolumeTexturetWithReadView, RenderVolumeDesc> result = null;
            var passes = selectedTechnique.Passes;

            for (int p = 0; p < passes.Length;)
            {
                // A pass repeats RepeatCount times; with RepeatNext set, the block of it and the
                // next RepeatNext passes repeats as a whole.
                int blockLength = Math.Min(passes.Length - p, 1 + Math.Max(0, passes[p].RepeatNext));
                // Example: with five passes, where pass 1 has RepeatNext 1 and RepeatCount 3 and
                // the rest have zeros, the order is 0, 1, 2, 1, 2, 1, 2, 3, 4. The repeat fields
                // of pass 2 are never read, because p skips the whole block. blockLength is
                // clipped so a block never runs past the last pass.
                int repeatCount = Math.Max(1, passes[p].RepeatCount);

                for (int r = 0; r < repeatCount; r++)
                {
                    for (int b = 0; b < blockLength; b++)
                    {
                        var pass = passes[p + b];

                        // Size chains from the previous pass unless SizeAsInitial is set. Scaling
                        // truncates and clamps to 1, so 32 scaled by 0.5 gives 16 and 32 scaled by
                        // 0.01 gives 1.
                        var size = pass.SizeAsInitial ? initialSize : currentSize;
                        if (pass.TextureScale.HasValue)
                        {
                            var scale = pass.TextureScale.Value;
                            size = new Int3(Math.Max(1, (int)(size.X * scale.X)), Math.Max(1, (int)(size.Y * scale.Y)), Math.Max(1, (int)(size.Z * scale.Z)));
                        }
                        // Format.Unknown means the pass keeps the previous pass's format.
                        var passFormat = pass.TextureFormat != Format.Unknown ? pass.TextureFormat : currentFormat;

                        var target = graphicsDevice.ResourceCache.LockVolume(new RenderVolumeDesc
                        {
                            Size = size,
                            Format = passFormat,
                            WriteMode = VolumeWriteMode.RenderTarget,
                        });
                        // The target is recorded as soon as it is locked, so the next Apply
                        // releases it unless it ends up as the final result.
                        intermediateTargets.Add(target);

                        textureContext.SetOutputSize(size);
                        // Context actions run after SetOutputSize, so TARGETSIZE matches this
                        // pass. They also run before SetLastTexture, so PREVIOUS and PASSRESULTn
                        // refer only to earlier passes.
                        foreach (var action in contextActions)
                            action(textureContext);

                        var volume = target.Resource;
                        graphicsContext.PushFrameBuffer(volume.FrameBuffer);
                        // result is null only until the first pass completes, so only the very
                        // first target is cleared, not later repetitions.
                        if (result == null && clearFirst.Value)
                            graphicsContext.ClearRenderTarget(volume.RenderView, clearFirstColor.Value);
                        graphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);
                        pass.Apply(graphicsContext);
                        graphicsContext.DrawPointsInstanced(3, size.Z);
                        graphicsContext.PopFrameBuffer();

                        // This pass's view becomes PREVIOUS for the next pass and takes the next
                        // PASSRESULT index.
                        textureContext.SetLastTexture(volume.ReadView);
                        currentSize = size;
                        currentFormat = passFormat;
                        result = target;
                    }
                }
                p += blockLength;
            }

            // With no passes the input is passed straight through, and any held lastFrameResult is
            // left locked.
            if (result == null)
            {
                textureOutput.Value = input;
                return;
            }

            // Taking the final target out of the list keeps it locked past the next Apply. The old
            // output is unlocked only after the new one is ready.
            intermediateTargets.Remove(result);
            if (lastFrameResult != null)
                lastFrameResult.Unlock();
            lastFrameResult = result;
            textureOutput.Value = result.Resource.ReadView;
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
