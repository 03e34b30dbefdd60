/*
 * Supplies a modifier that blends two face-weight channels into a third on the GPU with a compute
 * shader, then runs its parent modifiers. This stores the channel indices, the blend amount and
 * the parents in fields and returns a bound method, so the delegate uses whatever values the
 * latest call set. The blend binds the amount as a constant, the count buffer and the two source
 * channels as inputs, and the target channel as output. It then dispatches once per face and
 * unbinds these views before the parents run.
 */
#region usings
using System;

using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;

using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Graphics.Direct3D11.GpuGeometry.Shaders;
using SeldaVik.Runtime.Attributes;


#endregion usings

#pragma warning disable 1591

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class CombineFaceweightModifier : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        WeightShaders weightShaders;
        /// <summary>
        /// Holds the single float blend amount, which is rewritten on every run of the modifier.
        /// </summary>
        DynamicConstantBuffer cbamount;

        public CombineFaceweightModifier(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }

            this.graphicsDevice = graphicsDevice;

            this.weightShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<WeightShaders>(
                SchaderCollectionStorage.Default);

            cbamount = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<float>();
        }

        
        [Metadata("flt.library.graphics.direct3d11.gpugeometry.blendfaceweight", "BlendFaceWeight", "Direct3D11", SubCategory = "Modifiers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Default(true)] bool enabled,
            float amount,
            int source1,
            int source2,
            int targetChannel,
            Spread<GeometryModifierDelegate> parentModifiers)
        {
            this.source1 = source1;
            this.source2 = source2;
            this.targetChannel = targetChannel;
            this.amount = amount;
            this.parentModifiers = parentModifiers;
            return this.GeometryModifierDelegate;
        }
        int source1;
        int source2;
        int targetChannel;
        float amount;
        Spread<GeometryModifierDelegate> parentModifiers;
        private void GeometryModifierDelegate(GeometryModifierContext modifierContext)
        {
            // Geometry with fewer than two face-weight channels is left untouched by this blend,
            // and in that case only the parent modifiers are run.
            if (modifierContext.geometryData.IndexWeightChannelCount < 2)
            {
                parentModifiers.ApplyAll(modifierContext);
                return;
            }
            GpuGeometryDataStore gpudata = modifierContext.geometryData;
            Direct3D11GraphicsContext context = modifierContext.GraphicsContext;

                        
            // The amount is uploaded and bound at compute slot 0 before the ThreeWay shader is
            // set.
            context.WriteConstantBuffer(cbamount, ref amount);
            context.ResourceBindings.AttachConstantBuffer(cbamount, 0, ResourceBindingStageFlags.Compute);

            context.SetComputeState(weightShaders.ThreeWay());

            // attach resource views
            context.ResourceBindings.AttachBufferReadView(gpudata.readCountBuffer.ReadView, 0, ResourceBindingStageFlags.Compute);
            // Read slot 0 holds the count buffer and slots 1 and 2 hold the two source channels,
            // while the target is written through write slot 0. The channel indices are passed on
            // as given, with no range check here.
            context.ResourceBindings.AttachBufferReadView(gpudata.GetIndexWeightReadView(source1), 1, ResourceBindingStageFlags.Compute);
            context.ResourceBindings.AttachBufferReadView(gpudata.GetIndexWeightReadView(source2), 2, ResourceBindingStageFlags.Compute);
            context.ResourceBindings.AttachBufferWriteViewCompute(gpudata.GetIndexWeightWriteView(targetChannel), 0);

            // dispatch
            modifierContext.geometryData.DispatchPerFace(context, false);
                        
            // detach resource views
            context.ResourceBindings.DetachResourceReadViews(0, 3, ResourceBindingStageFlags.Compute);
            // The three read slots from 0 and the write slot are cleared, so the parent modifiers
            // start with these views unbound.
            context.ResourceBindings.DetachWriteViewCompute(0);

            // The parents run after the blend, so they see the updated target channel.
            parentModifiers.ApplyAll(modifierContext);
        }

        /// <summary>
        /// Releases the shader collection and the constant buffer taken in the constructor.
        /// </summary>
        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(this.weightShaders);
            Utilities.SafeDispose(ref cbamount);
        }
    }
}
