using System;
using SeldaVik.UIKit;
using Xunit;

namespace SeldaVik.Tests
{
	public class UIKitTests
	{
		[Fact]
		public void ValueExpressionEvaluatesWithMathImported()
		{
			float value;

			Assert.True(ValueExpressionBuilder.TryGetValue("Sqrt(16) * PI + 2^3", out value));
			Assert.Equal(4 * (float)Math.PI + 8, value, 4);
		}

		[Theory]
		[InlineData("2 +")]
		[InlineData("Nothing(1)")]
		[InlineData("\"text\"")]
		public void ValueExpressionThatFailsGivesFalseAndZero(string text)
		{
			float value = 5;

			Assert.False(ValueExpressionBuilder.TryGetValue(text, out value));
			Assert.Equal(0, value);
		}

		[Fact]
		public void ValueExpressionBeyondFloatRangeBecomesInfinity()
		{
			float value;

			Assert.True(ValueExpressionBuilder.TryGetValue("10.0^300 * 10", out value));
			Assert.True(float.IsPositiveInfinity(value));
		}
	}
}
