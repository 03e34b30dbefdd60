/*
 * Builds a particle-system property set from graph inputs. Position, Velocity and Force attributes
 * are always included, and each enable flag adds more attribute bits. The method writes the count,
 * the neighbour limit, the emit flags, the spatial structure and the GPU-counter choice onto one
 * stored instance and returns it. Because that instance is reused and mutated on every call,
 * ParticleSystemNode clones it before building a system from it.
 */
using System.ComponentModel.Composition;
using System.Runtime.InteropServices;

using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
	[ServiceImporter]
	[ComVisible(false)]
	public class ParticleSystemProp
	{
		[Metadata(
			"flt.library.graphics.direct3d11.particles.systemproperties",
			"ParticleProperties",
			"Direct3D11",
			SubCategory = "",
			Author = "daldetro",
			Help = ""
		)]
		[Operator(false)]
		public ParticleSystemProperties This(
			int maxParticles = 65536,
			int maxNeighbours = 96,
			bool emitOnResetOnly = false,
			bool stopEmitWhenFull = false,
			bool emitLast = true,
			bool useGpuCounter = false,
			SpatialStructureKind spatialStructure = SpatialStructureKind.None,
			bool enableColor = false,
			bool enableInitialPosition = false,
			bool enableAge = false,
			bool enableSize = false,
			bool enableNormals = false,
			bool enableTexCoords = false,
			bool enableTargetPosition = false,
			bool enableEmitterID = false,
			bool enableCollisitonData = false,
			bool enableMass = false,
			bool enableCustom = false,
			bool enableFlex       = false,
			bool enableFlexNeighbours     = false)
		{
			// These three bits are always present. For example, enableAge plus enableMass yields
			// Position | Velocity | Force | Age | Mass.
			ParticleAttribute attributes = ParticleAttribute.Position | ParticleAttribute.Velocity | ParticleAttribute.Force;

			if (enableColor)
				attributes |= ParticleAttribute.Color;

			if (enableInitialPosition)
				attributes |= ParticleAttribute.InitialPosition;

			if (enableAge)
				attributes |= ParticleAttribute.Age;

			if (enableSize)
				attributes |= ParticleAttribute.Size;

			if (enableNormals)
				attributes |= ParticleAttribute.Normals;

			if (enableTexCoords)
				attributes |= ParticleAttribute.TexCoords;

			if (enableTargetPosition)
				attributes |= ParticleAttribute.TargetPosition;

			if (enableEmitterID)
				attributes |= ParticleAttribute.EmitterID;

			if (enableCollisitonData)
				attributes |= ParticleAttribute.CollisionData;

			if (enableMass)
				attributes |= ParticleAttribute.Mass;

			if (enableCustom)
				attributes |= ParticleAttribute.Custom;

			// enableFlex adds five attribute bits and enableFlexNeighbours adds four. The two
			// flags are independent, so either set can be added without the other.
			if (enableFlex)
			{
				attributes |= ParticleAttribute.Flex_Smooth_Position;
				attributes |= ParticleAttribute.Flex_Density;
				attributes |= ParticleAttribute.Flex_Aniso1;
				attributes |= ParticleAttribute.Flex_Aniso2;
				attributes |= ParticleAttribute.Flex_Aniso3;
			}

			if (enableFlexNeighbours)
			{
                attributes |= ParticleAttribute.Flex_Neighbour;
				attributes |= ParticleAttribute.Flex_Neighbour_Count;
				attributes |= ParticleAttribute.Flex_Neighbour_Api_To_Int;
				attributes |= ParticleAttribute.Flex_Neighbour_Int_To_Api;
			}

			// Every call mutates this same props object, so any consumer that keeps the result
			// must copy it, or later calls will change it underneath.
			props.Count = maxParticles;
			props.MaxNeighbours = maxNeighbours;
			props.Attributes = attributes;
			props.EmitOnResetOnly = emitOnResetOnly;
			props.StopEmitWhenFull = stopEmitWhenFull;
			props.SpatialStructure = spatialStructure;
			
			props.EmitLast = emitLast;

			props.GpuCounter = useGpuCounter;

			return props;
		}

		/// <summary>
		/// This single instance is returned by every call to This.
		/// </summary>
		ParticleSystemProperties props = new ParticleSystemProperties();
	}
}
