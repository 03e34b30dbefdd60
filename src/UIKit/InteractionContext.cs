using SeldaVik.Core.Input;
using SharpDX;
using System;
using System.Collections.Generic;
using SeldaVik.Core;

namespace SeldaVik.UIKit
{
    /// <summary>
    /// Provides an interaction context through each of the controls in the UI.  It encapsulates
    /// supplying the text layout and glyph rendering provider.  It also keeps track of which control
    /// has control of the mouse
    /// </summary>
    /// <see cref="T:System.Object"/>
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class InteractionContext
    {
        /// <summary>
        /// Singleton instance of the TextProvider
        /// </summary>
        public static TextProvider TextProvider { get; set; }

        /// <summary>
        /// Manages keyboard interaction
        /// </summary>
        public static class Keyboard
        {
            private static IUIElement focusedElement;

            /// <summary>
            /// Gets the element that has the focus
            /// </summary>
            public static IUIElement FocusedElement
            {
                get { return focusedElement; }
            }

            /// <summary>
            /// Determines whether the specified IUIElement has focus
            /// </summary>
            /// <param name="element">
            /// The element to check focus for.
            /// </param>
            /// <returns>
            /// A value indicating whether the element has focus.
            /// </returns>
            public static bool IsFocused(IUIElement element)
            {
                return focusedElement == element;
            }

            /// <summary>
            /// Gets the current modifier keys pressed
            /// </summary>
            public static ModifierKeys ModifierKeys
            {
                get { return OSManager.Cursor.ModifierKeys; }
            }

            /// <summary>
            /// Focuses on the specified element.  Any element which currently has focus will
            /// be released and the newly specified element will receive focus
            /// </summary>
            /// <param name="element">
            /// The element to focus on.
            /// </param>
            /// <param name="sendSignal">
            /// A value indicating whether to send the IUIElement's OnFocus or OnLostFocus signal.
            /// </param>
            /// <exception cref="ArgumentNullException">
            /// If <paramref name="element"/> is <see langword="null"/>
            /// </exception>
            public static void Focus(IUIElement element, bool sendSignal = true)
            {
                if (element == null)
                {
                    throw new ArgumentNullException("element");
                }

                if (element != focusedElement)
                {
                    ReleaseFocus(true);
                }

                focusedElement = element;

                if (sendSignal)
                {
                    focusedElement.OnFocus();
                }
            }

            /// <summary>
            /// Released the focus on the current element.
            /// </summary>
            /// <param name="sendSignal">
            /// A value indicating whether to send the IUIElement's OnLostFocus signal.
            /// </param>
            public static void ReleaseFocus(bool sendSignal = true)
            {
                if (focusedElement != null && sendSignal)
                {
                    focusedElement.OnLostFocus();
                }

                focusedElement = null;
            }

            private static List<ICommandKeyProcessor> keyProcessors = new List<ICommandKeyProcessor>();

            public static void AttachKeyProcessor(ICommandKeyProcessor processor)
            {
                keyProcessors.Add(processor);
            }

            public static void DetachKeyProcessor(ICommandKeyProcessor processor)
            {
                keyProcessors.Remove(processor);
            }
            
            /// <summary>
            /// Processors are asked in attach order; the first to return true consumes the key and
            /// later ones are not asked.
            /// </summary>
            public static bool ProcessCommandKey(KeyStateEventArgs state)
            {
                for (int i = 0; i < keyProcessors.Count; i++)
                {
                    if (keyProcessors[i].ProcessCommandKey(state))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Per-pointer capture keyed by pointer id, so several pointers can each hold a different
        /// element.
        /// </summary>
        public static class Pointer
        {
            private static Dictionary<int, IUIElement> capturedElements 
                = new Dictionary<int, IUIElement>();
            private static Dictionary<int, Vector2> capturedElementRootPosition
                = new Dictionary<int, Vector2>();

            public static bool IsCaptured(int pointerId, IUIElement element)
            {
                if (!capturedElements.ContainsKey(pointerId)) return false;
                return capturedElements[pointerId] == element;
            }

            public static IUIElement CapturedElement(int id)
            {
                if (capturedElements.ContainsKey(id)) return capturedElements[id];
                return null;
            }

            public static Vector2 CapturedElementRootPosition(int id)
            {
                if (capturedElementRootPosition.ContainsKey(id)) 
                    return capturedElementRootPosition[id];

                return Vector2.Zero;
            }

            /// <summary>
            /// The first caller for an id wins. Later calls return true only for the same element
            /// and never replace the stored root offset.
            /// </summary>
            public static bool AcquireCapture(
                int pointerId,
                IUIElement element,
                PointerStateEventArgs sourceEventArgs)
            {
                if (element == null)
                {
                    throw new ArgumentNullException("element");
                }

                if (!capturedElements.ContainsKey(pointerId))
                {
                    // The offset converts local positions back to root coordinates; without event
                    // args it is zero.
                    var rootOffset = sourceEventArgs == null ? 
                        Vector2.Zero : sourceEventArgs.RootPosition - sourceEventArgs.Position;
                    
                    capturedElementRootPosition[pointerId] = rootOffset;
                    capturedElements.Add(pointerId, element);

                    return true;
                }

                return capturedElements[pointerId] == element;
            }

            /// <summary>
            /// On success, the disposer releases the capture only if this element still holds it,
            /// so disposing late does not drop another element's capture.
            /// </summary>
            public static bool AcquireCapture(int pointerId,
                IUIElement element,
                PointerStateEventArgs sourceEventArgs,
                out IDisposable releaseCapture)
            {
                if (element == null)
                {
                    throw new ArgumentNullException("element");
                }

                bool ret = AcquireCapture(pointerId, element, sourceEventArgs);
                if (ret)
                {
                    releaseCapture = new PointerCaptureDisposer(pointerId, element);
                    return ret;
                }
                else
                {
                    // Failure still yields a disposable so callers can dispose unconditionally.
                    releaseCapture = new NullDisposer();
                    return ret;
                }
            }

            private class PointerCaptureDisposer : IDisposable
            {
                private readonly int pointerId;
                private readonly IUIElement element;

                public PointerCaptureDisposer(int pointerId, IUIElement element)
                {
                    this.pointerId = pointerId;
                    this.element = element;
                }

                public void Dispose()
                {
                    if (IsCaptured(pointerId, element))
                    {
                        InteractionContext.Pointer.ReleaseCapture(pointerId);
                    }
                }
            }

            private class NullDisposer : IDisposable
            {
                public void Dispose()
                {
                    // For null object, does nothing
                }
            }

            /// <summary>
            /// Unknown ids are ignored.
            /// </summary>
            public static void ReleaseCapture(int pointerId)
            {
                if (capturedElements.ContainsKey(pointerId))
                {
                    capturedElementRootPosition.Remove(pointerId);
                    capturedElements.Remove(pointerId);
                }
            }

            public static void ReleaseAllCaptures()
            {
                capturedElementRootPosition.Clear();
                capturedElements.Clear();
            }
        }

        /// <summary>
        /// Mouse related interaction methods and properties.
        /// </summary>
        public static class Mouse
        {
            private static IUIElement capturedElement;
            private static Vector2 capturedElementRootPosition;
            private static Action captureReleaseAction = () => { };

            /// <summary>
            /// Gets the element that has captured the mouse.  May be <see langword="null"/> if no element
            /// has captured the mouse.
            /// </summary>
            public static IUIElement CapturedElement
            {
                get { return capturedElement; }
            }

            public static Vector2 CapturedElementRootPosition
            {
                get { return capturedElementRootPosition; }
            }

            /// <summary>
            /// Gets a value indicating whether the specified element has captured the mouse.
            /// </summary>
            /// <param name="element">
            /// The element to check mouse capture for.
            /// </param>
            /// <returns>
            /// A value indicating whether the specified element has captured the mouse.
            /// </returns>
            /// <remarks>
            /// Typically used during OnDraw or when a mouse state message arrives
            /// </remarks>
            public static bool IsCaptured(IUIElement element)
            {
                return capturedElement == element;
            }

            /// <summary>
            /// Acquires the mouse capture for the specified element.  If another element has already
            /// acquired the mouse capture, this method returns <c>false</c>
            /// </summary>
            /// <param name="element">
            /// The element that has acquired the mouse capture.
            /// </param>
            /// <returns>
            /// A value indicating whether the element successfully captured the mouse.
            /// </returns>
            public static bool AcquireCapture(IUIElement element)
            {
                return AcquireCapture(element, null, null);
            }

            /// <summary>
            /// Only one element can hold the mouse. Re-acquiring by the holder returns true and
            /// keeps the original release action and offset.
            /// </summary>
            public static bool AcquireCapture(IUIElement element,
                MouseStateEventArgs sourceEventArgs)
            {
                return AcquireCapture(element, null, sourceEventArgs);
            }

            public static bool AcquireCapture(IUIElement element, Action releaseAction)
            {
                return AcquireCapture(element, releaseAction, null);
            }

            /// <summary>
            /// Acquires the mouse capture for the specified element.  If another element has already
            /// acquired the mouse capture, this method returns <c>false</c>
            /// </summary>
            /// <param name="element">
            /// The element that has acquired the mouse capture.
            /// </param>
            /// <param name="releaseAction">
            /// The action to invoke when the mouse capture is released.  If <see langword="null"/>, nothing
            /// is invoked on release.
            /// </param>
            /// <returns>
            /// A value indicating whether the element successfully captured the mouse.
            /// </returns>
            public static bool AcquireCapture(IUIElement element,
                Action releaseAction,
                MouseStateEventArgs sourceEventArgs)
            {
                if (element == null)
                {
                    throw new ArgumentNullException("element");
                }

                // If element already has it, do nothing.
                if (capturedElement == element)
                {
                    return true;
                }

                // If no one has captured it, element can capture it
                if (capturedElement == null)
                {
                    var rootOffset = sourceEventArgs == null ? 
                        Vector2.Zero : sourceEventArgs.RootPosition - sourceEventArgs.Position;
                    capturedElementRootPosition = rootOffset;

                    capturedElement = element;
                    // A no-op stands in for a null action so ReleaseCapture can always invoke it.
                    captureReleaseAction = releaseAction != null ? releaseAction : () => { };
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Releases the mouse capture.
            /// </summary>
            public static void ReleaseCapture()
            {
                captureReleaseAction();
                capturedElement = null;
            }

            /// <summary>
            /// Gets or sets the absolute position of the mouse cursor on the display.
            /// </summary>
            public static Vector2 AbsolutePosition
            {
                get { return OSManager.Cursor.Position; }
                set { OSManager.Cursor.Position = value; }
            }

            /// <summary>
            /// Gets or sets a value indicating the mouse cursor's visibility.
            /// </summary>
            public static bool Visible
            {
                set
                {
                    if (value)
                    {
                        OSManager.Cursor.Show();
                    }
                    else
                    {
                        OSManager.Cursor.Hide();
                    }
                }
            }
        }
    }
}
