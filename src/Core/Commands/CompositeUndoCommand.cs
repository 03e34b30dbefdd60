/*
 * Runs several undo commands as one, executing them in list order and undoing them in reverse.
 * Later commands are rolled back first, so each undo sees the state its own execute left.
 */
namespace SeldaVik.Core.Commands {
  using System;
  using System.Collections.Generic;
  using System.Runtime.InteropServices;
  [ComVisible(false)]
  public class CompositeUndoCommand : IUndoCommand {
    private readonly IReadOnlyList<IUndoCommand> innerCommands;
    public CompositeUndoCommand(params IUndoCommand[] innerCommands) {
      if(innerCommands == null) {
        throw new ArgumentNullException(nameof(innerCommands));
      }
      // The params array is kept as passed, not copied, so later writes to it change the commands.
      this.innerCommands = innerCommands;
    }
    public bool CanExecute {
      get {
        // An empty composite reports that it cannot execute, so UndoRedoStack skips it.
        if(this.innerCommands.Count == 0) {
          return false;
        }
        for(int i = 0; i < this.innerCommands.Count; ++i) {
          if(!this.innerCommands[i].CanExecute) {
            return false;
          }
        }
        return true;
      }
    }
    public void Execute() {
      for(int i = 0; i < this.innerCommands.Count; ++i) {
        this.innerCommands[i].Execute();
      }
    }
    public void Undo() {
      for(int i = this.innerCommands.Count - 1; i >= 0; --i) {
        this.innerCommands[i].Undo();
      }
    }
  }
}
