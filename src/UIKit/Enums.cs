/*
 * Enumerates UI text input masks, the named brushes widgets draw with, the ways a brush can be
 * specified, and scrollbar visibility modes.
 */
using System;

namespace SeldaVik.UIKit
{
    /// <summary>
    /// Any is zero, so an unset mask accepts all input kinds rather than only numbers.
    /// </summary>
    public enum eTextMask
    {
        Any,
        Decimal,
        Integer
    }

    public enum eCustomBrush
    {
        WidgetBackground,
        WidgetBorder,
        WidgetForeground,
        WidgetLine,
        WidgetControlPoint,
        WidgetText,
        WidgetInvertedText,
        WidgetSelectionBackGround,
        WidgetFocusedBackGround,
        WidgetWarning,
        WidgetError,
        WidgetHover,
        WidgetBackgroundLight,
        WidgetFocusedBorder,
        /// <summary>
        /// None is the last member, so adding a brush above it changes None's numeric value
        /// (currently 14).
        /// </summary>
        None
    }

    public enum BrushKind
    {
        Default,
        Preset,
        Color
    }

    public enum ScrollbarVisibility
    {
        Always,
        Auto,
        Hidden
    }
}
