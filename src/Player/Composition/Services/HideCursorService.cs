/*
 * Hides the mouse cursor once, at construction, when PlayerConfiguration.HideCursor is set;
 * nothing here shows it again.
 */
using SeldaVik.Core;
using SeldaVik.Core.Services;
using System.Windows.Forms;

namespace SeldaVik.Player.Composition.Services {
	[ApplicationService("Hide cursor service")]
	public class HideCursorService {
		public HideCursorService(ILogger logger) {
			if(PlayerConfiguration.HideCursor) {
				logger.Log(NotificationSeverity.Info, "Hiding cursor");
				Cursor.Hide();
			}
		}
	}
}
