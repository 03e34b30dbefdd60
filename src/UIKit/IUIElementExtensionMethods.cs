/*
 * Helpers that hit-test an element or reposition it through its Bounds. Each setter builds a new
 * RectangleF and assigns it back in a single assignment, so the element's Bounds setter runs once
 * per call.
 */
using SharpDX;
using System;

namespace SeldaVik.UIKit
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class IUIElementExtensionMethods
    {
        public static bool CheckHit(this IUIElement element, Vector2 position)
        {
            return element.Bounds.Contains(position);
        }

        public static bool CheckHit(this IUIElement element, float x, float y)
        {
            return element.Bounds.Contains(x, y);
        }

        /// <summary>
        /// Move and SetPosition give the same result: the top-left corner becomes (x, y) and the
        /// width and height are kept.
        /// </summary>
        public static void Move(this IUIElement element, float x, float y)
        {
            var b = element.Bounds;
            element.Bounds = new RectangleF(x, y, b.Width, b.Height);
        }

        public static void SetPosition(this IUIElement element, float x, float y)
        {
            var b = element.Bounds;
            element.Bounds = new RectangleF(x, y, b.Width, b.Height);
        }

        /// <summary>
        /// Keeps the top-left corner; only the width and height change.
        /// </summary>
        public static void Resize(this IUIElement element, float width, float height)
        {
            var b = element.Bounds;
            element.Bounds = new RectangleF(b.X, b.Y, width, height);
        }

        public static void SetBounds(this IUIElement element, float x, float y, float width, float height)
        {
            element.Bounds = new RectangleF(x, y, width, height);
        }
    }
}
