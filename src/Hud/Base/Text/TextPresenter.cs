using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;
using Brush = SharpDX.Direct2D1.Brush;

namespace SeldaVik.Hud.Base.Text
{
	/// <summary>
	/// Helper class for presenting text
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class TextPresenter
	{
		
	}
}
