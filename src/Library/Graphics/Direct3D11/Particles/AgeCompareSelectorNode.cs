/*
 * Wraps one age-comparison particle selector built on the graphics device, so a graph node can
 * reconfigure it on each evaluation and pass it on. The constructor creates the selector, This
 * updates it in place, and Dispose releases it. Every call to This returns that same instance.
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
	public class AgeCompareSelectorNode : IDisposable
	{
		AgeCompare selector;

		public AgeCompareSelectorNode(
			Direct3D11GraphicsDevice graphicsDevice
			)
		{
			selector = new AgeCompare(graphicsDevice);
		}

		[Metadata(
			"flt.library.graphics.direct3d11.particles.selectors.agecompare",
			"AgeCompare",
			"Particles.Selectors",
			SubCategory = "Direct3D11",
			Author = "daldetro",
			Help = "",
			HeaderKey = "particleselector"
		)]
		[Operator(false)]
		public IParticleSelector This(
			[Default( true)]		  bool enabled,
			  AgeCompare.CompareMode compareMode,
			            float referenceValue = 1.0f
			)
		{
			// The settings are overwritten on every call, so the selector always reflects the
			// latest inputs.
			selector.Enabled = enabled;
			selector.Mode = compareMode;
			selector.ReferenceValue = referenceValue;
			return selector;
		}

		public void Dispose()
		{
			selector.Dispose();
		}
	}
}
