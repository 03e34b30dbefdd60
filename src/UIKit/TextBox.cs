/*
 * Implements an editable text field on top of a DirectWrite text layout. Key presses, key-downs
 * and mouse events edit the private text, caret and selection indices, and OnDraw paints the
 * background, selection highlight, text and a blinking caret from the same layout. Each change to
 * Text, bounds or the alignment flags disposes and rebuilds the layout through BuildTextLayout,
 * and the caret, line and hit-test helpers all read positions from that layout. Most edits push a
 * snapshot of text and selection onto an undo stack first, and each new snapshot clears redo.
 * originalText holds the last committed value: Return, click-to-enter and double-click refresh it,
 * and Escape restores it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using SeldaVik.Core.Input;
using SeldaVik.Hud.Base.Layout;
using SeldaVik.UIKit.D2D;
using SharpDX;
using SharpDX.DirectWrite;
using SharpDX.Mathematics.Interop;

namespace SeldaVik.UIKit
{
    [ComVisible(false)]
    public class TextBox : SingleControlBase
    {
        /// <summary>
        /// Character filter used by KeyPress and paste. Any accepts everything. Any other mask
        /// rejects typed letters, and Decimal also allows a single '.'. On paste, Decimal requires
        /// a float and every other non-Any mask requires an int.
        /// </summary>
        private eTextMask mask;

        #region Text box properties ...
        /// <summary>
        /// Hooks consulted first by PreviewKeyDown and KeyDown; returning true consumes the key and
        /// skips all built-in handling. The defaults never consume anything.
        /// </summary>
        public Func<KeyStateEventArgs, bool> customPreviewKeyHandler = ks => false;
        public Func<KeyStateEventArgs, bool> customKeyHandler = ks => false;

        private bool isMultiline;
        /// <summary>
        /// Setting a different value rebuilds the layout, so WordWrapping switches between Wrap and
        /// NoWrap. Multiline also enables Up/Down line moves, whitespace control characters in
        /// KeyPress, and Shift+Return as commit.
        /// </summary>
        public bool IsMultiline
        {
            get { return isMultiline; }
            set
            {
                if (isMultiline != value)
                {
                    isMultiline = value;
                    BuildTextLayout();
                }
            }
        }

        private bool isCentered;
        /// <summary>
        /// Switches the layout between centered and leading horizontal alignment; setting the same
        /// value skips the rebuild.
        /// </summary>
        public bool IsCentered
        {
            get { return isCentered; }
            set
            {
                if (isCentered != value)
                {
                    isCentered = value;
                    BuildTextLayout();
                }
            }
        }
        private bool isTopAligned;
        /// <summary>
        /// When true, text sits at the top of the box (Near) rather than being vertically centered.
        /// </summary>
        public bool IsTopAligned
        {
            get { return isTopAligned; }
            set
            {
                if (isTopAligned != value)
                {
                    isTopAligned = value;
                    BuildTextLayout();
                }
            }
        }

        /// <summary>
        /// Clips to Bounds while drawing text, but only while the text is wider than the box minus
        /// its left margin.
        /// </summary>
        public bool DoClipRectangle = false;
        public bool DrawBorder = true;
        public bool EscapeDoesUndo = true;
        /// <summary>
        /// When false, Tab raises OnTabNext, or OnTabPrevious with Shift, instead of editing;
        /// KeyDown consumes Tab either way.
        /// </summary>
        public bool TabAsChar = false;
        /// <summary>
        /// A single tab reaching InsertChar becomes four spaces.
        /// </summary>
        public bool TabAsSpaces = true;
        /// <summary>
        /// Inserting a lone "\r" appends the leading whitespace of the current source line.
        /// </summary>
        public bool IndentOnReturn = false;
        /// <summary>
        /// Escape restores originalText and releases focus.
        /// </summary>
        public bool EscapeToCancel = true;
        /// <summary>
        /// Return in single-line mode still raises ValueChanged and EndEdit but keeps keyboard
        /// focus.
        /// </summary>
        public bool KeepFocusOnEnter = false;
        /// <summary>
        /// Raises EndEdit when focus is lost.
        /// </summary>
        public bool ValidateOnExit = true;
        /// <summary>
        /// Blocks insertion, deletion, cut, paste, undo and redo; caret movement, selection and
        /// copy still work.
        /// </summary>
        public bool ReadOnly = false;
        /// <summary>
        /// Draws the selected characters with the inverted text brush over the selection highlight.
        /// </summary>
        public bool InvertSelection = true;
        #endregion

        #region  Working data
        /// <summary>
        /// Caret index into text, from 0 to text.Length; SetCursor clamps it into that range.
        /// </summary>
        private int cursorend;
        /// <summary>
        /// Pixel insets of the layout inside Bounds; the left one also offsets drawing, hit-testing
        /// and the overflow checks.
        /// </summary>
        private int leftMargin = 4;
        private int rightMargin = 4;
        /// <summary>
        /// Horizontal pixel scroll, recomputed in OnDraw to keep the caret visible.
        /// </summary>
        private int scrollX;
        private Vector2 startMouse;
        private Vector2 endMouse;
        /// <summary>
        /// True between a left press and its release; it gates drag selection in MouseMove and
        /// MouseUp.
        /// </summary>
        private bool selecting;
        /// <summary>
        /// Selection anchor and moving end as text indices. They may be in either order, so readers
        /// take the min and max or call SwapSelection first.
        /// </summary>
        private int SelectionBegin;
        private int SelectionEnd;
        #endregion

        #region  Undo/Redo Support ...

        /// <summary>
        /// Immutable snapshot of the text plus both selection indices, kept on the undo and redo
        /// stacks.
        /// </summary>
        private class TextState
        {
            private readonly int selectionFrom;
            private readonly int selectionTo;
            private readonly string text;

            public int SelectionFrom
            {
                get { return selectionFrom; }
            }

            public int SelectionTo
            {
                get { return selectionTo; }
            }

            public string Text
            {
                get { return text; }
            }

            public TextState(int from, int to, string text)
            {
                selectionFrom = from;
                selectionTo = to;
                this.text = text;
            }
        }

        /// <summary>
        /// PushStateToUndo pushes here and clears redoStack. Undo and Redo move snapshots between
        /// the two stacks, and each saves the current state first.
        /// </summary>
        private readonly Stack<TextState> undoStack;
        private readonly Stack<TextState> redoStack;
        /// <summary>
        /// Caret blink clock. OnDraw shows the caret during the first half of each second since the
        /// last restart, so restarting it on input keeps the caret visible while typing.
        /// </summary>
        private readonly Stopwatch stopWatch;
        /// <summary>
        /// Makes the first left click on an unfocused box focus it and select all, instead of
        /// placing the caret.
        /// </summary>
        public bool EnterOnClick;
        /// <summary>
        /// Difference between root and local mouse position at the press. It is removed from
        /// positions while the mouse is captured, so drags are hit-tested in the same space as the
        /// press.
        /// </summary>
        private Vector2 rootOffset;

        #endregion


        public event EventHandler TextChanged;
        /// <summary>
        /// Last committed value; Escape restores it when EscapeToCancel is set.
        /// </summary>
        private string originalText = "";
        private string text = "";

        /// <summary>
        /// When false, a double click focuses the box and moves the caret to the end (see
        /// MouseClick).
        /// </summary>
        public bool doubleClickToEnter = true;
        /// <summary>
        /// The setter rebuilds the layout and raises TextChanged only when the value differs. It
        /// does not move the caret; OnDraw later clamps the caret to the new length.
        /// </summary>
        public string Text
        {
            get { return text; }            
            set
            {
                if (text != value)
                {
                    text = value;
                    BuildTextLayout();
                    if (TextChanged != null)
                        TextChanged(this, EventArgs.Empty);
                }
            }
        }
        #region  Cursor pos ...


        /// <summary>
        /// Collapses the caret and selection to the start without touching the text.
        /// </summary>
        public void ResetCursor()
        {
            cursorend = 0;
            SelectionBegin = 0;
            SelectionEnd = 0;
        }

        /// <summary>
        /// Only positions strictly inside the text are applied. For "abc", 1 and 2 move the caret
        /// and collapse the selection there, while 0, 3 or anything outside leaves all three
        /// indices unchanged.
        /// </summary>
        public void SetCursor(int position)
        {
            if (position > 0 && position < text.Length)
            {
                cursorend = position;
                SelectionBegin = position;
                SelectionEnd = position;
            }
        }

        /// <summary>
        /// String between selections ...
        /// </summary>
        /// <returns></returns>
        private string GetSelectedText()
        {
            // Works in either selection order: with "hello", SelectionBegin 4 and SelectionEnd 1
            // give start 1 and length 3, returning "ell".
            if (text.Length == 0 || SelectionBegin == SelectionEnd)
                return "";
            int start = SelectionBegin <= SelectionEnd ? SelectionBegin : SelectionEnd;
            int length = (SelectionBegin > SelectionEnd ? SelectionBegin : SelectionEnd) - start;
            return text.Substring(start, length);
        }

        #endregion

        /// <summary>
        /// Current DirectWrite layout for text. It is replaced rather than mutated, and the old one
        /// is disposed before each replacement.
        /// </summary>
        private SharpDX.DirectWrite.TextLayout textLayout;

        protected override void OnBoundsChanged()
        {
            base.OnBoundsChanged();
            // build a new layout ...
            BuildTextLayout();
        }

        /// <summary>
        /// When set, OnDraw fills the background with the error brush instead of the normal one.
        /// </summary>
        public bool MarkInvalid = false;
        /// <summary>
        /// Replaces the layout from the current text and flags, disposing the old one first to free
        /// its native resources. The rectangle starts at the left margin and spans the width minus
        /// both margins. The MiddleCenter alignment passed to the provider is then overridden by
        /// isCentered, isTopAligned and isMultiline.
        /// </summary>
        void BuildTextLayout()
        {
            // Normalizes a null text so layout, Substring and Length calls elsewhere always see a
            // string.
            if (this.text == null)
            {
                text = "";
            }
            if (this.textLayout != null)
            {
                this.textLayout.Dispose();
                this.textLayout = null;
            }
            float left = Bounds.Left + LeftMargin;
            float top = Bounds.Top;
            float marginWidth = Bounds.Width - LeftMargin - rightMargin;
            SharpDX.RectangleF layoutRect = new SharpDX.RectangleF(left, top, marginWidth, Bounds.Height);
            this.textLayout = InteractionContext.TextProvider.GetTextLayout(Text, ref layoutRect, Hud.Base.Layout.Alignment.MiddleCenter);
            this.textLayout.TextAlignment = this.isCentered ? TextAlignment.Center : TextAlignment.Leading;
            this.textLayout.ParagraphAlignment = this.isTopAligned ? ParagraphAlignment.Near : ParagraphAlignment.Center;
            this.textLayout.WordWrapping = this.isMultiline ? WordWrapping.Wrap : WordWrapping.NoWrap;
        }

        #region  Events...

        public event TextBoxValueChanged ValueChanged;
        public event EventHandler EndEdit;

        public event EventHandler OnTabNext;
        public event EventHandler OnTabPrevious;
        public event EventHandler<MouseWheelStateEventArgs> OnMouseWheel;

        #endregion
        #region  Properties ...

        public override bool CanFocus
        {
            get { return true; }
        }

        /// <summary>
        /// Asks the keyboard service rather than tracking focus locally.
        /// </summary>
        public bool HasFocus
        {
            get { return InteractionContext.Keyboard.IsFocused(this); }
        }

        public int LeftMargin
        {
            get { return leftMargin; }
        }

        #endregion
    
        /// <summary>
        /// Convenience overload: an unnamed box at 0,0 with no mask.
        /// </summary>
        public TextBox(string defaultvalue)
            : this("", 0, 0, defaultvalue,eTextMask.Any)
        {
        }

        /// <summary>
        /// Returns the selection anchor, not cursorend; after a Shift-extended selection the two
        /// differ.
        /// </summary>
        public int CursorPosition
        {
            get { return SelectionBegin; }
        }

        /// <summary>
        /// Exposes the live layout. It is disposed and replaced on every rebuild, so a kept
        /// reference goes stale after the next rebuild.
        /// </summary>
        public SharpDX.DirectWrite.TextLayout TextLayout
        {
            get { return textLayout; }
        }

        /// <summary>
        /// Sets the text field directly, so no layout is built and TextChanged is not raised here;
        /// OnDraw builds the layout if it is still missing. The stopwatch starts at once for the
        /// caret blink, and the box defaults to 120 by 20.
        /// </summary>
        public TextBox(string name, float x, float y, string defaultvalue, eTextMask mask)
        {
            undoStack = new Stack<TextState>();
            redoStack = new Stack<TextState>();
            stopWatch = Stopwatch.StartNew();

            Name = name;
            this.text = defaultvalue != null ? defaultvalue : "";
            // The starting text counts as committed, so an early Escape returns to it.
            originalText = this.text;

            this.mask = mask;
            isTopAligned = false;

            Bounds = new RectangleF(x, y, 120, 20);     
        }

        /// <summary>
        /// Handles typed characters only while focused and editable. With a non-Any mask letters
        /// are dropped, but digits and symbols such as '-' still pass; Decimal also refuses a
        /// second '.'. Control characters are inserted only in multiline mode, and only if they are
        /// whitespace, such as a carriage return.
        /// </summary>
        public override void KeyPress(KeyPressStateEventArgs args)
        {
            char c = args.KeyChar;
            if (InteractionContext.Keyboard.IsFocused(this) && !ReadOnly)
            {
                // Characters ...
                if (char.IsControl(c) == false)
                {
                    bool canProcess = true;
                    // Check mask if one is in place ...
                    if (char.IsLetter(c) && mask != eTextMask.Any)
                    {
                        canProcess = false;
                    }
                    // Decimal .
                    if (c == '.' && mask == eTextMask.Decimal)
                    {
                        canProcess = text.Contains(".") == false;
                    }
                    if (canProcess)
                        InsertChar(new string(c, 1));
                }
                else
                {
                    // Specific case ...
                    if (IsMultiline && char.IsWhiteSpace(c))
                    {
                        InsertChar(new string(c, 1));
                    }
                }
            }
        }

        /// <summary>
        ///  select all text ...
        /// </summary>
        public void SelectAll()
        {
            // Anchor at 0 and both the moving end and caret at the end, so the next typed
            // character replaces everything.
            SelectionBegin = 0;
            SelectionEnd = text.Length;
            cursorend = text.Length;
        }

        /// <summary>
        /// Indices are stored as given, without clamping; the blink clock restarts so the caret
        /// shows at once.
        /// </summary>
        public void SelectRange(int begin, int end)
        {
            SelectionBegin = begin;
            SelectionEnd = end;
            cursorend = end;
            stopWatch.Restart();
        }

        /// <summary>
        /// Stops drag selection, so later MouseMove and MouseUp calls ignore the mouse.
        /// </summary>
        public void CancelSelection()
        {
            selecting = false;
        }

        /// <summary>
        /// Saves text and selection before a change; any new snapshot discards the redo history.
        /// </summary>
        public void PushStateToUndo()
        {
            TextState state = new TextState(SelectionBegin, SelectionEnd, text);
            undoStack.Push(state);
            redoStack.Clear();
        }

        /// <summary>
        /// Saves the current state for Redo before restoring the popped one. Assigning Text raises
        /// TextChanged. SetCursor(false) then clamps cursorend to the restored text and collapses
        /// the selection onto it.
        /// </summary>
        public void Undo()
        {
            // Undo support ...
            if (undoStack.Count > 0)
            {
                if (!this.ReadOnly)
                {
                    TextState curState = new TextState(SelectionBegin, SelectionEnd, text);
                    TextState newState = undoStack.Pop();
                    Text = newState.Text;
                    SelectionBegin = newState.SelectionFrom;
                    SelectionEnd = newState.SelectionTo;
                    SetCursor(false);
                    redoStack.Push(curState);
                }
            }
        }

        /// <summary>
        /// Mirror of Undo. The current state goes back onto the undo stack without clearing redo,
        /// so repeated Ctrl+Y walks forward through the redo history.
        /// </summary>
        public void Redo()
        {
            // Redo support ...
            if (redoStack.Count > 0)
            {
                if (!this.ReadOnly)
                {
                    TextState curState = new TextState(SelectionBegin, SelectionEnd, text);
                    undoStack.Push(curState);

                    TextState newState = redoStack.Pop();
                    Text = newState.Text;
                    SelectionBegin = newState.SelectionFrom;
                    SelectionEnd = newState.SelectionTo;
                    SetCursor(false);
                }
            }
        }

        /// <summary>
        /// Returns true for any Tab, even when TabAsChar is set and no event is raised, so KeyDown
        /// stops processing the key.
        /// </summary>
        private bool HandleTab(KeyStateEventArgs args)
        {
            if (args.Key == InputKey.Tab)
            {
                if (TabAsChar == false)
                {
                    if (args.Shift)
                    {
                        if (OnTabPrevious != null)
                            OnTabPrevious(this, EventArgs.Empty);
                    }
                    else
                    {
                        if (OnTabNext != null)
                            OnTabNext(this, EventArgs.Empty);
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs only after customKeyHandler declines the key. Tab ends processing, Return commits
        /// and then falls through, and Escape always returns. The select-all, cut, copy and paste
        /// shortcuts return after handling, while undo/redo, Backspace and Delete fall through to
        /// the later checks.
        /// </summary>
        public override void KeyDown(KeyStateEventArgs args)
        {
            if (customKeyHandler(args))
            {
                return;
            }
            stopWatch.Restart();
            if (HandleTab(args))
                return;
            
            // Line changes ...
            if (args.Key == InputKey.Return)
            {
                // In multiline mode only Shift+Return commits; a plain Return is left to KeyPress,
                // which inserts whitespace control characters in multiline mode. On commit the
                // current text becomes the committed value, focus is released, and ValueChanged
                // then EndEdit fire.
                if (IsMultiline && args.Shift)
                {
                    this.originalText = this.Text;

                    InteractionContext.Keyboard.ReleaseFocus(true);
                    if (ValueChanged != null) ValueChanged(this, new ControlEventArgs<TextBox>(this));
                    if (EndEdit != null) EndEdit(this, EventArgs.Empty);
                }
                else if (!IsMultiline)
                {
                    this.originalText = this.Text;
                    // Both branches raise the same events; they differ only in whether keyboard
                    // focus is released.
                    if (KeepFocusOnEnter == false)
                    {
                        InteractionContext.Keyboard.ReleaseFocus(true);
                        if (ValueChanged != null) ValueChanged(this, new ControlEventArgs<TextBox>(this));
                        if (EndEdit != null) EndEdit(this, new EventArgs());
                    }
                    else
                    {
                        if (ValueChanged != null) ValueChanged(this, new ControlEventArgs<TextBox>(this));
                        if (EndEdit != null) EndEdit(this, new EventArgs());
                    }
                }
            }
            // Special return values ...
            if (args.Key == InputKey.Escape)
            {
                // Reverts to the last committed text. With EscapeToCancel off, Escape does nothing
                // but still stops further handling.
                if (EscapeToCancel == true)
                {
                    Text = this.originalText;
                    InteractionContext.Keyboard.ReleaseFocus(false);
                }
                return;
            }

            // Undo/Redo
            if (args.Control)
            {
                if (args.Key == InputKey.Z)
                {
                    Undo();
                }
                else if (args.Key == InputKey.Y)
                {
                    Redo();
                }
            }
            // Ctrl +A ...
            if (args.Control)
            {
                if (args.Key == InputKey.A)
                {
                    SelectAll();
                    return;
                }
            }

            // Cut ...
            if (args.Control)
            {
                if (args.Key == InputKey.X)
                {
                    if (!ReadOnly)
                    {
                        // Cut copies the selection to the clipboard and deletes it, which pushes
                        // an undo state; an empty selection does nothing.
                        string subText = GetSelectedText();
                        if (subText.Length > 0)
                        {
                            OSManager.Clipboard.SetText(subText);
                            DeleteSelection();
                        }
                    }
                    return;
                }
            }
            // Copy ...
            if (args.Control)
            {
                if (args.Key == InputKey.C)
                {
                    string subText = GetSelectedText();
                    if (subText.Length > 0)
                    {
                        OSManager.Clipboard.SetText(subText);
                    }
                    return;
                }
            }
            // Ctrl + V (Paste)
            if (args.Control)
            {
                if (args.Key == InputKey.V && !ReadOnly)
                {
                    try
                    {
                        // An Any-mask paste goes through InsertChar and replaces any selection.
                        // Numeric masks instead replace the whole text, only when the full
                        // clipboard string parses, and without an undo snapshot. Parse failures
                        // and clipboard errors are swallowed.
                        string s = OSManager.Clipboard.GetText();
                        if (mask == eTextMask.Any)
                        {
                            PushStateToUndo();
                            InsertChar(s);
                        }
                        else if (mask == eTextMask.Decimal)
                        {
                            try
                            {
                                // Double check validity ...
                                string value = OSManager.Clipboard.GetText();
                                float.Parse(value);
                                Text = value;
                                if (ValueChanged != null) ValueChanged(this, new ControlEventArgs<TextBox>(this));
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            try
                            {
                                string value = OSManager.Clipboard.GetText();
                                int.Parse(value);
                                Text = value;
                                if (ValueChanged != null) ValueChanged(this, new ControlEventArgs<TextBox>(this));
                            }
                            catch
                            {
                            }
                        }
                    }
                    catch
                    {                            
                    }
                    // Clamps the caret to the possibly shorter text and moves the selection end to
                    // it.
                    SetCursor(true);
                    return;
                }
            }

            // Editing ...
            if (args.Key == InputKey.Back )
            {
                if (!ReadOnly)
                {
                    // Backspace removes the selection if there is one, otherwise the character
                    // before the caret. For example, "abc" with the caret at 2 becomes "ac" with
                    // the caret at 1.
                    if (SelectionEnd != SelectionBegin)
                    {
                        DeleteSelection();
                    }
                    else if (cursorend > 0)
                    {
                        PushStateToUndo();
                        this.Text = text.Remove(cursorend - 1, 1);
                        cursorend = cursorend - 1;
                    }
                    SetCursor(false);
                }
            }
            if (args.Key == InputKey.Delete )
            {
                if (!ReadOnly)
                {
                    // Delete removes the character after the caret. The caret index stays, so it
                    // now sits before the next character.
                    if (SelectionEnd != SelectionBegin)
                    {
                       DeleteSelection();
                    }
                    else if (cursorend >= 0 && cursorend < text.Length)
                    {
                        PushStateToUndo();
                        this.Text = text.Remove(cursorend, 1);
                    }
                    SetCursor(false);
                }
            }
        }

        /// <summary>
        /// Delete selection text ...
        /// </summary>
        void DeleteSelection()
        {
            if (this.ReadOnly)
                return;

            // The ends are put in order before cutting. "hello" with Begin 4 and End 1 becomes 1
            // and 4, the slice leaves "ho", and the caret and both ends collapse to 1.
            PushStateToUndo();
            SwapSelection();
            string newValue = text.Substring(0, SelectionBegin) + text.Substring(SelectionEnd);
            Text = newValue;
            cursorend = SelectionBegin;
            SelectionEnd = SelectionBegin;
        }

        /// <summary>
        /// Puts the smaller index in SelectionBegin so Substring slices read left to right.
        /// </summary>
        private void SwapSelection()
        {
            if (SelectionBegin > SelectionEnd)
                Utilities.Swap(ref SelectionBegin, ref SelectionEnd);
        }

        /// <summary>
        /// Layout metrics truncated to whole pixels; 0 before a layout exists.
        /// </summary>
        public int TextHeight
        {
            get
            {
                if (this.textLayout != null)
                    return (int)this.textLayout.Metrics.Height;
                return 0;
            }
        }

        /// <summary>
        /// Includes trailing spaces, so typed spaces still count toward the overflow and scroll
        /// checks in OnDraw.
        /// </summary>
        public int TextWidth
        {
            get
            {
                if (this.textLayout != null)
                    return (int)this.textLayout.Metrics.WidthIncludingTrailingWhitespace;
                return 0;
            }
        }
        /// <summary>
        /// Vertical pixel scroll, subtracted when drawing and added when hit-testing; nothing in
        /// this class changes it.
        /// </summary>
        public int CurrentScrollY { get; set; }

        public int CurrentScrollX
        {
            get { return scrollX; }
            set
            {
                if (scrollX != value)
                {
                    scrollX = value;
                }
            }
        }

        /// <summary>
        /// Public entry to the same path as typing, honoring ReadOnly, tab and return expansion,
        /// and undo.
        /// </summary>
        public void Insert(string s)
        {
            InsertChar(s);
        }

        /// <summary>
        /// Insert caracter at the current position ...
        /// </summary>
        /// <param name="c"></param>
        private void InsertChar(string c)
        {
            if (this.ReadOnly)
                return;

            // Expansion applies only when the whole inserted string is a single tab or carriage
            // return, so longer strings containing tabs are inserted as they are.
            if (c == "\t" && TabAsSpaces)
                c = "    ";

            if (c == "\r" && IndentOnReturn)
            {
                string indent = GetCurrentLineIndent();
                c = c + indent;
            }

            stopWatch.Restart();
            PushStateToUndo();
            // A non-empty selection is replaced: "hello" selected from 1 to 4 with "XY" gives
            // "hXYo", and the caret and selection collapse to 3. Without a selection the string is
            // inserted at cursorend.
            if (SelectionBegin != SelectionEnd)
            {
                SwapSelection();
                string newValue = text.Substring(0, SelectionBegin) + c + text.Substring(SelectionEnd);
                Text = newValue;
                cursorend = SelectionBegin + c.Length;
                SelectionEnd = SelectionBegin + c.Length;
                SelectionBegin = SelectionEnd;
            }
            else
            {
                int charStart = cursorend;
                Text = text.Insert(charStart, c);
                cursorend += c.Length;
                SelectionBegin = cursorend;
                SelectionEnd = cursorend;
            }
        }


        private string GetCurrentLineIndent()
        {
            // Line breaks are \r\n, \n or \r. The source line is the number of breaks that end at or
            // before the caret, since wrapped layout lines can differ from source lines.
            int sourceLineIndex = 0;
            foreach (Match m in Regex.Matches(text, "\\r?\\n|\\r"))
                if (m.Index + m.Length <= cursorend) sourceLineIndex++;
            string currentLine = Regex.Split(text, "\\r?\\n|\\r")[sourceLineIndex];
            // The indent is the leading whitespace that TrimStart removes; an all-blank line
            // returns all of it.
            int indentEnd = currentLine.Length - currentLine.TrimStart().Length;
            return currentLine.Substring(0, indentEnd);
        }


        /// <summary>
        /// Returns the layout line and the offset within that line for the caret.
        /// </summary>
        public Tuple<int, int> GetCurrentLineIndex()
        {
            return this.GetLineIndex(this.cursorend);
        }
        /// <summary>
        /// Character position to line index.
        /// </summary>
        /// <param name="currentPosition"></param>
        /// <returns></returns>
        public Tuple<int, int> GetLineIndex(int currentPosition)
        {
            // Walks the layout lines, summing their lengths (newline characters included) until
            // the position falls inside one. With lengths 5 and 3, position 6 gives (1, 1);
            // position 8 lies past every line and falls to the end case, (1, 3).
            SharpDX.DirectWrite.LineMetrics[] metrix = this.textLayout.GetLineMetrics();
            int currentTotalhPosition = 0;
            int currentLineIndex = 0;
            int currentLineOffset = 0;
            bool hasPosition = false;
            for (int i = 0; i < metrix.Length; ++i)
            {
                var metrixItem = metrix[i];
                var next = currentTotalhPosition + metrixItem.Length;
                if (currentPosition < next)
                {
                    currentLineIndex = i;
                    currentLineOffset = currentPosition - currentTotalhPosition;
                    hasPosition = true;
                    break;
                }
                else
                {
                    currentTotalhPosition = next;
                }
            }

            if (!hasPosition)
            {
                var index = metrix.Length - 1;
                return new Tuple<int, int>(index, metrix[index].Length);
            }
            return new Tuple<int, int>(currentLineIndex, currentLineOffset);
        }

        /// <summary>
        /// Inverse of GetLineIndex: adds the lengths of the lines before Item1 to Item2. An Item1
        /// outside the layout yields 0.
        /// </summary>
        public int GetAbsolutePosition(Tuple<int, int> caretPosition)
        {
            var metrix = this.textLayout.GetLineMetrics();
            int currentTotalhPosition = 0;
            int currentPosition = 0;
            for (int i = 0; i < metrix.Length; ++i)
            {
                if (caretPosition.Item1 == i)
                {
                    currentPosition = currentTotalhPosition + caretPosition.Item2;
                }
                currentTotalhPosition += metrix[i].Length;
            }
            return currentPosition;
        }

        /// <summary>
        /// Moves the caret's line by offset, clamped to the first and last lines, and caps the
        /// column before the target line's newline characters. From column 7 into a target line of
        /// length 4 with a two-character break, the column becomes 2.
        /// </summary>
        int GetOffsetLinePosition(int offset)
        {
            var metrix = this.textLayout.GetLineMetrics();
            Tuple<int, int> id = GetCurrentLineIndex();
            var currentLineIndex = id.Item1;
            var currentLineOffset = id.Item2;

            currentLineIndex += offset;
            currentLineIndex = Math.Max(currentLineIndex, 0);
            currentLineIndex = Math.Min(currentLineIndex, metrix.Length - 1);
            var newLine = metrix[currentLineIndex];
            currentLineOffset = Math.Min(currentLineOffset, newLine.Length - newLine.NewlineLength);
            return GetAbsolutePosition(new Tuple<int, int>(currentLineIndex, currentLineOffset));
        }

        /// <summary>
        /// Plain Up/Down: the selection collapses onto the new caret.
        /// </summary>
        void MoveLine(int offset)
        {
            cursorend = GetOffsetLinePosition(offset);
            SetCursor(false);
        }



        /// <summary>
        /// Handles navigation before KeyDown, once customPreviewKeyHandler declines; Tab also
        /// raises the tab events here. Shift variants move cursorend and SelectionEnd while keeping
        /// the anchor, and plain moves collapse the selection through SetCursor(false). Up and Down
        /// do nothing unless the box is multiline.
        /// </summary>
        public override void PreviewKeyDown(KeyStateEventArgs args)
        {
            if (customPreviewKeyHandler(args))
            {
                return;
            }
            stopWatch.Restart();
            if (args.Key == InputKey.Tab && TabAsChar == false)
            {
                if (args.Shift)
                {
                    if (OnTabPrevious != null)
                        OnTabPrevious(this, EventArgs.Empty);
                }
                else
                {
                    if (OnTabNext != null)
                        OnTabNext(this, EventArgs.Empty);
                }
            }
            // up arrow ...
            if (args.Key == InputKey.Up)
            {
                if (!IsMultiline)
                {
                    return;
                }
                if (args.Shift)
                {
                    int newPosition = GetOffsetLinePosition(-1);
                    cursorend = newPosition;
                    SelectionEnd = newPosition;
                    SetCursor(true);
                }
                else
                {
                    MoveLine(-1);
                }
            }
            if (args.Key == InputKey.Down)
            {
                if (!IsMultiline)
                {
                    return;
                }
                if (args.Shift)
                {
                    int newPosition = GetOffsetLinePosition(1);
                    cursorend = newPosition;
                    SelectionEnd = newPosition;
                    SetCursor(true);
                }
                else
                {
                    MoveLine(+1);
                }
            }
            // Left key ...
            if (args.Key == InputKey.Left)
            {
                if (text.Length > 0)
                {
                    if (args.Shift)
                    {
                        cursorend = cursorend - 1;
                        SelectionEnd -= 1;
                        SetCursor(true);
                    }
                    else if (args.Control)
                    {
                        // Scans left from the character before the caret for the first switch
                        // between letter/digit and other characters. For "foo bar" with the caret
                        // at 7, curPos is clamped to 6 and the scan stops at the space at 3. The
                        // loop's decrement leaves nextPos at 2, so the caret lands at 4, the start
                        // of "bar".
                        bool foundSpace = false;
                        int nextPos = 0;
                        int curPos = cursorend;
                        if (curPos >= text.Length)
                            curPos = text.Length - 1;
                        if (curPos == 0)
                            return;
                        bool isLetter = char.IsLetterOrDigit(text[curPos - 1]);
                        for (nextPos = curPos - 1; nextPos > 0 && foundSpace == false; --nextPos)
                        {
                            var nextLetter = char.IsLetterOrDigit(text[nextPos]);
                            if (isLetter != nextLetter)
                            {
                                foundSpace = true;
                            }
                        }
                        if (foundSpace == false)
                        {
                            // No boundary found: jump to the start.
                            cursorend = 0;
                        }
                        else
                        {
                            cursorend = nextPos + 2;
                        }
                        SetCursor(false);
                    }
                    else
                    {
                        cursorend = cursorend - 1;
                        SetCursor(false);
                    }
                }
            }
            // Right key ...
            if (args.Key == InputKey.Right)
            {
                if (text.Length > 0)
                {
                    if (args.Shift)
                    {
                        cursorend = cursorend + 1;
                        SelectionEnd += 1;
                        SetCursor(true);
                    }
                    else if (args.Control)
                    {
                        // Scans right for the next letter/digit boundary. For "foo bar" with the
                        // caret at 0, curPos becomes 1 and the space at 3 stops the scan. The
                        // loop's increment leaves nextPos at 4, so the caret lands at 3, the end
                        // of "foo"; with no boundary it jumps to text.Length.
                        bool foundSpace = false;
                        int nextPos = 0;
                        int curPos = cursorend;
                        if (curPos == 0)
                            curPos = 1;
                        if (curPos >= text.Length)
                            return;
                        bool isLetter = char.IsLetterOrDigit(text[curPos]);
                        for (nextPos = curPos + 1; nextPos < text.Length && foundSpace == false; ++nextPos)
                        {
                            var nextLetter = char.IsLetterOrDigit(text[nextPos]);
                            if (isLetter != nextLetter)
                            {
                                foundSpace = true;
                            }
                        }

                        if (foundSpace == false)
                        {
                            cursorend = text.Length;
                        }
                        else
                        {
                            cursorend = nextPos - 1;
                        }
                        SetCursor(false);                        
                    }
                    else
                    {
                        cursorend = cursorend + 1;
                        SetCursor(false);
                    }
                }
            }
        }

        /// <summary>
        /// Requests keyboard focus through the interaction context.
        /// </summary>
        public void Focus()
        {
            InteractionContext.Keyboard.Focus(this, false);
        }

        // To allow selection ...
        private void SetCursor(bool endOnly)
        {
            // Clamps cursorend to 0..text.Length and moves SelectionEnd to it. With endOnly false
            // the anchor follows too, collapsing the selection; Shift movements pass true to
            // extend from the anchor.
            stopWatch.Restart();

            if (cursorend < 0 )
            {
                cursorend = 0;
            }
            if ( cursorend >= text.Length)
            {
                cursorend = text.Length;
            }

            if (endOnly == false)
            {
                SelectionBegin = cursorend;
            }
            SelectionEnd = cursorend;
        }

        /// <summary>
        /// True only for Return. The enum value cast to char is checked first, and letter or digit
        /// values return false.
        /// </summary>
        private bool CheckEnter(InputKey keycode)
        {
            char asChar = (char)keycode;
            if (char.IsLetterOrDigit(asChar) || char.IsNumber(asChar))
                return false;
            return (keycode == InputKey.Return);
        }

        /// <summary>
        /// Gaining focus selects the whole text.
        /// </summary>
        public override void OnFocus()
        {
            base.OnFocus();
            SelectAll();
        }

        /// <summary>
        /// Raises EndEdit without ValueChanged and without touching originalText.
        /// </summary>
        public override void OnLostFocus()
        {
            if (this.ValidateOnExit)
            {
                if (EndEdit != null) 
                    EndEdit(this, EventArgs.Empty);
            }
        }
        #region  Mouse side ...

        /// <summary>
        /// Mouse location from the cursor, the cursor has its location warpped
        /// to allow scrolling, translate that into a useful position ...
        /// </summary>
        /// <param name="cursorX"></param>
        /// <returns></returns>
        private float CursorLocationForHitTest(float cursorX)
        {
            // ignore the left margin ...
            return cursorX - LeftMargin + CurrentScrollX;
        }

        /// <summary>
        /// A left press focuses the box, starts drag selection, captures the mouse and hit-tests
        /// the point to set a collapsed selection. A trailing-edge hit adds one, so clicking the
        /// right half of a character puts the caret after it. Other buttons change nothing here.
        /// </summary>
        public override void MouseDown(MouseStateEventArgs args)
        {
            // With EnterOnClick, the first left click on an unfocused box focuses it, selects
            // everything and records the committed text, without placing the caret.
            if (EnterOnClick && !InteractionContext.Keyboard.IsFocused(this))
            {
                if (args.LeftButton)
                {
                    InteractionContext.Keyboard.Focus(this, false);
                    SelectAll();
                    this.originalText = this.Text;
                }
                return;
            }
            if (args.LeftButton)
            {
                InteractionContext.Keyboard.Focus(this, false);
                startMouse = args.Position;
                selecting = true;
                rootOffset = args.RootPosition - args.Position;
                InteractionContext.Mouse.AcquireCapture(this);

                if (textLayout != null)
                {
                    RawBool hitTrailingPosition;
                    RawBool hitInsideText;
                    SharpDX.DirectWrite.HitTestMetrics htm = textLayout.HitTestPoint(
                        CursorLocationForHitTest(args.X),
                        args.Y + CurrentScrollY,
                        out hitTrailingPosition,
                        out hitInsideText);

                    SelectionBegin = htm.TextPosition + (hitTrailingPosition == true ? 1 : 0);
                    SelectionEnd = SelectionBegin;
                }
            }
        }

        /// <summary>
        /// Final hit test of a drag: the end point sets SelectionEnd and the caret while the anchor
        /// from MouseDown stays, then capture is released. selecting is cleared even when no drag
        /// was active.
        /// </summary>
        public override void MouseUp(MouseStateEventArgs mouseState)
        {
            if (selecting)
            {
                Vector2 pos = mouseState.Position;
                if (InteractionContext.Mouse.IsCaptured(this))
                {
                    pos -= rootOffset;
                }

                endMouse = pos;
                if (textLayout != null)
                {
                    RawBool hitTrailingPosition, hitInsideText;
                    SharpDX.DirectWrite.HitTestMetrics htm = textLayout.HitTestPoint(
                        CursorLocationForHitTest(pos.X),
                        pos.Y + CurrentScrollY,
                        out hitTrailingPosition,
                        out hitInsideText);

                    SelectionEnd = htm.TextPosition + (hitTrailingPosition == true ? 1 : 0);
                    this.cursorend = this.SelectionEnd;
                    SetCursor(true);
                }
                InteractionContext.Mouse.ReleaseCapture();
            }
            selecting = false;
        }

        /// <summary>
        /// Runs the same hit test as MouseUp on every move while dragging, so the highlighted range
        /// follows the pointer.
        /// </summary>
        public override void MouseMove(MouseStateEventArgs mouseState)
        {
            if (selecting)
            {
                Vector2 pos = mouseState.Position;
                if (InteractionContext.Mouse.IsCaptured(this))
                {
                    pos -= rootOffset;
                }
                endMouse = pos;
                if (textLayout != null)
                {
                    RawBool hitTrailingPosition;
                    RawBool hitInsideText;
                    var htm = textLayout.HitTestPoint(
                        CursorLocationForHitTest(pos.X),
                        pos.Y + CurrentScrollY,
                        out hitTrailingPosition,
                        out hitInsideText);

                    SelectionEnd = htm.TextPosition + (hitTrailingPosition == true ? 1 : 0);
                    this.cursorend = this.SelectionEnd;
                    this.SetCursor(true);
                }
            }
        }

        /// <summary>
        /// Forwards the wheel to listeners; this control does not scroll itself.
        /// </summary>
        public override void MouseWheel(MouseWheelStateEventArgs args)
        {
            base.MouseWheel(args);
            if (this.OnMouseWheel != null)
                this.OnMouseWheel(this, args);
        }

        /// <summary>
        /// Acts only when doubleClickToEnter is false and the click count is two. It moves
        /// cursorend to the end, requests focus and records the committed text.
        /// </summary>
        public override void MouseClick(MouseStateEventArgs args)
        {
            if (!doubleClickToEnter && args.ClickCount == 2)
            {
                this.cursorend = this.text.Length;
                this.Focus();
                this.originalText = this.text;
                return;
            }
        }
        #endregion

        public bool ShowBackGround = true;

        /// <summary>
        /// The caret's bottom in drawing coordinates minus the box height, floored at 0; updated in
        /// OnDraw while focused.
        /// </summary>
        public int caretY = 0;

        /// <summary>
        /// Draws the background and border, then the selection highlight, the text and the blinking
        /// caret, and finally adjusts the horizontal scroll. The renderer must be a
        /// FlareD2DRenderer, because clipping and inverted-text drawing go through it.
        /// </summary>
        protected override void OnDraw(IFlareUIRenderer renderer)
        {
            // Begins with a resize stop-gap ...
            text = text != null ? text : "";
            // Text can be replaced with a shorter string without moving the caret, so the caret is
            // clamped before Substring and the hit tests use it.
            cursorend = Math.Min(text.Length, cursorend);
            if (this.text == null)
            {
                text = "";
            }
            FlareD2DRenderer d2dRenderer = (FlareD2DRenderer)renderer;

            // Background ...
            var myBounds = Bounds;
            eCustomBrush bgbrush = eCustomBrush.WidgetBackground;
            if (this.ShowBackGround)
            {
                if (MarkInvalid)
                {
                    bgbrush = eCustomBrush.WidgetError;
                }
                renderer.FillRectangle(myBounds, bgbrush);
            }
            if (this.DrawBorder)
            {
                renderer.DrawRectangle(myBounds, eCustomBrush.WidgetBorder);
            }

            // The constructor builds no layout, so the first draw creates it.
            if (textLayout == null)
            {
                BuildTextLayout();
            }            

            // Selection and Cursor ...
            Action drawCursor = delegate
            {
            };

            // Clips only while the text overflows; the same test guards the pop below, which keeps
            // push and pop paired.
            if (this.DoClipRectangle == true && (this.TextWidth > Bounds.Width - LeftMargin))
            {
                d2dRenderer.PushClipRectangle(myBounds);
            }
            TextRange? invertRange = null;
            if (InteractionContext.Keyboard.IsFocused(this))
            {
                if (SelectionBegin != SelectionEnd)
                {
                    int start = SelectionBegin <= SelectionEnd ? SelectionBegin : SelectionEnd;
                    int length = (SelectionBegin > SelectionEnd ? SelectionBegin : SelectionEnd) - start;

                    // HitTestTextRange returns one rectangle per line the range covers, in layout
                    // coordinates, so each is shifted by the box origin, the left margin and the
                    // scroll.
                    HitTestMetrics[] hitList = textLayout.HitTestTextRange(start, length, 0, 0);
                    int x = 0;
                    while (x < hitList.Length)
                    {
                        HitTestMetrics htm = hitList[x];
                        float updatedX = htm.Left + myBounds.Left - CurrentScrollX;
                        float updatedY = htm.Top + myBounds.Top - CurrentScrollY;
                         

                        renderer.FillRectangle(new RectangleF(updatedX + LeftMargin, updatedY, htm.Width , htm.Height), eCustomBrush.WidgetSelectionBackGround);
                        ++x;
                    }
                    if (this.InvertSelection)
                        invertRange = new TextRange(start, length);
                }
            }

            // Perform the text rendering ...
            if (invertRange != null)
            {
                d2dRenderer.DrawTextLayoutWithEffect(
                    new Vector2(
                        myBounds.Left + LeftMargin - CurrentScrollX,
                        myBounds.Top - CurrentScrollY),
                    textLayout,
                    eCustomBrush.WidgetText,
                    eCustomBrush.WidgetInvertedText,
                    invertRange.Value);
            }
            else
            {
                renderer.DrawTextLayout(
                    new Vector2(
                        myBounds.Left + LeftMargin - CurrentScrollX,
                        myBounds.Top - CurrentScrollY),
                    textLayout,
                    eCustomBrush.WidgetText);
            }
            if (this.DoClipRectangle == true && (this.TextWidth > Bounds.Width - LeftMargin))
            {
                d2dRenderer.PopClipRectangle();
            }

            drawCursor();

            // Selection bars, cursor and scrolling ...
            if (InteractionContext.Keyboard.IsFocused(this))
            {
                string curText = "";
                if (text.Length > 0)
                {
                    curText = text.Substring(0, cursorend);
                    renderer.MeasureText(curText, Hud.Base.Layout.Alignment.MiddleLeft);
                }
                float m;
                float t;
                var measurex = textLayout.HitTestTextPosition(cursorend, false, out m, out t);


                var renderX = measurex.Left + myBounds.Left + LeftMargin;
                var renderY = measurex.Top + myBounds.Top;
                renderY -= CurrentScrollY;
                renderX -= CurrentScrollX;

                // Blink: counts whole half-seconds since the last restart and draws on even
                // counts. At 0.3 s the count is 0 and the caret draws; at 0.7 s it is 1 and the
                // caret is hidden.
                if ((int)(stopWatch.Elapsed.TotalSeconds * 2) % 2 == 0)
                {
                    renderer.DrawLine(renderX, renderY, renderX, renderY + measurex.Height, eCustomBrush.WidgetText, 2f);
                }
                caretY = (int)(renderY + measurex.Height - Bounds.Height);
                if (caretY < 0)
                    caretY = 0;

                // When the text overflows and the scrolled caret x leaves 0..Width, the scroll is
                // reset so the caret sits at the right edge. Example: caret layout x 300, margin 4
                // and width 120 give an unscrolled x of 304 and a scroll of 184; a negative result
                // is floored to 0.
                if (this.TextWidth > Bounds.Width - LeftMargin)
                {
                    renderX = renderX - (Bounds.Left);
                    if (renderX >= myBounds.Width || renderX <= 0)
                    {
                        
                        renderX = measurex.Left + myBounds.Left + LeftMargin - (Bounds.Left);
                        CurrentScrollX = ((int)renderX) - (int)myBounds.Width;
                        CurrentScrollX = Math.Max(0, CurrentScrollX);
                    }
                }
                else
                {
                    // Text that fits never scrolls.
                    this.CurrentScrollX = 0;
                }
            }
            
        }
    }
}
