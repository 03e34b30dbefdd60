/*
 * Lets geometry modifiers run compute passes over a GpuGeometryDataStore. Each dispatch uploads
 * the current ModifierSettings to a constant buffer on compute slot 8, then lets the data store
 * issue an indirect dispatch per vertex or per face. Optional weight channels share compute read
 * slot 40. A modifier attaches the channel it needs before dispatching. Face dispatches clear that
 * slot afterwards; vertex dispatches leave it bound. ApplyAll runs a list of modifier delegates in
 * order against one shared context.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    public sealed class GeometryModifierContext : IDisposable
    {
        /// <summary>
        /// Compute constant buffer slot for ModifierSettings. Shaders run by these dispatches read
        /// their settings from this slot.
        /// </summary>
        private const Int32 ModifierSlot = 8;
        /// <summary>
        /// Read slot shared by face and vertex weight channels, so only one weight channel can be
        /// bound at a time.
        /// </summary>
        private const Int32 WeightSlot = 40;

        public GpuGeometryDataStore geometryData;
        private Direct3D11GraphicsContext graphicsContext;
        private DynamicConstantBuffer settingsBuffer;
        private ModifierSettings settings;
        
        public Direct3D11GraphicsContext GraphicsContext { get { return graphicsContext; } }

        public GeometryModifierContext
            (
                Direct3D11GraphicsDevice graphicsDevice,
                GpuGeometryDataStore geometryData, 
                Direct3D11GraphicsContext graphicsContext
            )
        {
            this.geometryData = geometryData;
            this.graphicsContext = graphicsContext;
            this.settingsBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<ModifierSettings>();
        }

        /// <summary>
        /// Only stored here. The value reaches the GPU at the next DispatchPerVertex or
        /// DispatchPerFace call. It also persists across later dispatches and across modifiers in
        /// ApplyAll until it is set again.
        /// </summary>
        public ModifierSettings Settings
        {
            set
            {
                this.settings = value;
            }
        }

        /// <summary>
        /// The settings are written and attached before dispatching, so the shader sees the latest
        /// Settings value. A weight attached with AttachVertexWeight stays bound afterwards.
        /// </summary>
        public void DispatchPerVertex()
        {
            this.graphicsContext.WriteConstantBuffer<ModifierSettings>(this.settingsBuffer, ref this.settings);
            this.graphicsContext.ResourceBindings.AttachConstantBuffer(this.settingsBuffer, ModifierSlot, ResourceBindingStageFlags.Compute);
            this.geometryData.DispatchPerVertex(this.graphicsContext);
        }

        /// <summary>
        /// clearAccumulator is passed through to the data store. The weight slot is detached after
        /// the dispatch, so each face pass needs its own AttachFaceWeight call.
        /// </summary>
        public void DispatchPerFace(bool clearAccumulator)
        {
            this.graphicsContext.WriteConstantBuffer<ModifierSettings>(this.settingsBuffer, ref this.settings);
            this.graphicsContext.ResourceBindings.AttachConstantBuffer(this.settingsBuffer, ModifierSlot, ResourceBindingStageFlags.Compute);
            this.geometryData.DispatchPerFace(this.graphicsContext, clearAccumulator);
            this.DetachFaceWeight();
        }
        
        /// <summary>
        /// Does nothing when the mesh has no face weight channels. A shader that reads slot 40 then
        /// sees whatever is bound there, or nothing.
        /// </summary>
        public void AttachFaceWeight (Int32 index)
        {
            if (this.geometryData.IndexWeightChannelCount == 0)
            {
                return;
            }

            this.graphicsContext
                .ResourceBindings
                .AttachBufferReadView
                (
                    this.geometryData.GetIndexWeightReadView(index),
                    WeightSlot,
                    ResourceBindingStageFlags.Compute
                );
        }

        /// <summary>
        /// Checks the description's vertex weight count, not the face count. The buffer is chosen
        /// through GetVertexWeightBuffer, which maps index onto the available channels.
        /// </summary>
        public void AttachVertexWeight (Int32 index)
        {
            if (this.geometryData.Description.VertexWeightChannelCount == 0)
            {
                return;
            }

            this.graphicsContext
                .ResourceBindings
                .AttachBufferReadView
                (
                    this.geometryData.GetVertexWeightBuffer(index).ReadView,
                    WeightSlot,
                    ResourceBindingStageFlags.Compute
                );
        }

        /// <summary>
        /// Clears slot 40 whatever was attached there, including a vertex weight.
        /// </summary>
        public void DetachFaceWeight ()
        {
            this.graphicsContext.ResourceBindings.DetachResourceReadView(WeightSlot, ResourceBindingStageFlags.Compute);
        }


        public void Dispose ()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref this.settingsBuffer);
        }

        /// <summary>
        /// Written byte for byte into the constant buffer, so the field order here is the layout
        /// the compute shaders read.
        /// </summary>
        public struct ModifierSettings
        {
            public Vector3 FixedDisplacementStrength;
            public Int32 FixedGeneration;
            public Int32 FailOnZeroAmount;
            public Int32 FixedGenerationPass;
            public Int32 FixedGenerationFail;
            public Int32 GenerationOffsetPass;
            public Int32 GenerationOffsetFail;

            /// <summary>
            /// Starts generation 0 and a displacement strength of one on all axes. It sets the pass
            /// values to 1 and the fail values to 0.
            /// </summary>
            public static ModifierSettings Default
            {
                get
                {
                    return new ModifierSettings
                    {
                        FixedGeneration = 0,
                        FailOnZeroAmount = 0,
                        FixedDisplacementStrength = Vector3.One,
                        FixedGenerationFail = 0,
                        FixedGenerationPass = 1,
                        GenerationOffsetFail = 0,
                        GenerationOffsetPass = 1
                    };
                }
            }
        }
    }

    public static class GeometryModifierContextExtensionMethods
    {
        /// <summary>
        /// A null list does nothing, and null entries are skipped. The delegates run in index order
        /// on the same context, so settings left by one modifier carry into the next.
        /// </summary>
        public static void ApplyAll
            (this Spread<GeometryModifierDelegate> geometryModifiers, GeometryModifierContext modifierContext)
        {
            if (geometryModifiers == null)
            {
                return;
            }

            for (Int32 i = 0; i < geometryModifiers.Count; i++)
            {
                if (geometryModifiers[i] != null)
                {
                    geometryModifiers[i](modifierContext);
                }        
            }
        }
    }
}
