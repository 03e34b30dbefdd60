using System.Collections.Generic;
using System.Runtime.InteropServices;
using SeldaVik.Hud.Base.Controls;

namespace SeldaVik.Hud.Base.Interaction
{
	/// <summary>
	/// This object knows and remembers what objects on the hud the user has most recently 
	/// interacted with or is currently interacting with, and where and how they are interacting.
	/// It is used to direct events (events that stem from mouse or keyboard, such as MouseDown)
	/// to the correct recipient(s) on the screen.
	/// </summary>
	/// <remarks>
	/// This class has a bit of the character of a State machine, though there isn't a prescribed set of
	/// "previous state" -> event -> "new state" transitions. Still, though, its methods are designed in 
	/// such a way that they only support legal state transitions.
	/// 
	/// "Wrong" things to do are ignored, for example trying to capture the mouse on an object
	/// when the mouse is already captured on something else.
	/// </remarks>
	[ComVisible(false)]
	public class InteractionContext
	{
		private readonly MouseInteractionContext mouseInteractionContext;
		private readonly PointerInteractionContext pointerInteractionContext;
		private readonly KeyboardInteractionContext keyboardInteractionContext;

		public MouseInteractionContext Mouse
		{
			get { return mouseInteractionContext;}
		}

		public PointerInteractionContext Pointer
		{
			get { return pointerInteractionContext;}
		}

		public KeyboardInteractionContext Keyboard
		{
			get { return keyboardInteractionContext;}
		}

		public InteractionContext()
		{
			mouseInteractionContext = new MouseInteractionContext();
			pointerInteractionContext = new PointerInteractionContext();
			keyboardInteractionContext = new KeyboardInteractionContext();
		}
		
		public class KeyboardInteractionContext
		{
			private IHudControl focusedControl;
			
			public void Focus (IHudControl control)
			{
				if (focusedControl != null)
				{
					// The outgoing control is told before the field changes, so it loses focus
					// before the new one gains it; focusing the already focused control fires
					// FocusLost then GotFocus on it.
					focusedControl.FocusLost ();
				}
				
				focusedControl = control;

				if (focusedControl != null)
				{
					focusedControl.GotFocus ();
				}
			}
			
			public void ReleaseFocus ()
			{
				// Clears focus: the old control gets FocusLost and no control gets GotFocus.
				Focus (null);
			}
		}

		public class MouseInteractionContext
		{
			private IHudControl capturedControl;
			
			public IHudControl CapturedControl
			{
				get { return capturedControl; }
			}
			
			
			public bool IsCaptured (IHudControl control)
			{
				return capturedControl == control;
			}
			
			
			/// <summary>
			/// Returns true if the control already holds the capture or the mouse is free; another
			/// holder is never displaced, so it must release first.
			/// </summary>
			public bool TryAcquireCapture (IHudControl control)
			{
				if (control == null)
				{
					throw new System.ArgumentNullException ("control");
				}

				if (capturedControl == control)
				{
					return true;
				}
				
				if (capturedControl == null)
				{
					capturedControl = control;
					return true;
				}
				
				return false;
			}
			
			
			/// <summary>
			/// Only the current holder can release; a call from any other control is ignored.
			/// </summary>
			public void ReleaseCapture (IHudControl control)
			{
				if (capturedControl == control)
				{
					capturedControl = null;
				}
			}
		}

		public class PointerInteractionContext
		{
			/// <summary>
			/// Each pointer id is captured independently, so different touches can be held by
			/// different controls at once.
			/// </summary>
			private Dictionary<int, IHudControl> capturedControls = new Dictionary<int, IHudControl> (32);
			
			
			/// <summary>
			///		Tells if i am in captured state for the specified control.
			/// </summary>
			/// <param name="control"> the control </param>
			/// <returns> true if the control already owns the mouse capture. </returns>
			public bool IsCaptured (int pointerId, IHudControl control)
			{
				if (!capturedControls.ContainsKey (pointerId))
				{
					return false;
				}
				
				return capturedControls [pointerId] == control;
			}


			public IHudControl CapturedControl (int id)
			{
				if (capturedControls.ContainsKey (id))
				{
					return capturedControls [id];
				}
				return null;
			}


			/// <summary>
			/// Acquiring for an id that is already held by this control returns true without
			/// change; held by another control, it returns false.
			/// </summary>
			public bool TryAcquireCapture (int pointerId, IHudControl control)
			{
				if (control == null)
				{
					throw new System.ArgumentNullException ("control");
				}
			
				if (!capturedControls.ContainsKey (pointerId))
				{
					capturedControls.Add (pointerId, control);
					return true;
				}
				
				return capturedControls [pointerId] == control;
			}
			
			
			/// <summary>
			///     Releases the capture of the specified control.
			/// </summary>
			public void ReleaseCapture (int pointerId, IHudControl control)
			{
				var currentlyCapturingControl = CapturedControl (pointerId);
				// Removing only when the caller is the holder keeps one control from freeing a
				// pointer captured by another.
				if (currentlyCapturingControl != null && currentlyCapturingControl == control)
				{
					capturedControls.Remove (pointerId);
				}
			}
		}
	}
}
