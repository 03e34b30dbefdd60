using System;
using SharpDX;

namespace SeldaVik.UIKit.Controllers
{
	/// <summary>
	/// Manages getting or setting ranged values
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class RangeController
	{
		/// <summary>
		/// Raised when the range changes
		/// </summary>
		public event EventHandler RangeChanged;
		
		private float minValue, maxValue;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="RangeController"/> class.
		/// </summary>
		/// <param name="minValue"></param>
		/// <param name="maxValue"></param>
		public RangeController(float minValue, float maxValue)
		{
			this.minValue = minValue;
			this.maxValue = maxValue;
		}
		
		public RangeController() : this(0.0f, 1.0f)
		{
			
		}
		
		public float MaxValue
		{
			get { return maxValue; }
			set
			{
				// The event fires only on a real change, so setting the same value raises nothing.
				if (maxValue != value)
				{
					maxValue = value;
					RaiseRangeChanged();
				}
			}
		}
		
		public float MinValue
		{
			get { return minValue; }
			set
			{
				if (minValue != value)
				{
					minValue = value;
					RaiseRangeChanged();
				}
			}
		}
		
		public float GetValue(float normalizedValue)
		{
			// The input is clamped to 0..1, so the result stays within min..max; with min 10 and
			// max 20, 0.25 gives 12.5.
			normalizedValue = MathUtil.Clamp(normalizedValue, 0.0f, 1.0f);
			return (normalizedValue * (maxValue - minValue) + minValue);
		}
		
		public float GetNormalizedValue(float value)
		{
			// When min equals max this divides zero by zero and returns NaN; with min 10 and max
			// 20, 12.5 gives 0.25.
			value = MathUtil.Clamp(value, minValue, maxValue);
			// The clamp expects min not above max; if the range is inverted the result is not
			// meaningful.
			return (value - minValue) / (maxValue - minValue);
		}
		
		private void RaiseRangeChanged()
		{
			if (RangeChanged != null)
				RangeChanged(this, EventArgs.Empty);
		}
	}
}
