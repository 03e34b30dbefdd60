/*
 * Checks that forward-slash inputs yield backslash-separated relative paths, ignoring a trailing
 * slash and letter case ("/Foo/" to "/foo" gives ".").
 */
using System.IO;
using Xunit;

namespace SeldaVik.Tests
{
	public class PathTests
	{
		[Theory]
		[InlineData("/Foo", "/Bar", @"..\Bar")]
		[InlineData("/Foo", "/Foo/Bar", "Bar")]
		[InlineData("/Foo/Foo", "/Foo/Bar", @"..\Bar")]
		[InlineData("/Foo/", "/foo", ".")]
		public void RelativePathClimbsToTheCommonFolder(string from, string to, string expected)
		{
			Assert.Equal(expected, PathNetCore.GetRelativePath(from, to));
		}
	}
}
