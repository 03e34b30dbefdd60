/*
 * Wraps one within-sphere particle selector built on the graphics device. This sets its enabled
 * flag and sphere and returns the shared instance; Dispose releases it.
 */
using System;
using System.ComponentModel.Composition;
using System.Runtime.InteropServices;
using SharpDX;
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
	[ServiceImporter]
	[ComVisible(false)]
	public class WithinSphereSelectorNode : IDisposable
	{
		WithinSphere selector;

		public WithinSphereSelectorNode(
			Direct3D11GraphicsDevice graphicsDevice
			)
		{
			selector = new WithinSphere(graphicsDevice);
		}

		[Metadata(
			"flt.library.graphics.direct3d11.particles.selectors.withinsphere",
			"WithinSphere",
			"Particles.Selectors",
			SubCategory = "Direct3D11",
			Author = "daldetro",
			Help = "",
			HeaderKey = "particleselector"
		)]
		[Operator(false)]
		public IParticleSelector This(
			[Default(true)]		  bool enabled,
			                BoundingSphere boundingSphere
			)
		{
			selector.Enabled = enabled;
			// BoundingSphere is a SharpDX struct, so the selector receives a copy of the sphere
			// rather than a reference to it.
			selector.Sphere = boundingSphere;
			return selector;
		}

		public void Dispose()
		{
			selector.Dispose();
		}
	}
}
