using System;
using SharpDX;
using System.Runtime.InteropServices;
using SeldaVik.Core.Maths;

namespace SeldaVik.Graphics.Direct3D11
{
	/// <summary>
	/// Per-disc parameters read by the appender; ColorID indexes a colour array supplied elsewhere.
	/// </summary>
	[ComVisible(false)]
	/// <summary>
	/// Describes a disc to be added with <see cref="DiscAppender"/>
	/// </summary>
	public struct DiscDescriptor
	{
		/// <summary>
		/// Position of the center of the disc
		/// </summary>
		public Vector3 Position;
		
		/// <summary>
		/// Scale of the disc
		/// </summary>
		public float Scale;
		
		/// <summary>
		/// Index of color array to use
		/// </summary>
		public int ColorID;
		
		/// <summary>
		/// Phase of the disc
		/// </summary>
		public float phase;
		
		/// <summary>
		/// Amount of full revolutions along the surface
		/// </summary>
		public float cycles;
		
		/// <summary>
		/// Scale of the inner radius of the disc
		/// </summary>
		public float innerradius;
		
		/// <summary>
		/// Clipping value of the disc
		/// </summary>
		public float clipValue;
		
		/// <summary>
		/// Resolution of the disc
		/// </summary>
		public int resolution;
	}
	
	/// <summary>
	/// Callback that receives the appender so that callers can add discs to it.
	/// </summary>
	[ComVisible(false)]
	/// <summary>
	/// Disc appender delegate 
	/// </summary>
	public delegate void DiscAppenderDelegate(DiscAppender appender);
}
