/*
 * Wraps an action as a command that always reports it can execute. The action is checked for null
 * once, at construction.
 */
namespace SeldaVik.Core.Commands {
  using System;
  using System.Runtime.InteropServices;
  [ComVisible(false)]
  public class DelegateCommand : ICommand {
    private readonly Action executeAction;
    public DelegateCommand(Action executeAction) {
      if(executeAction == null) {
        throw new ArgumentNullException(nameof(executeAction));
      }
      this.executeAction = executeAction;
    }
    public void Execute() {
      this.executeAction();
    }
    public bool CanExecute {
      get { return true; }
    }
  }
}
