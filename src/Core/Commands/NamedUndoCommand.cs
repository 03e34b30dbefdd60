/*
 * Attaches a name to an undo command and forwards Execute, Undo and CanExecute to it unchanged.
 * Both the inner command and the name must be non-null.
 */
using System;
using System.Runtime.InteropServices;
namespace SeldaVik.Core.Commands {
  [ComVisible(false)]
  public class NamedUndoCommand : INamed, IUndoCommand {
    private readonly IUndoCommand innerCommand;
    private readonly string name;
    public string Name {
      get { return this.name; }
    }
    public NamedUndoCommand(IUndoCommand innerCommand, string name) {
      if(innerCommand == null) {
        throw new ArgumentNullException(nameof(innerCommand));
      }
      if(name == null) {
        throw new ArgumentNullException(nameof(name));
      }
      this.innerCommand = innerCommand;
      this.name = name;
    }
    public void Undo() {
      this.innerCommand.Undo();
    }
    public void Execute() {
      this.innerCommand.Execute();
    }
    public bool CanExecute {
      get { return this.innerCommand.CanExecute; }
    }
  }
}
