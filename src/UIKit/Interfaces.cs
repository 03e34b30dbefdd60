/*
 * Declares the contracts between UI widgets and the drawing layer. IFlareUIRenderer is the drawing
 * surface: BeginDraw and EndDraw bracket a frame, Move shifts the origin that later shapes, text
 * and icons are placed against, and clip rectangles and back-brush alpha are pushed and restored
 * in pairs. IUIElement gathers keyboard, mouse, wheel and pointer input, drawing, bounds and focus
 * into one element type. Render-view interfaces either keep their control or receive it on each
 * Draw call. ICustomOverlay is a drawable input target that can be escaped and signals when it
 * hides.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Core.Input;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;
using SeldaVik.Hud.Base.Layout;

namespace SeldaVik.UIKit
{
    public interface IFlareUIRenderer
    {
        WidgetRenderStyle CurrentStyle { get; }
        /// <summary>
        /// absolute defaults to false, so plain calls shift the origin relative to where it is now
        /// rather than setting it.
        /// </summary>
        void Move(float x, float y, bool absolute = false);
        void Restore();
        Vector2 Origin { get; }
        Matrix3x2 Transform { get; }
        object Tag { get; set; }

        /// <summary>
        /// Rectangles and options are passed by ref, so the structs are not copied on every draw
        /// call.
        /// </summary>
        void FillRectangle(ref RectangleF rectangle, ref FillShapeOptions fillOptions);
        void DrawRectangle(ref RectangleF rectangle, ref DrawShapeOptions drawOptions);

        void FillEllipse(ref Ellipse ellipse, ref FillShapeOptions fillOptions);
        void DrawEllipse(ref Ellipse ellipse, ref DrawShapeOptions drawOptions);

        /// <summary>
        /// The options parameter is named fillOptions but its type is DrawTextOptions.
        /// </summary>
        void DrawText(string text, ref RectangleF rectangle, ref DrawTextOptions fillOptions, Alignment textAlignment);

        void DrawTextLayout(Vector2 origin, TextLayout textLayout, ref FillShapeOptions fillOptions);
        void DrawLine(Vector2 from, Vector2 to, ref DrawShapeOptions drawOptions);

        /// <summary>
        /// The brush defaults to WidgetText, so icons and formatted text use the text brush unless
        /// another is named.
        /// </summary>
        void DrawIcon(string text, RectangleF rect, eCustomBrush brush = eCustomBrush.WidgetText);
        /// <summary>
        /// The callback receives the built TextLayout, so callers can change its formatting before
        /// it is drawn.
        /// </summary>
        void DrawFormattedText(string text, RectangleF layoutRectangle, Alignment textAlignment, Action<TextLayout> textLayoutFormatAction, eCustomBrush brush = eCustomBrush.WidgetText);

        void FillLinePath(Vector2[] path, Color4 color, bool closed);

        Vector2 MeasureText(string text, Alignment textAlignment);
        Vector2 MeasureText(string text, TextFormat textFormat);

        void BeginDraw();
        void EndDraw();

        /// <summary>
        /// Each PushClipRectangle needs a matching PopClipRectangle, or later drawing stays
        /// clipped.
        /// </summary>
        void PushClipRectangle(RectangleF rectangle);
        void PopClipRectangle();

        /// <summary>
        /// Queues a drawing action that receives the renderer, for content that must be painted as
        /// an overlay.
        /// </summary>
        void AttachOverlayTask(Action<IFlareUIRenderer> overlay);

        bool IsInPatch { get; }
        /// <summary>
        /// Sets the context that IsInPatch then reports.
        /// </summary>
        void SetWidgetContext(bool inPatch);

        /// <summary>
        /// RestoreBackBrush undoes the alpha set here, so the two calls are used in pairs.
        /// </summary>
        void SetBackBrushAlpha(float alpha);
        void RestoreBackBrush();
    }

    public interface IFocusableCollection
    {
        IEnumerable<IUIElement> FocusableItems { get; }
    }

    public interface IUIElementContainer<TElement>
    {
        IReadOnlyList<TElement> Children { get; }
    }

    public interface IElementRenderView
    {
        void Draw(IFlareUIRenderer renderer);
    }

    public interface IElementRenderView<TControl>
        where TControl : IUIElement
    {
        void Draw(IFlareUIRenderer renderer);
    }

    /// <summary>
    /// Unlike IElementRenderView&lt;TControl&gt;, the control is passed on each Draw call, so one
    /// view can draw many controls.
    /// </summary>
    public interface IImmediateElementRenderView<TControl>
        where TControl : IUIElement
    {
        void Draw(IFlareUIRenderer renderer, TControl control);
    }

    /// <summary>
    /// Combines every input listener with drawing, so any element can take input and draw itself
    /// through a renderer.
    /// </summary>
    public interface IUIElement : IKeyboardListener, IMouseListener, IElementRenderView, IMouseWheelListener, IPointerListener
    {
        string Name { get; }
        RectangleF Bounds { get; set; }

        event EventHandler BoundsChanged;

        void OnFocus();
        void OnLostFocus();

        /// <summary>
        /// Callers check CanFocus before calling OnFocus and OnLostFocus.
        /// </summary>
        bool CanFocus { get; }
        object UserData { get; }
    }

    public interface ICustomOverlay : IMouseListener, IKeyboardListener, IMouseWheelListener
    {
        /// <summary>
        /// Escape lets the owner dismiss the overlay, and OnHide tells listeners when it has gone.
        /// </summary>
        void Escape();
        void Draw(IFlareUIRenderer renderer);
        event EventHandler OnHide;
    }
}
