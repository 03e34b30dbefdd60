/*
 * Hides the mouse cursor once, at construction, when PlayerConfiguration.HideCursor is set, and
 * logs that at Info level.
 */
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Services;
using System.Windows.Forms;

namespace SeldaVik.Player.Composition.Services
{
	[ApplicationService("Hide cursor service")]
	[ComVisible(false)]
	public class HideCursorService
	{
		public HideCursorService(ILogger logger)
		{
			if (PlayerConfiguration.HideCursor)
			{
				logger.Log(NotificationSeverity.Info, "Hiding cursor");
				Cursor.Hide();
			}
		}
	}
}
