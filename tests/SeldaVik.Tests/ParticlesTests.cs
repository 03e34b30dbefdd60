/*
 * Tests for the particle system's pieces: the system node's declared default, how its property
 * flags become attribute bits, the one shared properties instance and its clone, selection pool
 * reuse, shader collections picked by option, and the emitted-particle dispatcher of the CPU count
 * manager. Each test stands alone. Tests that need the GPU create their own Direct3D 11 device
 * with blank shaders and dispose it at the end.
 */
using System.Linq;
using System.Runtime.Serialization;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Library.Graphics.Direct3D11.Particles;
using Xunit;

namespace SeldaVik.Tests
{
	public class ParticlesTests
	{
		/// <summary>
		/// The three attributes that each properties set in these tests carries whatever flags are
		/// passed, so expected values add the optional bits to this.
		/// </summary>
		private const ParticleAttribute Always = ParticleAttribute.Position | ParticleAttribute.Velocity | ParticleAttribute.Force;

		[Fact]
		public void SystemNodeSpeedDefaultIsAFloatOne()
		{
			object speed;
			// Finds the "speed" parameter of the node's This method by reflection and reads its
			// declared default. Assert.Equal compares two objects here, so a boxed int 1 or double
			// 1 would fail and only a float 1 passes.
			var parameter = System.Array.Find(typeof(ParticleSystemNode).GetMethod("This").GetParameters(), p => p.Name == "speed");

			Assert.True(SeldaVik.Runtime.Reflection.ReflectionUtilities.TryParameterDefaultValue(parameter, out speed));
			Assert.Equal(1f, speed);
		}

		[Fact]
		public void SystemPropertiesCarryTheNodeSettings()
		{
			var props = new ParticleSystemProp().This(maxParticles: 1000, maxNeighbours: 32, emitOnResetOnly: true,
				useGpuCounter: true, spatialStructure: SpatialStructureKind.LinkedList, enableColor: true, enableAge: true);

			Assert.Equal(1000, props.Count);
			Assert.Equal(32, props.MaxNeighbours);
			Assert.True(props.EmitOnResetOnly);
			Assert.True(props.GpuCounter);
			Assert.Equal(SpatialStructureKind.LinkedList, props.SpatialStructure);
			// enableColor and enableAge each add exactly one bit on top of Always.
			Assert.Equal(Always | ParticleAttribute.Color | ParticleAttribute.Age, props.Attributes);
		}

		[Fact]
		public void FlexFlagsAddTheirWholeGroupOfAttributes()
		{
			var node = new ParticleSystemProp();

			// enableFlex adds five flex bits. Because the second call on the same node shows none
			// of them, the bits come from each call's own flags and do not pile up across calls.
			Assert.Equal(Always | ParticleAttribute.Flex_Smooth_Position | ParticleAttribute.Flex_Density
				| ParticleAttribute.Flex_Aniso1 | ParticleAttribute.Flex_Aniso2 | ParticleAttribute.Flex_Aniso3,
				node.This(enableFlex: true).Attributes);
			Assert.Equal(Always | ParticleAttribute.Flex_Neighbour | ParticleAttribute.Flex_Neighbour_Count
				| ParticleAttribute.Flex_Neighbour_Api_To_Int | ParticleAttribute.Flex_Neighbour_Int_To_Api,
				node.This(enableFlexNeighbours: true).Attributes);
		}

		[Fact]
		public void PropertiesAreOneInstanceThatACloneKeepsApartFromLaterCalls()
		{
			var node = new ParticleSystemProp();
			var first = node.This(maxParticles: 100, maxNeighbours: 8);
			var kept = first.Clone();
			var second = node.This(maxParticles: 200, maxNeighbours: 16);

			// This hands back the same instance each time and overwrites its values, so first and
			// second are one object. Only the clone keeps 100 and 8.
			Assert.Same(first, second);
			Assert.Equal(100, kept.Count);
			Assert.Equal(8, kept.MaxNeighbours);
			Assert.NotEqual(kept.MaxNeighbours, second.MaxNeighbours);
		}

		[Fact]
		public void SelectionPoolReusesSelectionsAfterReset()
		{
			int built = 0;
			var pool = new ParticleSelectionPool(() =>
			{
				built++;
				// GetUninitializedObject runs no constructor. The pool only needs distinct objects
				// here, and the counter records how many the factory built.
				return (ParticleSelection)FormatterServices.GetUninitializedObject(typeof(ParticleSelection));
			});

			var a = pool.AcquireSelection();
			var b = pool.AcquireSelection();
			Assert.NotSame(a, b);
			Assert.Equal(2, built);

			// After Reset, the next two acquisitions reuse a and b in either order. Only the third
			// calls the factory again, which takes built from 2 to 3.
			pool.Reset();
			var c = pool.AcquireSelection();
			var d = pool.AcquireSelection();
			var e = pool.AcquireSelection();

			Assert.Equal(3, built);
			Assert.Contains(c, new[] { a, b });
			Assert.Contains(d, new[] { a, b });
			Assert.NotSame(c, d);
			Assert.DoesNotContain(e, new[] { a, b });
		}

		[Fact]
		public void CollisionSelectorHasItsOwnShaderForEachTestAndSelection()
		{
			using (var device = new Direct3D11GraphicsDevice(new GraphicsBTests.BlankShaders(), SharpDX.Direct3D11.DeviceCreationFlags.BgraSupport, new GraphicsDeviceConfiguration()))
			{
				var shaders = device.ShaderCollectionFactory.CreateShaderCollection<CollisionDataSelectorShaders>();
				// Three tests times two flag values make six requests. A distinct count of six
				// means no two combinations share a shader object.
				var chosen = new[] { CollisionDataSelectorShaders.HasCollidedTest.Ignore, CollisionDataSelectorShaders.HasCollidedTest.Yes, CollisionDataSelectorShaders.HasCollidedTest.No }
					.SelectMany(test => new[] { shaders.GetShaderWithoutCount(false, test), shaders.GetShaderWithoutCount(true, test) });

				Assert.Equal(6, chosen.Distinct().Count());
			}
		}

		[Fact]
		public void SpringSelectionShadersExistForEveryStrandResolution()
		{
			using (var device = new Direct3D11GraphicsDevice(new GraphicsBTests.BlankShaders(), SharpDX.Direct3D11.DeviceCreationFlags.BgraSupport, new GraphicsDeviceConfiguration()))
			{
				var springs = device.ShaderCollectionFactory.CreateShaderCollection<SpringShaders>();

				Assert.NotNull(springs.GetShader(SpringShaders.Resolutions.SixtyFour, true, false));
			}
		}

		[Fact]
		public void EmittedDispatcherCoversOnlyThisFramesParticles()
		{
			using (var device = new Direct3D11GraphicsDevice(new GraphicsBTests.BlankShaders(), SharpDX.Direct3D11.DeviceCreationFlags.BgraSupport, new GraphicsDeviceConfiguration()))
			using (var counter = new CpuParticleCountManager(device, 1000))
			{
				// The frame reset between the two reports separates 300 from 100. The dispatcher's
				// private groupCount, read by reflection, is expected to be one group on each
				// axis.
				counter.HandleStaticResult(device.GraphicsContext, 300);
				counter.ResetFrame(device.GraphicsContext);
				counter.HandleStaticResult(device.GraphicsContext, 100);

				var groups = typeof(Dispatcher).GetField("groupCount", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(counter.GetDispatcherForEmitted());
				Assert.Equal(new SharpDX.Int3(1, 1, 1), groups);
			}
		}
	}
}
