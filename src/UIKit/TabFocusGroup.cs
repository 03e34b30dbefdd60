using System.Collections.Generic;
using SeldaVik.Core.Input;

namespace SeldaVik.UIKit {
	/// <summary>
	/// Represents a collection of controls whith which the user can navigate with tab and shift+tab
	/// </summary>
	public class TabFocusGroup : ICommandKeyProcessor {
		/// <summary>
		/// The order of adding is the tab order. Duplicates are not filtered, and IndexOf finds
		/// only the first copy.
		/// </summary>
		private List<IUIElement> controls = new List<IUIElement>();

		public void Add(IUIElement uiElement) {
			// Collections are flattened recursively. The collection element itself is never added,
			// even if it can focus.
			if (uiElement is IFocusableCollection) {
				foreach (var control in ((IFocusableCollection)uiElement).FocusableItems) {
					Add(control);
				}
			} else if (uiElement.CanFocus) {
				// CanFocus is checked only here. An element that later stops being focusable stays
				// in the cycle.
				controls.Add(uiElement);
			}
		}

		public void Remove(IUIElement uiElement) {
			if (uiElement is IFocusableCollection) {
				foreach (var control in ((IFocusableCollection)uiElement).FocusableItems) {
					Remove(control);
				}
			} else {
				// Removes only the first occurrence. Removing an element not in the list does
				// nothing.
				controls.Remove(uiElement);
			}
		}

		/// <summary>
		/// Clears the collection
		/// </summary>
		public void Clear() {
			controls.Clear();
		}


		public void AddRange(params IUIElement[] uiElements) {
			for (int i = 0; i < uiElements.Length; i++) {
				Add(uiElements[i]);
			}
		}

		/// <summary>
		/// Attaches to the keyboard input processor
		/// </summary>
		public void Attach() {
			InteractionContext.Keyboard.AttachKeyProcessor(this);
		}
		/// <summary>
		/// Detaches from the input processor
		/// </summary>
		public void Detach() {
			InteractionContext.Keyboard.DetachKeyProcessor(this);
		}

		/// <summary>
		/// Processes key input.
		/// </summary>
		/// <param name="keyState"></param>
		/// <returns></returns>
		public bool ProcessCommandKey(KeyStateEventArgs keyState) {
			// Returning true consumes Tab, so focused elements do not also receive it.
			if (keyState.Key == InputKey.Tab) {
				if (keyState.Shift) {
					TabPrevious();
				} else {
					TabNext();
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Sets focus on the first element on the collection
		/// </summary>
		public void Reset() {
			if (controls.Count > 0) {
				InteractionContext.Keyboard.Focus(controls[0], true);
			}
		}
		/// <summary>
		/// Focuses the next element on the collection.
		/// </summary>
		public void TabNext() {
			if (controls.Count > 0) {
				if (InteractionContext.Keyboard.FocusedElement != null) {
					int index = controls.IndexOf(InteractionContext.Keyboard.FocusedElement);
					// If focus sits outside this group, Tab leaves it there rather than pulling it
					// in.
					if (index == -1) {
						return;
					}

					index++;

					// Wraps to the first element. Example: with 3 controls, index 2 becomes 3 and
					// then 0.
					if (index == controls.Count) {
						index = 0;
					}

					InteractionContext.Keyboard.Focus(controls[index], true);
				} else {
					Reset();
				}
			}
		}
		/// <summary>
		/// Focuses the previous element on the collection
		/// </summary>
		public void TabPrevious() {
			if (controls.Count > 0) {
				if (InteractionContext.Keyboard.FocusedElement != null) {
					int index = controls.IndexOf(InteractionContext.Keyboard.FocusedElement);
					if (index == -1) {
						return;
					}

					index--;

					// Wraps to the last element. Example: with 3 controls, index 0 becomes -1 and
					// then 2.
					if (index == -1) {
						index = controls.Count - 1;
					}

					InteractionContext.Keyboard.Focus(controls[index], true);
				} else {
					Reset();
				}
			}
		}
	}
}
