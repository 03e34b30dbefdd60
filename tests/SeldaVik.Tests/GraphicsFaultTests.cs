using SeldaVik.Core.Graphics;
using SeldaVik.Library.Graphics;
using SharpDX;
using Xunit;

namespace SeldaVik.Tests
{
	public class GraphicsFaultTests
	{
		[Fact]
		public void GetResolutionReadsWhatGlobalResolutionSet()
		{
			int width, height;
			new GlobalResolution().Set(640, 480, true, out width, out height);
			GetResolution.Get(out width, out height);
			Assert.Equal(640, width);
			Assert.Equal(480, height);
		}
	
		[Fact]
		public void OrbitCameraPutsItsTargetOnTheViewAxisAtItsDistance()
		{
			var orbit = new OrbitCamera { Target = new Vector3(1, 2, 3), Distance = 15 };
			var seen = Vector3.TransformCoordinate(orbit.Target, orbit.Transform);
			Assert.True(Vector3.NearEqual(new Vector3(0, 0, 15), seen, new Vector3(1e-4f)), seen.ToString());
			orbit.Yaw = 0.7f;
			seen = Vector3.TransformCoordinate(orbit.Target, orbit.Transform);
			Assert.True(Vector3.NearEqual(new Vector3(0, 0, 15), seen, new Vector3(1e-4f)), seen.ToString());
		}
	}
}
