using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Core
{
	/// <summary>
	/// Stop resets the time to zero, while Pause keeps the current time.
	/// </summary>
	[ComVisible(false)]
	/// <summary>
	/// Described a clock with extended features
	/// </summary>
	public interface IClock2
	{
		/// <summary>
		/// Gets the current time
		/// </summary>
		TimeSpan CurrentTime {
			get;
		}
		
		/// <summary>
		/// Gets the elapsed time since last call to this.Play
		/// </summary>
		TimeSpan Elapsed {
			// Measured from the last Play call, unlike CurrentTime.
			get;
		}
	
		/// <summary>
		/// Stop the clock and reset to zero
		/// </summary>
		void Stop();
		
		/// <summary>
		/// Start the clock
		/// </summary>
		void Play();
		
		/// <summary>
		/// Pause the clock
		/// </summary>
		void Pause();
	}
}
