using System.Runtime.InteropServices;

namespace SeldaVik.Core.Maths
{
	/// <summary>
	/// Percentage values are resolved against the parent value, so 50 with a parent of 200 gives
	/// 100.
	/// </summary>
	[ComVisible(false)]
	/// <summary>
	/// Defines the rel attribute for a value
	/// </summary>
	public enum ValueRelationType
	{
		/// <summary>
		/// absolute value
		/// </summary>
		Absolute,
		
		/// <summary>
		/// Percentage relative to parent value
		/// </summary>
		Percentage
	}
}
