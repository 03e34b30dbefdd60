/*
 * Keeps a scrolling window of at most maxDisplayElements rows over a read-only list. It tracks the
 * first visible index and a selected index, and holds the formatted strings of the visible rows in
 * dataRange. Every change to the window or the data calls UpdateDataRange, so DisplayData always
 * matches the current scroll position.
 */
using System;
using System.Collections.Generic;
using SharpDX;

namespace SeldaVik.UIKit {

    [System.Runtime.InteropServices.ComVisible(false)]
    public class ResultList<TElement> {

        public int MaxDisplayElements {
            get {
                return maxDisplayElements;
            }
        }

        /// <summary>
        /// Number of rows in use. For example, with 2 items and 5 rows this is 2.
        /// </summary>
        public int ElementCount {
            get {
                return Math.Min(maxDisplayElements, data.Count);
            }
        }

        /// <summary>
        /// Stores the value as is. The visible window is not moved to show it.
        /// </summary>
        public int SelectedIndex {
            get {
                return selectedIndex;
            }
            set {
                if (selectedIndex != value) {
                    selectedIndex = value;
                }
            }
        }


        /// <summary>
        /// Position of the selection within the visible window. It is negative or at least
        /// MaxDisplayElements when the selection is scrolled out of view.
        /// </summary>
        public int SelectedRangeIndex {
            get {
                return selectedIndex - scrollIndex;
            }
        }

        public int ScrollIndex {
            get {
                return scrollIndex;
            }
        }

        public TElement SelectedItem {
            get {
                if (data.Count == 0) {
                    throw new InvalidOperationException("Data list is empty");
                }
                return this.data[selectedIndex];
            }
        }

        public IReadOnlyList<string> DisplayData {
            get {
                return dataRange;
            }
        }

        public IReadOnlyList<TElement> Data {
            get {
                return data;
            }
            set {
                if (value == null) {
                    throw new ArgumentNullException("Data");
                }
                // Only a different list reference resets the selection and scroll position to the
                // top.
                if (this.data != value) {
                    this.data = value;
                    this.selectedIndex = 0;
                    this.scrollIndex = 0;
                    UpdateDataRange();
                }
            }
        }

        /// <summary>
        /// Moves the window by at most one row in the sign's direction. It is clamped to the range
        /// 0 to Count minus MaxDisplayElements. For example, 10 items with 4 rows allow scroll
        /// values from 0 to 6.
        /// </summary>
        public void Scroll(int direction) {
            int d = Math.Sign(direction);
            scrollIndex += d;
            scrollIndex = MathUtil.Clamp(scrollIndex, 0, Math.Max(0, data.Count - maxDisplayElements));

            UpdateDataRange();
        }

        /// <summary>
        /// Turns a visible row number into a data index. For example, row 2 with a scroll of 3
        /// selects index 5, capped at the last item.
        /// </summary>
        public void SelectInRange(int index) {
            if (index < 0 || index >= maxDisplayElements) {
                throw new ArgumentOutOfRangeException("index", "must be between 0 and maxRange");
            }
            var realIndex = scrollIndex + index;
            selectedIndex = MathUtil.Clamp(realIndex, 0, data.Count - 1);
        }

        /// <summary>
        /// Scrolls when the selection leaves the bottom of the window. With 4 rows, scroll 0 and
        /// selection 3, moving next gives selection 4, and 4 - 0 &gt;= 4 scrolls to 1.
        /// </summary>
        public void SelectNext() {
            if (selectedIndex < data.Count - 1) {
                selectedIndex++;
            }
            if (selectedIndex - scrollIndex >= maxDisplayElements) {
                Scroll(+1);
            }
        }

        /// <summary>
        /// Scrolls up one row when the selection moves above the first visible row.
        /// </summary>
        public void SelectPrevious() {
            if (selectedIndex > 0) {
                selectedIndex--;
            }
            if (selectedIndex < scrollIndex) {
                Scroll(-1);
            }
        }

        public ResultList(int maxDisplayElements, Func<TElement, string> formatter) {
            if (maxDisplayElements < 1) {
                throw new ArgumentOutOfRangeException("maxDisplayElements", "Must be greater or equal than 1");
            }
            if (formatter == null) {
                throw new ArgumentNullException("formatter");
            }
            this.data = new TElement[0];
            this.maxDisplayElements = maxDisplayElements;
            this.formatter = formatter;
            this.dataRange = new string[this.maxDisplayElements];
            this.scrollIndex = 0;
        }

        /// <summary>
        /// Empty strings fill the rows past the end of the data, so every display slot is always
        /// set.
        /// </summary>
        private void UpdateDataRange() {
            for (int i = 0; i < this.MaxDisplayElements; i++) {
                int realIndex = scrollIndex + i;
                if (realIndex < data.Count) {
                    dataRange[i] = formatter(data[realIndex]);
                } else {
                    dataRange[i] = "";
                }
            }
        }

        private readonly int maxDisplayElements;

        private readonly Func<TElement, string> formatter;

        private IReadOnlyList<TElement> data;

        private string[] dataRange;

        private int scrollIndex;

        private int selectedIndex;
    }
}
