using SeldaVik.Library.Graphics;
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
	}
}
