using System;
using SeldaVik.Library.Maths;
using Xunit;

namespace SeldaVik.Tests
{
	public class RuntimeLibraryFaultTests
	{
		[Theory]
		[InlineData(2f, 3f, 8f)]
		[InlineData(2f, -3f, 0.125f)]
		[InlineData(4f, -0.5f, 0.5f)]
		public void PowerKeepsTheSignOfTheExponent(float input, float power, float expected)
		{
			Assert.Equal(expected, Arithmetic.Pow(input, power), 5);
		}
	}
}
