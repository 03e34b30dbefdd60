/*
 * Implements a searchable drop-down for choosing one entry from a list of key/display-text pairs,
 * which it reads fresh from ChoicesSelector on each use. A mouse press or ShowAll opens the
 * control. Typing edits a search string at a caret, and each edit rebuilds the candidate list
 * through UpdateSelection. The arrow keys move the highlighted candidate or the caret, Return
 * commits the highlighted key and raises ValueChanged, and Escape closes. OnDraw draws the field
 * and caret, then queues DrawOverlay so the candidate rows are painted just below the control,
 * each with the matched span underlined.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Core;
using SeldaVik.Core.Input;
using SeldaVik.Hud.Base.Layout;
using SeldaVik.UIKit;
using SharpDX;
using SharpDX.DirectWrite;

namespace SeldaVik.UIKit {

    [System.Runtime.InteropServices.ComVisible(false)]
    public class KeyedTextChoice : SingleControlBase {

        /// <summary>
        /// Rows shown in the overlay, each holding the choice key, its display text and the span of
        /// that text to underline.
        /// </summary>
        private List<SearchResult> candidates = new List<SearchResult>();

        /// <summary>
        /// Display texts of the prefix matches, which UpdateSelection uses to skip those texts in
        /// its substring pass.
        /// </summary>
        private List<string> res = new List<string>();

        /// <summary>
        /// Horizontal inset in pixels for the text and caret inside Bounds.
        /// </summary>
        private int leftspacing = 4;

        private string selectedKey;

        private string selectedValue;

        /// <summary>
        /// Index into candidates of the highlighted row, and after a commit, the index of the
        /// committed key in the choice array.
        /// </summary>
        private int choiceIndex;

        /// <summary>
        /// True while the control is open for searching. KeyPress, KeyDown, PreviewKeyDown and the
        /// overlay all act only while it is set.
        /// </summary>
        private bool hover;

        /// <summary>
        /// Caret position within currentSearch. SetCursor keeps it between 0 and
        /// currentSearch.Length.
        /// </summary>
        private int cursorend;

        private string currentSearch;

        /// <summary>
        /// Screen point just below the control's bottom-left corner, set in OnDraw and used by
        /// DrawOverlay.
        /// </summary>
        private Vector2 origin = Vector2.Zero;

        private Func<Tuple<string, string>[]> selectorFunc;

        public override bool CanFocus {
            get {
                return true;
            }
        }

        public string SelectedKey {
            get {
                return selectedKey;
            }
            // Looks the key up in the current choices. If no choice matches, the key, value and
            // index are left unchanged. The loop does not stop at the first match, so with
            // duplicate keys the last one wins.
            set {
                var c = selectorFunc();
                for (int i = 0; i < c.Length; i++) {
                    if (c[i].Item1 == value) {
                        choiceIndex = i;
                        this.selectedKey = value;
                        this.selectedValue = c[i].Item2;
                    }
                }
            }
        }

        public bool DrawBorders = true;

        public event KeyedTextChoiceEventHandler ValueChanged;

        public Func<Tuple<string, string>[]> ChoicesSelector {
            get {
                return selectorFunc;
            }
            // A null selector is replaced with one that returns an empty array, so later calls can
            // invoke selectorFunc without a null check.
            set {
                if (value != null)
                    this.selectorFunc = value;
                else
                    this.selectorFunc = (() => new Tuple<string, string>[0]);
            }
        }

        public KeyedTextChoice(string name, Vector2 origin, string defaultvalue) {
            this.Name = name;
            this.Bounds = new RectangleF(origin.X, origin.Y, 120f, 20f);
        }

        public override void OnLostFocus() {
            hover = false;
        }

        public override void KeyPress(KeyPressStateEventArgs args) {
            if (!hover)
                return; // can press only if hover
            char c = args.KeyChar;
            if (!char.IsControl(c)) {
                InsertChar(c.ToString());
                UpdateSelection();
                SetCursor();
            }
        }

        public override void KeyDown(KeyStateEventArgs args) {
            if (!hover)
                return; // can press only if hover

            // Commits through the SelectedKey setter, which looks the key up again in the full
            // choice list and so sets choiceIndex to its position there.
            if (hover && args.Key == InputKey.Return && candidates.Count > 0) {
                SelectedKey = candidates[choiceIndex].key;
                if (ValueChanged != null)
                    ValueChanged(this, new ControlEventArgs<KeyedTextChoice>(this));
                hover = false;
                return;
            }
            if (args.Key == InputKey.Back) {
                // Ctrl+Backspace clears the whole search. Plain Backspace removes the character
                // left of the caret and moves the caret back one.
                if (args.Control) {
                    currentSearch = "";
                    cursorend = 0;
                    UpdateSelection();
                } else if (cursorend > 0) {
                    currentSearch = currentSearch.Remove(cursorend - 1, 1);
                    cursorend--;
                    UpdateSelection();
                }
            } else if (args.Key == InputKey.Delete && cursorend < currentSearch.Length) {
                currentSearch = currentSearch.Remove(cursorend, 1);
                UpdateSelection();
            }
            SetCursor();
        }

        /// <summary>
        /// Opens the control and fills candidates with every choice. Each range is empty, so
        /// nothing is underlined.
        /// </summary>
        public void ShowAll() {
            InteractionContext.Keyboard.Focus(this);
            currentSearch = selectedValue;
            SetCursor();
            hover = true;
            var e = selectorFunc();
            candidates.Clear();
            for (int i = 0; i < e.Length; i++) {
                SearchResult item = new SearchResult {
                    key = e[i].Item1,
                    candidate = e[i].Item2,
                    range = new TextRange(0, 0)
                };
                candidates.Add(item);
                res.Add(item.candidate);
            }
        }

        /// <summary>
        /// Rebuilds candidates in two case-insensitive passes. Prefix matches come first, then the
        /// remaining choices whose text contains the search. For example, the search "an" over
        /// "Banana" and "Angle" gives Angle with range (0,2), then Banana with range (1,2). The
        /// highlight resets to the first row.
        /// </summary>
        private void UpdateSelection() {
            candidates.Clear();
            res.Clear();

            var choices = selectorFunc();
            for (int i = 0; i < choices.Length; i++) {
                if (choices[i].Item2.ToLower().StartsWith(currentSearch.ToLower())) {
                    SearchResult item = new SearchResult() {
                        key = choices[i].Item1,
                        candidate = choices[i].Item2,
                        range = new TextRange(0, currentSearch.Length)
                    };
                    candidates.Add(item);
                    res.Add(item.candidate);
                }
            }
            for (int i = 0; i < choices.Length; i++) {
                if (choices[i].Item2.ToLower().Contains(currentSearch.ToLower())) {
                    // Skips choices whose text already came from the prefix pass, so no text is
                    // listed twice.
                    if (!res.Contains(choices[i].Item2)) {
                        int index = choices[i].Item2.ToLower().IndexOf(currentSearch.ToLower());
                        SearchResult item = new SearchResult() {
                            key = choices[i].Item1,
                            candidate = choices[i].Item2,
                            range = new TextRange(index, currentSearch.Length)
                        };
                        candidates.Add(item);
                    }
                }
            }

            choiceIndex = 0;
        }

        public override void PreviewKeyDown(KeyStateEventArgs args) {
            if (hover) {
                if (args.Key == InputKey.Escape) {
                    hover = false;
                }

                // Up and Down wrap around. With three candidates, Up from row 0 goes to row 2, and
                // Down from row 2 goes to row 0.
                if (args.Key == InputKey.Up) {
                    choiceIndex--;
                    if (choiceIndex < 0) {
                        choiceIndex = candidates.Count - 1;
                    }
                }

                if (args.Key == InputKey.Down) {
                    choiceIndex++;
                    if (choiceIndex > candidates.Count - 1) {
                        choiceIndex = 0;
                    }
                }

                // Left and Right can step outside the text. The SetCursor call below clamps the
                // caret back.
                if (args.Key == InputKey.Left) {
                    cursorend -= 1;
                }

                if (args.Key == InputKey.Right) {
                    cursorend += 1;
                }

                SetCursor();
            }
        }

        /// <summary>
        /// Opens with the current value as the search text and the caret at its end, then filters
        /// the list by that text.
        /// </summary>
        public override void MouseDown(MouseStateEventArgs args) {
            if (!hover) {
                hover = true;
                InteractionContext.Keyboard.Focus(this);
                currentSearch = selectedValue;
                cursorend = currentSearch.Length;
                SetCursor();
                UpdateSelection();
            }
        }

        private void InsertChar(string c) {
            currentSearch = currentSearch.Insert(cursorend, c);
            cursorend++;
        }

        /// <summary>
        /// Clamps the caret to the range 0 to currentSearch.Length.
        /// </summary>
        private void SetCursor() {
            if (cursorend < 0) {
                cursorend = 0;
            }
            if (cursorend >= currentSearch.Length) {
                cursorend = currentSearch.Length;
            }
        }

        protected override void OnDraw(IFlareUIRenderer renderer) {
            // The overlay is drawn later at this absolute position, so it is captured here while
            // the renderer's origin is known.
            this.origin = renderer.Origin + Bounds.BottomLeft;
            if (selectedValue == null) {
                selectedValue = "";
            }
            if (hover) {
                renderer.FillRectangle(Bounds, eCustomBrush.WidgetFocusedBackGround);
            } else {
                renderer.FillRectangle(Bounds, eCustomBrush.WidgetBackground);
            }
            if (DrawBorders)
                renderer.DrawRectangle(Bounds, eCustomBrush.WidgetBorder);

            float left2 = Bounds.Left + leftspacing;
            float top2 = Bounds.Top;
            var scope = Bounds;
            RectangleF rectangle = new RectangleF(left2, top2, scope.Width, Bounds.Height);

            // While open with no candidates, drawing stops after the background and border.
            if (hover) {
                if (candidates.Count == 0) {
                    return;
                }
                renderer.AttachOverlayTask(re => DrawOverlay(re));
            }

            if (hover) {
                var border = Bounds;
                DrawShapeOptions ds = DrawShapeOptions.Default;
                renderer.DrawRectangle(ref border, ref ds);
                renderer.DrawText(currentSearch.ToString(), rectangle, Alignment.MiddleLeft, Color4.Black);

                // The caret is placed after the measured width of the text left of it, offset by
                // leftspacing, and drawn as a bar 1 pixel wide and 12 pixels high.
                var e = renderer.MeasureText(currentSearch.Substring(0, cursorend), Alignment.MiddleCenter);
                RectangleF rectangle2 = new RectangleF((int)Bounds.Left + (int)e.X + leftspacing, (int)Bounds.Top + 4, 1f, 12f);

                renderer.FillRectangle(rectangle2, eCustomBrush.WidgetText);
            } else {
                renderer.DrawText(selectedValue.ToString(), rectangle, Alignment.MiddleLeft, Color4.Black);
            }
        }

        class SearchResult {
            public string key;
            public string candidate;
            public TextRange range;
        }

        /// <summary>
        /// Draws the candidates as stacked rows 20 pixels high, as wide as the control, starting at
        /// origin. The highlighted row is orange and the others light grey. The renderer's position
        /// and back brush are restored at the end.
        /// </summary>
        private void DrawOverlay(IFlareUIRenderer renderer) {
            renderer.Move(origin.X, origin.Y, true);

            renderer.SetBackBrushAlpha(0.75f);
            var scope = Bounds;
            scope.X = 0;
            scope.Y = 0;

            Color4 selected = (Color4)Color.Orange;
            selected.Alpha = 0.9f;
            Color4 notselected = new Color4(0.8f, 0.8f, 0.8f, 0.9f);
            float maxwidth = scope.Width;
            for (int i = 0; i < candidates.Count; i++) {
                Vector2 t = renderer.MeasureText(candidates[i].candidate, Alignment.MiddleLeft);
                if (t.X > maxwidth)
                    t.X = maxwidth;
            }
            scope.Right = scope.Left + maxwidth;
            for (int i = 0; i < candidates.Count; i++) {

                if (i != choiceIndex)
                    renderer.FillRectangle(scope, notselected);
                else
                    renderer.FillRectangle(scope, selected);

                renderer.DrawTextUnderLine(candidates[i].candidate, scope, candidates[i].range, eCustomBrush.WidgetText);
                DrawShapeOptions ds = DrawShapeOptions.Default;
                renderer.DrawRectangle(ref scope, ref ds);

                scope.Top += 20;
                scope.Bottom += 20;
            }

            renderer.Restore();
            renderer.RestoreBackBrush();
        }

    }
}
