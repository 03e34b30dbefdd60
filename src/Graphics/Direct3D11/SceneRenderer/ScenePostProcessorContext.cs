/*
 * Runs the registered post-processing steps for one frame as a chain. SetSceneResult seeds the
 * current texture with the scene color and stores the other scene views. Apply then takes the
 * commands either in the given order or placed by each unit's Kind. For each unit it locks a fresh
 * render target of the current size, runs or queues the unit into it, and makes that target the
 * next unit's input. Shared resources registered during a frame are returned to the cache at the
 * start of the next Apply. The final output target is returned at the next SetSceneResult.
 */
using System;
using System.Collections.Generic;

using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Lights;

using SharpDX.Direct3D11;
using SharpDX.Mathematics.Interop;

using Device = SharpDX.Direct3D11.Device;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer {
	/// <summary>
	/// Responsible for flushing all post processors registered
	/// also is holding intermediate texture results
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ScenePostProcessorContext : IScenePostProcessorContext {
		Direct3D11GraphicsDevice graphicsDevice;
		Texture2dReadView sceneOutputColorReadView; // input
		Texture2dReadView sceneOutputDepthReadView; // input
		Texture2dDepthView sceneOutputReadonlyDepthView;
		Texture2dReadView sceneOutputStencilReadView;
		Texture2dReadView sceneOutputNormalReadView;

		Texture2dReadView currentColorReadView; // intermediate
		ScenePostProcessorCommand[] orderedCommands;
		ResourcePoolEntry<RenderTargetWithReadView, RenderTargetDesc>[] sharedResources;
		ResourcePoolEntry<RenderTargetWithReadView, RenderTargetDesc> lastWriteTexture;

		/// <summary>
		/// quick access of graphics context during render
		/// </summary>
		Direct3D11GraphicsContext graphicsContext;
		public ScenePostProcessorContext(Direct3D11GraphicsDevice graphicsDevice) {
			this.graphicsDevice = graphicsDevice;
			// Both arrays are indexed by casting an enum value to int, so those enums' values must
			// stay between 0 and member count minus one.
			orderedCommands = new ScenePostProcessorCommand[Enum.GetNames(typeof(ScenePostProcessorKind)).Length];
			sharedResources = new ResourcePoolEntry<RenderTargetWithReadView, RenderTargetDesc>[Enum.GetNames(typeof(ScenePostProcessorSharedResourceKind)).Length];
		}

		public Texture2dReadView SceneOutputColorReadView {
			get{ return sceneOutputColorReadView; }
		}
		public Direct3D11GraphicsContext GraphicsContext {
			get{ return graphicsContext; }
		}
		public Texture2dReadView DepthTexture {
			get{ return sceneOutputDepthReadView; }
		}
		public Texture2dReadView NormalTexture {
			get{ return sceneOutputNormalReadView; }
		}
		public Texture2dReadView StencilTexture {
			get{ return sceneOutputStencilReadView; }
		}
		public Texture2dDepthView ReadOnlyDepthTextureView {
			get{ return sceneOutputReadonlyDepthView; }
		}
		public Texture2dReadView EmissiveTexture { get; set; }
		public Texture2dReadView ObjectIDTexture { get; set; }
		/// <summary>
		/// Dereferences the slot, so it fails when nothing is registered for the kind; check
		/// IsSharedResourceAvailable first, as the bloom unit does.
		/// </summary>
		public Texture2dReadView GetSharedResource(ScenePostProcessorSharedResourceKind resourceKind) {
			return sharedResources[(int)resourceKind].Resource.ReadView;
		}
		public void RegisterSharedResource(ScenePostProcessorSharedResourceKind resourceKind, ResourcePoolEntry<RenderTargetWithReadView, RenderTargetDesc> resource) {
			//this intermediate result is locked then returned after write is done
			if (sharedResources[(int)resourceKind] != null) {throw new InvalidOperationException("this resource was already registered");}
			// A second registration of the same kind before the next Apply throws; Apply empties
			// every slot when it starts.
			sharedResources[(int)resourceKind] = resource;
		}
		public bool IsSharedResourceAvailable(ScenePostProcessorSharedResourceKind resourceKind) {
			return sharedResources[(int)resourceKind] != null;
		}

		public Texture2dReadView CurrentTexture { get{ return currentColorReadView; } }

		/// <summary>
		/// Valid only after an Apply that ran at least one unit; otherwise lastWriteTexture is
		/// null.
		/// </summary>
		public FrameBufferView LastFrameBuffer { get{ return lastWriteTexture.Resource.FrameBuffer; } }
		public Texture2dRenderView LastWriteView { get{ return lastWriteTexture.Resource.RenderView; } }
		
		public Camera Camera { get; private set; }

		public void SetSceneResult(
			Camera camera,
			Texture2dReadView sceneOutputColorReadView,
			Texture2dReadView sceneOutputNormalReadView,
			Texture2dReadView sceneOutputDepthReadView,
			Texture2dReadView sceneOutputStencilReadView,
			Texture2dDepthView sceneOutputReadonlyDepthView) {
			//called a priori
			Camera = camera;
			this.sceneOutputColorReadView = sceneOutputColorReadView;
			this.sceneOutputDepthReadView = sceneOutputDepthReadView;
			// The chain restarts from the scene color each frame.
			this.currentColorReadView = this.sceneOutputColorReadView;
			this.sceneOutputReadonlyDepthView = sceneOutputReadonlyDepthView;
			this.sceneOutputStencilReadView = sceneOutputStencilReadView;
			this.sceneOutputNormalReadView = sceneOutputNormalReadView;
			//release the render target used previously
			if (lastWriteTexture != null) {
				// The previous frame's final target stays locked until here, so it can be read
				// through LastFrameBuffer and LastWriteView in between.
				lastWriteTexture.Unlock();
				lastWriteTexture = null;
			}
		}

		/// <summary>
		/// Here, we sort out by priority and apply each processor in order
		/// </summary>
		public void Apply(Direct3D11GraphicsContext graphicsContext, IReadOnlyList<ScenePostProcessorCommand> postProcessors, bool smartOrdering) {
			//pop all commands and render ordered way
			//ordering algorithm depends on post processor graph availability
			//graph availability can be determined by user assignment on descriptor. if not, we use Kind field

			for (int i = 0; i < sharedResources.Length; i++) {
				// Shared resources from the previous Apply are unlocked and cleared first, so
				// registrations made during this call stay available until the next one.
				if (sharedResources[i] != null) {
					sharedResources[i].Unlock();
					sharedResources[i] = null;
				}
			}

			this.graphicsContext = graphicsContext;

			//check for available graph information
			//partial ordering
			IReadOnlyList<ScenePostProcessorCommand> commands;
			// Each slot is reset to the no-op command, then each unit goes to its Kind index.
			// Order therefore follows the enum, a later unit of the same Kind overwrites an
			// earlier one, and context commands in the list are dropped.
			if (smartOrdering) {
				//reset
				for (int i = 0; i < orderedCommands.Length; i++) {
					orderedCommands[i] = ScenePostProcessorCommand.Null();
				}
				//assignment
				for (int i = 0; i < postProcessors.Count; i++) {
					var processor = postProcessors[i];
					if (processor.CommandType == ScenePostProcessorCommandType.Unit) {
						var postProcessorKind = processor.Unit.Descriptor.Kind;
						var ind = (int)postProcessorKind;
						orderedCommands[ind] = processor;
					}
				}
				//finally dispatch
				commands = orderedCommands;
			}
			else {
				// Without smart ordering, commands run exactly in registration order, context
				// commands included.
				commands = postProcessors;
			}

			ResourcePoolEntry<RenderTargetWithReadView, RenderTargetDesc> outputTexture = null;
			for (int i = 0; i < commands.Count; i++) {
				var command = commands[i];
				if (command.CommandType == ScenePostProcessorCommandType.Unit) {
					//set current state
					var unit = command.Unit;

					//grab commiting texture
					var textureFormat =
						unit.Descriptor.CustomOutputFormat.HasValue ?
						 unit.Descriptor.CustomOutputFormat.Value : CurrentTexture.Format;
					
					// The output matches the current texture's size, and its format unless the
					// descriptor sets CustomOutputFormat; no mip chain.
					var targetDesc = new RenderTargetDesc()
					{
						Format = textureFormat,
						IsComputeVisible = true,
						MipChain = false,
						Size = CurrentTexture.Size
					};
					var renderTarget = graphicsDevice.ResourceCache.LockRenderTarget(targetDesc);

					//apply command synchronously
					if (unit.Descriptor.Kind == ScenePostProcessorKind.DrawTransparentObjects) {
						unit.Apply(this, CurrentTexture, renderTarget.Resource.FrameBuffer);
					}
					else {
						var processorSwap = new ScenePostProcessorUnitCommand()
						{
							Context = this,
							input = CurrentTexture,
							outputFrameBuffer = renderTarget.Resource.FrameBuffer,
							Unit = unit,
						};
						graphicsDevice.CommandEncoder.PushBaseCommand(processorSwap);
					}
					//return prev temp texture
					if (outputTexture != null) {
						// The previous unit's target is returned once the next is locked. E.g.
						// scene color → A writes T1 → B reads T1 and writes T2; then T1 is
						// unlocked and T2 becomes the current texture.
						outputTexture.Unlock();
					}
					outputTexture = renderTarget;
					currentColorReadView = renderTarget.Resource.ReadView;
				}
				else if (command.CommandType == ScenePostProcessorCommandType.ContextCommand) {
					// Context commands run immediately and see CurrentTexture as the preceding
					// unit left it.
					command.ContextAction(this);
				}
			}
			// The final target stays locked until the next SetSceneResult; it is null if no unit
			// ran.
			lastWriteTexture = outputTexture;
		}
	}
}
