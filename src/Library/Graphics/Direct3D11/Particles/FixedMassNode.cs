/*
 * Wraps one fixed-mass particle selector built on the graphics device. This only toggles its
 * enabled flag and returns the shared instance; Dispose releases it.
 */
using System;
using System.ComponentModel.Composition;
using System.Runtime.InteropServices;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Core.Attributes;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{

	[ServiceImporter]
	[ComVisible(false)]
	public class FixedMassNode : IDisposable
	{
		FixedMass selector;

		public FixedMassNode(
			Direct3D11GraphicsDevice graphicsDevice
			)
		{
			selector = new FixedMass(graphicsDevice);
		}

		[Metadata(
			"flt.library.graphics.direct3d11.particles.selectors.fixedmass",
			"FixedMass", 
			"Particles.Selectors", 
			SubCategory = "Direct3D11", 
			Author = "daldetro", 
			Help = "",
			HeaderKey = "particleselector"
			)]
		[Operator(false)]
		public IParticleSelector This(
			[Default(true)]bool enabled
			)
		{
			// The enabled flag is the only setting exposed here; the selector gets no other inputs
			// from this node.
			selector.Enabled = enabled;
			return selector;
		}

		public void Dispose()
		{
			selector.Dispose();
		}
	}
}
