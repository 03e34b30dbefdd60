using SharpDX.Direct2D1;
using SharpDX.DirectWrite;

namespace SeldaVik.Hud.Base.Text
{
	/// <summary>
	/// Maps Hud fonts to DirectWrite fonts
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class FontProvider
	{
		
	}
}
