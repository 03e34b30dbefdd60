/*
 * Holds the root folder that shader descriptors prefix to their effect file paths.
 */
using System.Runtime.InteropServices;


namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
	[ComVisible(false)]
	public class Consts
	{
		public const string BaseAlgorithmPath = "/fx/algorithms/";
	}
}
