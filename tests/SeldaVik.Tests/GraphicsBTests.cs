using System;
using System.Collections.Generic;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Graphics.Direct3D11.Flex;
using SeldaVik.Graphics.Direct3D11.Flex.Interop;
using SharpDX;
using Xunit;

namespace SeldaVik.Tests
{
	public class GraphicsBTests
	{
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

		[Theory]
		[InlineData(5, ParticleInteractionOptions.None, 0x7F000005)]
		[InlineData(5, ParticleInteractionOptions.SelfCollide, 0x7F100005)]
		[InlineData(0x100005, ParticleInteractionOptions.SelfCollideFilter, 0x7F200005)]
		public void ParticlePhasePacksGroupFlagsAndAllChannels(int group, ParticleInteractionOptions options, int expected)
		{
			var phase = new ParticlePhaseInfo() { GroupIndex = group, InterationOptions = options };

			Assert.Equal(expected, phase.GetPhase());
		}

		[Theory]
		[InlineData(ClothConstraintKind.Stretch, 1f)]
		[InlineData(ClothConstraintKind.Bend, 2f)]
		[InlineData(ClothConstraintKind.Shear, 3f)]
		public void ClothConstraintTakesTheStiffnessOfItsKind(ClothConstraintKind kind, float expected)
		{
			var constraint = new ClothConstraint() { Kind = kind };

			Assert.Equal(expected, constraint.GetStiffness(1f, 2f, 3f));
		}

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

			layerContext.Clear();
			((Spread<EffectLayerDelegate>)null).ApplyAll(layerContext);
			Assert.Empty(layerContext.Commands);
		}

		[Theory]
		[InlineData(false, EffectUnitMaskProperties.MaskSelectionMode.Local)]
		[InlineData(true, EffectUnitMaskProperties.MaskSelectionMode.Local)]
		[InlineData(true, EffectUnitMaskProperties.MaskSelectionMode.Global)]
		public void LocalMaskIsUsedOnlyWithATexture(bool useMask, EffectUnitMaskProperties.MaskSelectionMode mode)
		{
			var mask = new EffectUnitMaskProperties() { UseMask = useMask, MaskMode = mode };

			Assert.False(mask.UseLocalMask);
		}

		private class RecordingUnit : IEffectUnit
		{
			public EffectUnitDescriptor Descriptor { get; } = new EffectUnitDescriptor();

			public void Apply(IEffectProcessorContext process, Texture2dReadView input)
			{
			}
		}
	}
}
