using System.Runtime.InteropServices;

namespace SeldaVik.UIKit
{
	/// <summary>
	/// The slider controls that the vector and rectangle slider event handlers report.
	/// </summary>
	[ComVisible(false)]
	public class Vector2Slider : SingleControlBase
	{
	}

	[ComVisible(false)]
	public class Vector3Slider : SingleControlBase
	{
	}

	[ComVisible(false)]
	public class Vector4Slider : SingleControlBase
	{
	}

	[ComVisible(false)]
	public class RectangleSlider : SingleControlBase
	{
	}
}
