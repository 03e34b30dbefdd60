/*
 * Runs the GPU compute passes that move data between the particle attribute buffers and the packed
 * buffers the FLEX solver uses. CopyParticlesToFlex makes two dispatches. The first writes
 * position and mass into posMassTemp, and the second writes the active indices. ExtractPosition
 * reads posMassTemp back into the Position attribute. The integrator calls the copy before the
 * solve and the extraction after it, with the same posMassTemp. The shader collection is created
 * in the constructor and released in Dispose.
 */
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11.Flex
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class FlexParticlesSystemInterop : IDisposable
	{
		Direct3D11GraphicsDevice graphicsDevice;

		FlexInteropShaders interopShaders;

        public FlexParticlesSystemInterop(Direct3D11GraphicsDevice graphicsDevice)
		{
			this.graphicsDevice = graphicsDevice;

			interopShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FlexInteropShaders>(Core.Graphics.SchaderCollectionStorage.Default);
		}



		public void Dispose()
		{
			graphicsDevice.ShaderCollectionFactory.Release(interopShaders);
		}



		public void CopyParticlesToFlex(ParticleBehaviourContext behaviourContext, ReadWriteStructuredBuffer posMassTemp, ReadWriteStructuredBuffer activeIndices)
		{
			Direct3D11GraphicsContext context = graphicsDevice.GraphicsContext;

			ParticleAttribute attributes = ParticleAttribute.Position;

			// The Mass attribute decides both the binding and the shader. With Mass, it is bound
			// alongside Position and SetInverseMass runs. Without it, SetUniformMass runs with
			// Position alone.
			if (behaviourContext.ResourceBinder.HasAttribute(ParticleAttribute.Mass))
			{
				attributes |= ParticleAttribute.Mass;

				context.SetComputeState(interopShaders.SetInverseMass());
			}
			else
			{
				context.SetComputeState(interopShaders.SetUniformMass());

			}

			var resScope = behaviourContext.ResourceBinder.BindForRead(context, attributes, binderSlot: 1);

			// The attributes are bound at binder slot 1, which keeps UAV slot 0 free for the
			// output. Both passes write their output buffer through slot 0.
			context.ResourceBindings.AttachBufferWriteViewCompute(posMassTemp.WriteView, slot: 0, initialCount: 0);
			behaviourContext.DispatchAll(context);

			resScope.Dispose();

			// The active-index pass binds no attributes. It replaces posMassTemp on slot 0 with
			// activeIndices.
			context.SetComputeState(interopShaders.SetActiveIndices());

			context.ResourceBindings.AttachBufferWriteViewCompute(activeIndices.WriteView, slot: 0, initialCount: 0);
			behaviourContext.DispatchAll(context);

			// Direct3D 11 keeps a UAV bound until it is replaced, so slot 0 is cleared once both
			// passes finish.
			context.ResourceBindings.DetachComputeResourceWriteView(slot: 0);
		}


		public void ExtractPosition(ParticleBehaviourContext behaviourContext, ReadWriteStructuredBuffer posMassTemp)
		{
			Direct3D11GraphicsContext context = graphicsDevice.GraphicsContext;

			context.SetComputeState(interopShaders.ExtractPosition());

			// Position is bound for writing at binder slot 1 while posMassTemp is read through
			// compute SRV slot 0. This is the reverse direction of CopyParticlesToFlex.
			var resScope = behaviourContext.ResourceBinder.BindForWrite(context, ParticleAttribute.Position, binderSlot: 1);

			context.ResourceBindings.AttachBufferReadView(posMassTemp.ReadView, slot: 0, stageFlags: ResourceBindingStageFlags.Compute);

			behaviourContext.DispatchAll(context);

			resScope.Dispose();

			context.ResourceBindings.DetachResourceReadView(slot: 0, stageFlags: ResourceBindingStageFlags.Compute);
		}


		/// <summary>
		/// Same as the other ExtractPosition, but it also binds smoothTemp as a UAV at slot 2 and
		/// detaches it afterwards.
		/// </summary>
		public void ExtractPosition(ParticleBehaviourContext behaviourContext, ReadWriteStructuredBuffer posMassTemp, ReadWriteStructuredBuffer smoothTemp)
		{
			Direct3D11GraphicsContext context = graphicsDevice.GraphicsContext;

			context.SetComputeState(interopShaders.ExtractPosition());

			var resScope = behaviourContext.ResourceBinder.BindForWrite(context, ParticleAttribute.Position, binderSlot: 1);

			context.ResourceBindings.AttachBufferWriteViewCompute(smoothTemp.WriteView, slot: 2, initialCount: 0);
			context.ResourceBindings.AttachBufferReadView(posMassTemp.ReadView, slot: 0, stageFlags: ResourceBindingStageFlags.Compute);

			behaviourContext.DispatchAll(context);

			resScope.Dispose();
			
			// Both extra bindings are removed, so neither buffer stays attached to the compute
			// stage.
			context.ResourceBindings.DetachComputeResourceWriteView(slot: 2);			
			context.ResourceBindings.DetachResourceReadView(slot: 0, stageFlags: ResourceBindingStageFlags.Compute);
		}
	}
}
