/*
 * Pairs an execute action with an undo action to make an undo command that always reports it can
 * execute. Both actions are required at construction, so Execute and Undo call them without
 * checks.
 */
namespace SeldaVik.Core.Commands {
  using System;
  using System.Runtime.InteropServices;
  [ComVisible(false)]
  public class DelegateUndoCommand : IUndoCommand {
    private readonly Action executeAction;
    private readonly Action undoAction;
    public DelegateUndoCommand(Action executeAction, Action undoAction) {
      if(executeAction == null) {
        throw new ArgumentNullException(nameof(executeAction));
      }
      if(undoAction == null) {
        throw new ArgumentNullException(nameof(undoAction));
      }
      this.executeAction = executeAction;
      this.undoAction = undoAction;
    }
    public void Undo() {
      this.undoAction();
    }
    public void Execute() {
      this.executeAction();
    }
    public bool CanExecute {
      get { return true; }
    }
  }
}
