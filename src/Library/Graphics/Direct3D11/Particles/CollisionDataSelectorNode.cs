/*
 * Wraps one collision-data particle selector built on the graphics device. The constructor creates
 * it, This writes the has-collided test and the optional collision-count test onto it, and Dispose
 * releases it. Every evaluation returns the same shared instance.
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
	public class CollisionDataSelectorNode : IDisposable
	{
		CollisionDataSelector selector;

		public CollisionDataSelectorNode(
			Direct3D11GraphicsDevice graphicsDevice
			)
		{
			selector = new CollisionDataSelector(graphicsDevice);
		}

		[Metadata(
			"flt.library.graphics.direct3d11.particles.selectors.collisiondata",
			"CollisionData", 
			"Particles.Selectors", 
			SubCategory = "Direct3D11", 
			Author = "daldetro", 
			Help = "", 
			HeaderKey = "particleselector"
			)]        
		[Operator(false)]
		public IParticleSelector This(
			[Default(true)]	bool enabled,
			CollisionDataSelectorShaders.HasCollidedTest hasCollidedCheck,
			            bool enableCountTest  = false,
			CollisionDataSelectorShaders.CollisionCountCompare countComparison = CollisionDataSelectorShaders.CollisionCountCompare.Equals,
			            int referenceValue = 1
			)
		{
			selector.Enabled = enabled;
			selector.HasColliderTestMode = hasCollidedCheck;
			// The count mode and reference value are written whatever enableCountTest is, so the
			// selector holds the latest inputs even while the count test is off. With the
			// defaults, the count test (when enabled) compares against 1 using Equals.
			selector.EnableCollisionCountTest = enableCountTest;
			selector.CollisionCountTestMode = countComparison;
			selector.ReferenceValue = referenceValue;
			return selector;
		}
		public void Dispose()
		{
			selector.Dispose();
		}
	}
}
