using System;
using System.Collections.Generic;
using SeldaVik.Core.Commands;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime
{
    /// <summary>
    /// Selection exposes the live list rather than a snapshot, so a reader holding it sees every
    /// later selection.
    /// </summary>
    [ComVisible(false)]
    public class RawSelection
    {
        #region properties

        private UndoRedoStack undoStackSource;

        /// <summary>
        /// The objects that are currently selected
        /// </summary>
        public IReadOnlyList<object> Selection => selection;

        /// <summary>
        /// The undostack in which this selection occured.
        /// </summary>
        public UndoRedoStack UndoStackSource => undoStackSource;

        #endregion

        #region public methods

        /// <summary>
        /// Changes the current selection to be the following object
        /// </summary>
        /// <param name="objects"></param>
        public void Select(UndoRedoStack undoStackSource, IReadOnlyList<object> objects)
        {
            // A missing stack is replaced by a fresh one, so UndoStackSource is never null after a
            // Select.
            if (undoStackSource == null) undoStackSource = new UndoRedoStack();
            //Select or not, a selection occured
            this.undoStackSource = undoStackSource;
            selection.Clear();
            selection.AddRange(objects);
            // Raised only after the list holds the new objects. If objects is null, AddRange
            // throws after the list has already been cleared.
            if (this.SelectionChanged != null)
            {
                SelectionChanged(this, EventArgs.Empty);
            }
        }

        #endregion

        #region private

        private List<object> selection = new List<object>();

        #endregion

        public event EventHandler SelectionChanged;
    }
}
