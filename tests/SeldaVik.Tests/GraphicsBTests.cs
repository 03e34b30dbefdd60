/*
 * Unit tests for the graphics layer. They cover Flex solver settings and particle phase packing,
 * vertex layout presets, and how effect and render layers record commands. They also check shader
 * reflection against a DXBC container built by hand, and several Direct3D 11 layers, views,
 * emitters and scene renderers running on a real device. Device-backed tests pass BlankShaders, so
 * every shader request gets empty bytecode; the fog test uses ShaderRecorder instead, to see which
 * defines each shader was built with. Several tests read private members by name through
 * reflection, so renaming such a member makes the lookup return null and the test throw instead of
 * failing an assertion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SeldaVik.Core.D3DCompiler.Reflection;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Graphics.Direct3D11.Flex;
using SeldaVik.Graphics.Direct3D11.Flex.Interop;
using SeldaVik.Library.Graphics.Direct3D11;
using SeldaVik.Core.Graphics;
using SharpDX.Direct3D11;
using SharpDX;
using Xunit;

namespace SeldaVik.Tests
{
	public class GraphicsBTests
	{
		/// <summary>
		/// The rest distances are the radius times their factors: 0.2 × 0.5 = 0.1 and 0.2 × 0.75 =
		/// 0.15. They are compared to five decimals because the float products are not exact.
		/// </summary>
		[Fact]
		public void FlexSettingsFillTheSolverParameters()
		{
			var settings = new FlexSettings();
			settings.Simulation.radius = 0.2f;
			settings.Simulation.solidRestDistanceFactor = 0.5f;
			settings.Simulation.fluidRestDistanceFactor = 0.75f;
			settings.Simulation.numIterations = 4;
			settings.Simulation.gravity = new Vector3(0, -9.8f, 0);
			settings.Cloth.Drag = 0.3f;
			settings.Fluid.viscosity = 0.1f;
			settings.FluidRender.smoothing = 0.6f;

			var p = new FlexParams();
			settings.Apply(ref p);

			Assert.Equal(0.2f, p.radius);
			Assert.Equal(0.1f, p.solidRestDistance, 5);
			Assert.Equal(0.15f, p.fluidRestDistance, 5);
			Assert.Equal(4, p.numIterations);
			Assert.Equal(-9.8f, p.gravity.Y);
			Assert.Equal(0.3f, p.drag);
			Assert.Equal(0.1f, p.viscosity);
			Assert.Equal(0.6f, p.smoothing);
		}

		/// <summary>
		/// The group ends up in the low bits, SelfCollide adds 0x100000 and SelfCollideFilter adds
		/// 0x200000, on top of 0x7F000000, which every case expects. In the third case the group's
		/// own 0x100000 bit is absent from the result, so a large group cannot switch on a flag
		/// bit.
		/// </summary>
		[Theory]
		[InlineData(5, ParticleInteractionOptions.None, 0x7F000005)]
		[InlineData(5, ParticleInteractionOptions.SelfCollide, 0x7F100005)]
		[InlineData(0x100005, ParticleInteractionOptions.SelfCollideFilter, 0x7F200005)]
		public void ParticlePhasePacksGroupFlagsAndAllChannels(int group, ParticleInteractionOptions options, int expected)
		{
			var phase = new ParticlePhaseInfo() { GroupIndex = group, InterationOptions = options };

			Assert.Equal(expected, phase.GetPhase());
		}

		/// <summary>
		/// GetStiffness takes one candidate per kind and picks by position: stretch the first, bend
		/// the second, shear the third.
		/// </summary>
		[Theory]
		[InlineData(ClothConstraintKind.Stretch, 1f)]
		[InlineData(ClothConstraintKind.Bend, 2f)]
		[InlineData(ClothConstraintKind.Shear, 3f)]
		public void ClothConstraintTakesTheStiffnessOfItsKind(ClothConstraintKind kind, float expected)
		{
			var constraint = new ClothConstraint() { Kind = kind };

			Assert.Equal(expected, constraint.GetStiffness(1f, 2f, 3f));
		}

		/// <summary>
		/// Every enum value is checked, so a new preset must be named with exactly the tokens for
		/// the attributes its predicates report, or this test fails.
		/// </summary>
		[Fact]
		public void VertexLayoutPresetsHaveTheAttributesTheirNamesSpell()
		{
			foreach (VertexLayoutPreset preset in Enum.GetValues(typeof(VertexLayoutPreset)))
			{
				string name = preset.ToString();
				Assert.Equal(name.Contains("Position3"), preset.HasPosition());
				Assert.Equal(name.Contains("Normal3"), preset.HasNormals());
				Assert.Equal(name.Contains("UV2"), preset.HasTexcoords());
				Assert.Equal(name.Contains("Color4f"), preset.HasColor());
				Assert.Equal(name.Contains("ObjectID"), preset.HasObjectId());
				Assert.Equal(name.Contains("TBN3"), preset.HasTangentBasis());
			}
		}
		/// <summary>
		/// The null delegate in the middle is skipped, so three layers give two commands, kept in
		/// layer order and holding the very unit and action they were given.
		/// </summary>
		[Fact]
		public void EffectLayersRecordUnitsAndContextCommandsInOrder()
		{
			var unit = new RecordingUnit();
			Action<IEffectProcessorContext> contextAction = c => { };
			var layers = new Spread<EffectLayerDelegate>(new EffectLayerDelegate[]
			{
				c => c.Register(unit),
				null,
				c => c.AttachCommand(contextAction),
			});
			var layerContext = new EffectLayerContext();

			layers.ApplyAll(layerContext);

			Assert.Equal(2, layerContext.Commands.Count);
			Assert.Equal(EffectCommandType.EffectUnit, layerContext.Commands[0].CommandType);
			Assert.Same(unit, layerContext.Commands[0].EffectUnit);
			Assert.Equal(EffectCommandType.ContextCommand, layerContext.Commands[1].CommandType);
			Assert.Same(contextAction, layerContext.Commands[1].ContextAction);

			// Clear must empty the list first, so the last check shows that calling ApplyAll on a
			// null spread adds nothing and does not throw.
			layerContext.Clear();
			((Spread<EffectLayerDelegate>)null).ApplyAll(layerContext);
			Assert.Empty(layerContext.Commands);
		}

		/// <summary>
		/// No texture is set in any case, so UseLocalMask stays false even with UseMask on and
		/// Local mode; the flag and the mode alone are not enough.
		/// </summary>
		[Theory]
		[InlineData(false, EffectUnitMaskProperties.MaskSelectionMode.Local)]
		[InlineData(true, EffectUnitMaskProperties.MaskSelectionMode.Local)]
		[InlineData(true, EffectUnitMaskProperties.MaskSelectionMode.Global)]
		public void LocalMaskIsUsedOnlyWithATexture(bool useMask, EffectUnitMaskProperties.MaskSelectionMode mode)
		{
			var mask = new EffectUnitMaskProperties() { UseMask = useMask, MaskMode = mode };

			Assert.False(mask.UseLocalMask);
		}

		/// <summary>
		/// BuildBytecode supplies one constant buffer, a texture and a sampler, plus a two-entry
		/// input signature; the expectations below mirror what it writes.
		/// </summary>
		[Fact]
		public void ShaderReflectionReadsBuffersResourcesAndSemanticsFromBytecode()
		{
			byte[] bytecode = BuildBytecode();

			var result = ShaderReflectionBuilder.ReflectShaderBytecode(bytecode);

			var constantBuffer = Assert.Single(result.ConstantsBuffers);
			Assert.Equal("Params", constantBuffer.Name);
			Assert.Equal(2, constantBuffer.BindSlot);
			Assert.Equal(16, constantBuffer.TotalSize);
			var variable = Assert.Single(constantBuffer.Variables);
			Assert.Equal("Color", variable.Name);
			Assert.Equal(VariableKind.Vector4, variable.Kind);
			Assert.Equal(new Vector4(1, 2, 3, 4), variable.DefaultValue);

			Assert.Equal(2, result.ShaderResources.Count);
			Assert.Equal("Tex", result.ShaderResources[0].Name);
			Assert.Equal(ShaderResourceKind.Texture2D, result.ShaderResources[0].Kind);
			Assert.Equal(ShaderResourceMode.ExplicitlyBound, result.ShaderResources[0].Mode);
			Assert.Equal(3, result.ShaderResources[0].BindPoint);
			Assert.Equal(ShaderResourceKind.Sampler, result.ShaderResources[1].Kind);
			Assert.Equal(ShaderResourceMode.Normal, result.ShaderResources[1].Mode);

			var inputs = ShaderReflectionBuilder.ReflectShaderFunctionInputSemantics(new SharpDX.D3DCompiler.ShaderReflection(bytecode));
			Assert.Equal(new[] { "NORMAL", "TEXCOORD" }, inputs.ToArray());
			// Eight zero bytes are not a valid container, and the reflection is expected to return
			// an empty result for them rather than throw.
			Assert.Empty(ShaderReflectionBuilder.ReflectShaderBytecode(new byte[8]).ShaderResources);
		}

		/// <summary>
		/// A DXBC container with a shader model 4 resource definition chunk (one constant buffer
		/// with a float4, a texture at t3 given in the source, a sampler at s1) and an input
		/// signature (NORMAL, TEXCOORD).
		/// </summary>
		private static byte[] BuildBytecode()
		{
			// The resource chunk is written in a fixed order: seven header values, three binding
			// records of eight ints, two records of six ints, six shorts, a zero, four float
			// defaults and then the null-terminated names. Changing the length of any part moves
			// everything after it.
			var rdef = new MemoryStream();
			var w = new BinaryWriter(rdef);
			w.Write(1); w.Write(124); w.Write(3); w.Write(28); w.Write(unchecked((int)0xFFFF0400)); w.Write(0); w.Write(204);
			int[][] binds = { new[] { 204, 0, 0, 0, 0, 2, 1, 1 }, new[] { 211, 2, 5, 4, -1, 3, 1, 1 }, new[] { 215, 3, 0, 0, 0, 1, 1, 0 } };
			foreach (var bind in binds)
				foreach (var value in bind)
					w.Write(value);
			foreach (var value in new[] { 204, 1, 148, 16, 0, 0 })
				w.Write(value);
			foreach (var value in new[] { 220, 0, 16, 2, 172, 188 })
				w.Write(value);
			foreach (var value in new short[] { 1, 3, 1, 4, 0, 0 })
				w.Write(value);
			w.Write(0);
			foreach (var value in new[] { 1f, 2f, 3f, 4f })
				w.Write(value);
			w.Write(Encoding.ASCII.GetBytes("Params\0Tex\0Samp\0Color\0\0\0"));

			// The input signature chunk holds two values, two element records of six ints and then
			// the semantic names.
			var isgn = new MemoryStream();
			w = new BinaryWriter(isgn);
			w.Write(2); w.Write(8);
			foreach (var value in new[] { 56, 0, 0, 3, 0, 7, 63, 0, 0, 3, 1, 3 })
				w.Write(value);
			w.Write(Encoding.ASCII.GetBytes("NORMAL\0TEXCOORD\0"));

			// The container header is 4 bytes of magic, 16 zero bytes, a version, the total size,
			// the chunk count and two chunk offsets: 4 + 16 + 4 + 4 + 4 + 8 = 40 bytes, which is
			// where the first chunk starts.
			var container = new MemoryStream();
			w = new BinaryWriter(container);
			w.Write(Encoding.ASCII.GetBytes("DXBC"));
			w.Write(new byte[16]);
			w.Write(1);
			// The total size adds an 8-byte tag and length to each chunk. For example, a 300-byte
			// RDEF and a 64-byte ISGN give 40 + 8 + 300 + 8 + 64 = 420.
			w.Write(40 + 8 + (int)rdef.Length + 8 + (int)isgn.Length);
			w.Write(2);
			w.Write(40);
			// The second chunk starts after the header, the first chunk's 8-byte tag and length,
			// and its body.
			w.Write(40 + 8 + (int)rdef.Length);
			w.Write(Encoding.ASCII.GetBytes("RDEF")); w.Write((int)rdef.Length); w.Write(rdef.ToArray());
			w.Write(Encoding.ASCII.GetBytes("ISGN")); w.Write((int)isgn.Length); w.Write(isgn.ToArray());
			return container.ToArray();
		}

		/// <summary>
		/// A group runs its action while RenderAll is walking the list, between its push and pop. A
		/// command is only queued, and its action runs when the recorded Task is invoked. The
		/// default item in the middle produces nothing.
		/// </summary>
		[Fact]
		public void LayersRunGroupsAtOnceAndQueueCommands()
		{
			var ran = new List<string>();
			var layers = new Spread<RenderLayerItem>(new[]
			{
				RenderLayerItem.Group("Group", c => ran.Add("group")),
				new RenderLayerItem(),
				RenderLayerItem.Command("Command", c => ran.Add("command")),
			});
			var encoder = new RecordingEncoder();

			Assert.True(layers.HasValidElement());
			layers.RenderAll(encoder, null);

			Assert.Equal(new[] { "push Group", "pop", "command Command" }, encoder.Log);
			Assert.Equal(new[] { "group" }, ran);
			encoder.Commands[0].Task(null);
			Assert.Equal(new[] { "group", "command" }, ran);
			// A spread holding only default items has no valid element.
			Assert.False(new Spread<RenderLayerItem>(new[] { new RenderLayerItem() }).HasValidElement());
		}

		/// <summary>
		/// The buffer wraps IntPtr.Zero and is never used as a native object; it only has to be
		/// non-null so that the offset check is what fails.
		/// </summary>
		[Fact]
		public void EmitterBufferResultRejectsMissingBufferAndNegativeOffset()
		{
			Assert.Throws<ArgumentNullException>(() => ParticleEmitterResult.Buffer(null, 0, ParticleAttribute.Position));
			Assert.Throws<ArgumentNullException>(() => ParticleEmitterResult.UnorderedView(null, ParticleAttribute.Position));

			var buffer = new SharpDX.Direct3D11.Buffer(IntPtr.Zero);
			Assert.Throws<ArgumentOutOfRangeException>(() => ParticleEmitterResult.Buffer(buffer, -4, ParticleAttribute.Position));
			Assert.Equal(ParticleEmitterResult.ResultType.Buffer, ParticleEmitterResult.Buffer(buffer, 0, ParticleAttribute.Position).ResultKind);
		}

		/// <summary>
		/// The empty set counts as contained in any set, and a set does not contain a larger one.
		/// </summary>
		[Theory]
		[InlineData(ParticleAttribute.Position | ParticleAttribute.Color, ParticleAttribute.None, true)]
		[InlineData(ParticleAttribute.Position | ParticleAttribute.Color, ParticleAttribute.Color, true)]
		[InlineData(ParticleAttribute.Position, ParticleAttribute.Position | ParticleAttribute.Color, false)]
		public void ParticleAttributeSetsContainTheirSubsets(ParticleAttribute set, ParticleAttribute subset, bool expected)
		{
			Assert.Equal(expected, set.ContainsFlags(subset));
		}

		/// <summary>
		/// Returns empty bytecode and an empty path for every descriptor, so a device and its
		/// layers can be created without real shaders. It is internal so that the other test
		/// classes can reuse it.
		/// </summary>
		internal class BlankShaders : IShaderByteCodeBuilder
		{
			public ShaderByteCode GetByteCode(ShaderDescriptor shaderDescriptor) { return new ShaderByteCode(shaderDescriptor.ShaderType, new byte[0]); }
			public string ResolveShaderPath(ShaderDescriptor shaderDescriptor) { return string.Empty; }
		}

		/// <summary>
		/// Rendering twice and then reading the private color field checks that premultiplying does
		/// not change the stored colour: it must still be the unpremultiplied input after two
		/// frames.
		/// </summary>
		[Fact]
		public void PremultipliedSolidColorLayerDrawsTheSameColourEveryFrame()
		{
			using (var device = new Direct3D11GraphicsDevice(new BlankShaders(), DeviceCreationFlags.BgraSupport, new GraphicsDeviceConfiguration()))
			using (var layer = new SolidColorLayer(device))
			using (var context = new RenderLayerContext(device, device.GraphicsContext))
			{
				var item = layer.SolidColor(null, null, Matrix.Identity, new Color4(1f, 1f, 1f, 0.5f), premultiply: true);
				item.RenderAction(context);
				item.RenderAction(context);

				Assert.Equal(new Color4(1f, 1f, 1f, 0.5f), typeof(SolidColorLayer).GetField("color", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(layer));
			}
		}

		/// <summary>
		/// The same check for TexturedLayer: after two frames its private tt field must still equal
		/// the texture transform given, not a value combined again on each frame.
		/// </summary>
		[Fact]
		public void TexturedLayerDrawsTheSameTextureTransformEveryFrame()
		{
			using (var device = new Direct3D11GraphicsDevice(new BlankShaders(), DeviceCreationFlags.BgraSupport, new GraphicsDeviceConfiguration()))
			using (var layer = new TexturedLayer(device))
			using (var context = new RenderLayerContext(device, device.GraphicsContext))
			{
				var textureTransform = Matrix.Scaling(2f, 3f, 1f) * Matrix.Translation(0.25f, 0f, 0f);
				var item = layer.SolidColor(null, new GeometricPrimitives2d(device).Rectangle(Vector2.One, PlaneAxis.XY, false), Matrix.Identity, textureTransform, null, null, new Color4(1f));
				item.RenderAction(context);
				item.RenderAction(context);

				Assert.Equal(textureTransform, typeof(TexturedLayer).GetField("tt", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(layer));
			}
		}

		/// <summary>
		/// One texture serves as both input and depth view. After Emit, the transform written into
		/// bufferData must be unchanged, so the emitter does not rewrite it while emitting.
		/// </summary>
		[Fact]
		public void ScreenSpaceEmitterKeepsTheTransformItIsGivenFromFrameToFrame()
		{
			using (var device = new Direct3D11GraphicsDevice(new BlankShaders(), DeviceCreationFlags.BgraSupport, new GraphicsDeviceConfiguration()))
			using (var target = device.ResourceFactory.CreateRenderTarget(new Size2(4, 4), SharpDX.DXGI.Format.R8G8B8A8_UNorm))
			using (var store = new ParticleDataStore(device, new ParticleSystemProperties()))
			using (var emitter = new ScreenSpaceEmitter(device))
			{
				var transform = Matrix.Translation(1f, 2f, 3f);
				emitter.Enabled = true;
				emitter.InputTexture = emitter.DepthTexture = target.AcquireReadView();
				emitter.bufferData.Transform = transform;
				emitter.Emit(device.GraphicsContext, new ParticleEmitterContext(null, new ParticlesResourceBinder(store)));

				Assert.Equal(transform, emitter.bufferData.Transform);
			}
		}

		/// <summary>
		/// The texture is 4× multisampled with four slices; the view of slice 2 must report the
		/// full 64×32 size of the texture.
		/// </summary>
		[Fact]
		public void MultisampledArraySliceRenderViewHasTheTextureSize()
		{
			using (var device = new Direct3D11GraphicsDevice(new BlankShaders(), DeviceCreationFlags.BgraSupport, new GraphicsDeviceConfiguration()))
			using (var texture = new Texture2D(device, new Texture2DDescription { Width = 64, Height = 32, ArraySize = 4, MipLevels = 1,
				Format = SharpDX.DXGI.Format.R8G8B8A8_UNorm, SampleDescription = new SharpDX.DXGI.SampleDescription(4, 0), BindFlags = BindFlags.RenderTarget }))
			using (var view = Texture2dRenderView.ArraySlice(texture, device.ResourceFactory.ResourceTracker, 2))
			{
				Assert.Equal(new Size2(64, 32), view.Size);
			}
		}

		/// <summary>
		/// Mip 2 of a 64-deep volume is 64 &gt;&gt; 2 = 16 slices deep. Both the render view and
		/// the write view must cover exactly those 16, not the full depth.
		/// </summary>
		[Fact]
		public void VolumeMipViewsCoverTheDepthOfTheirMip()
		{
			using (var device = new Direct3D11GraphicsDevice(new BlankShaders(), DeviceCreationFlags.BgraSupport, new GraphicsDeviceConfiguration()))
			using (var volume = device.ResourceFactory.CreateVolumeRenderTargetWithMips(new Size2(64, 64), 64, SharpDX.DXGI.Format.R16G16B16A16_Float, true))
			using (var renderView = volume.AcquireMipRenderView(2))
			using (var writeView = volume.GetIndividualMipWriteViews()[2])
			{
				Assert.Equal(16, renderView.View.Description.Texture3D.DepthSliceCount);
				Assert.Equal(16, writeView.View.Description.Texture3D.WSize);
			}
		}

		/// <summary>
		/// ShaderRecorder is attached as a tracker listener so it can pair each created pixel
		/// shader with the descriptor it was built from. The ENABLE_SUN define must then read "1"
		/// or "0" to match the flag passed in.
		/// </summary>
		[Theory]
		[InlineData(true, "1")]
		[InlineData(false, "0")]
		public void FogVolumeShaderIsBuiltWithTheSunSettingAskedFor(bool enableSun, string expected)
		{
			var shaders = new ShaderRecorder();
			using (var device = new Direct3D11GraphicsDevice(shaders, DeviceCreationFlags.BgraSupport, new GraphicsDeviceConfiguration()))
			{
				device.ResourceFactory.ResourceTracker.AttachListener(shaders);
				var fog = device.ShaderCollectionFactory.CreateShaderCollection(() => new SeldaVik.Graphics.Direct3D11.SceneRenderer.FogShaders(device));
				var pixelShader = fog.GetPipelineState_Volume(enableSun, SeldaVik.Graphics.Direct3D11.SceneRenderer.FogShaders.StepCount._8).pixelShader;
				// The wrapped native shader is reached through a non-public Shader property so
				// that its pointer can be looked up in the recorder.
				var shader = (DeviceChild)typeof(ShaderResource<PixelShader>).GetProperty("Shader", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(pixelShader);

				Assert.Equal(expected, shaders.Built[shader.NativePointer].Defines.First(d => d.Name == "ENABLE_SUN").Definition);
			}
		}

		/// <summary>
		/// The data's camera is a perspective one, and each overlay group records whether the
		/// camera it sees is orthographic. In both renderers, a screen-space pass that follows a
		/// projection pass must see an orthographic camera, so the projection pass must not leave
		/// its camera in place. This gives false, true, false, true.
		/// </summary>
		[Fact]
		public void ScreenOverlayAfterAProjectionOverlayUsesTheScreenCamera()
		{
			using (var device = new Direct3D11GraphicsDevice(new BlankShaders(), DeviceCreationFlags.BgraSupport, new GraphicsDeviceConfiguration()))
			{
				var deferred = new SeldaVik.Graphics.Direct3D11.SceneRenderer.SceneDefferedRenderer(device);
				var forward = new SeldaVik.Graphics.Direct3D11.SceneRenderer.SceneForwardRenderer(device);
				var seen = new List<bool>();
				var data = new SeldaVik.Graphics.Direct3D11.SceneRenderer.SceneRenderData
				{
					RenderSize = new Size2(8, 4), Camera = new Camera() { Orthographic = false },
					lights = new List<Spread<SeldaVik.Core.Graphics.Lights.Light>>(),
					postProcessors = new List<SeldaVik.Graphics.Direct3D11.SceneRenderer.ScenePostProcessorDelegate>(),
					overlayLayers = new Spread<RenderLayerItem>(new[] { RenderLayerItem.Group("Overlay", c => seen.Add(c.Camera.Orthographic)) }),
				};
				foreach (var space in new[] { RenderSpace.Projection, RenderSpace.Screen })
				{
					data.overlayLayerRenderSpace = space;
					deferred.RenderScene(data);
				}
				foreach (var space in new[] { RenderSpace.Projection, RenderSpace.ScreenWithAspect })
				{
					data.overlayLayerRenderSpace = space;
					forward.RenderScene(data);
				}

				Assert.Equal(new[] { false, true, false, true }, seen);
			}
		}

		/// <summary>
		/// BlankShaders.GetByteCode is not virtual, so this class names IShaderByteCodeBuilder
		/// again and implements GetByteCode explicitly, which makes interface calls reach it. It
		/// remembers the last descriptor and then defers to the inherited method.
		/// </summary>
		private class ShaderRecorder : BlankShaders, IShaderByteCodeBuilder, IResourceTrackerListener
		{
			public readonly Dictionary<IntPtr, ShaderDescriptor> Built = new Dictionary<IntPtr, ShaderDescriptor>();
			ShaderDescriptor last;

			ShaderByteCode IShaderByteCodeBuilder.GetByteCode(ShaderDescriptor shaderDescriptor) { last = shaderDescriptor; return GetByteCode(shaderDescriptor); }
			/// <summary>
			/// Pairs the new shader with the descriptor most recently requested, so it relies on
			/// each shader being reported right after its bytecode was fetched.
			/// </summary>
			public void ShaderAdded(DeviceChild resource) { Built[resource.NativePointer] = last; }
			public void ShaderRemoved(DeviceChild resource) { }
			public void ResourceAdded(Resource resource) { }
			public void ResourceRemoved(Resource resource) { }
			public void ResourceViewAdded(ResourceView resource) { }
			public void ResourceViewRemoved(ResourceView resource) { }
		}

		/// <summary>
		/// Writes each push, pop and command to Log and keeps the commands so a test can run their
		/// tasks later. Split commands are ignored.
		/// </summary>
		private class RecordingEncoder : IGraphicsCommandEncoder
		{
			public readonly List<string> Log = new List<string>();
			public readonly List<GraphicsCommand> Commands = new List<GraphicsCommand>();

			public void PushGroup(ref GraphicsCommandGroup commandGroup) { Log.Add("push " + commandGroup.Name); }
			public void PopGroup() { Log.Add("pop"); }
			public void PushCommand(ref GraphicsCommand command) { Log.Add("command " + command.Name); Commands.Add(command); }
			public void BeginSplitCommand(ref GraphicsCommand command) { }
			public void EndSplitCommand(ref GraphicsCommand command) { }
		}

		/// <summary>
		/// Does nothing when applied; it only gives the test an object whose identity can be
		/// checked.
		/// </summary>
		private class RecordingUnit : IEffectUnit
		{
			public EffectUnitDescriptor Descriptor { get; } = new EffectUnitDescriptor();

			public void Apply(IEffectProcessorContext process, Texture2dReadView input)
			{
			}
		}
	}
}
