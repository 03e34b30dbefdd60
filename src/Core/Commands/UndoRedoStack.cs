/*
 * Records executed undoable commands so they can be undone and redone, the most recent first.
 * Plain commands run without being recorded and leave the redo history alone.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
namespace SeldaVik.Core.Commands {
  [ComVisible(false)]
  public class UndoRedoStack {
    public void ExecuteCommand(ICommand command) {
      this.ProcessCommand(command, true);
    }
    public int UndoStackSize { get { return this.undostack.Count; } }
    public int RedoStackSize { get { return this.redostack.Count; } }
    /// <summary>
    /// Returns a copy of the undo stack, with the most recent command first.
    /// </summary>
    public IReadOnlyList<IUndoCommand> LastCommands { get { return this.undostack.ToList(); } }
    public void Undo() {
      if(this.undostack.Count > 0) {
        var undo = this.undostack.Pop();
        undo.Undo();
        this.redostack.Push(undo);
      }
    }
    public void Redo() {
      if(this.redostack.Count > 0) {
        // Redo goes through the same path as a new command but keeps the rest of the redo stack. A
        // redone command whose CanExecute is false is popped and not put back.
        var redo = this.redostack.Pop();
        this.ProcessCommand(redo, false);
      }
    }
    private void ProcessCommand(ICommand command, bool flushRedo) {
      if(command.CanExecute) {
        var undoCommand = command as IUndoCommand;
        if(undoCommand != null) {
          try {
            undoCommand.Execute();
            // The redo stack is cleared only after Execute returns, so a command that throws is
            // neither recorded nor clears the redo history.
            if(flushRedo) {
              this.redostack.Clear();
            }
            this.undostack.Push(undoCommand);
          } catch {
            throw;
          }
        } else {
          command.Execute();
        }
      }
    }
    private Stack<IUndoCommand> undostack = new Stack<IUndoCommand>();
    private Stack<ICommand> redostack = new Stack<ICommand>();
  }
}
