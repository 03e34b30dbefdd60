namespace SeldaVik.Graphics.Direct3D11.Particles
{
	/// <summary>
	/// Used to define how particle emittes are generated
	/// </summary>
	public enum EmitterRate
	{
		/// <summary>
		/// Emits particles based on frame numbers
		/// </summary>
		PerFrame,
		
		/// <summary>
		/// Emits particles based on time units
		/// </summary>
		PerSecond
	}
}
