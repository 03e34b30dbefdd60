using System;
using System.Runtime.InteropServices;
namespace SeldaVik.Core.Commands {
  [ComVisible(false)]
  public static class UndoRedoStackExtensionMethods {
    /// <summary>
    /// The first call undoes back to initialValue, each later call to the previous call's value.
    /// </summary>
    public static Action<T> CreateUndoableAction<T>(this UndoRedoStack undoRedoStack, T initialValue, Action<T> setValueAction, string description = "") {
      // All calls share initialValue, which each call overwrites. Starting at 0, calls with 5 and
      // then 7 record undos that restore 0 and then 5.
      return (newValue) => {
        T oldValue = initialValue;
        initialValue = newValue;
        var command = new DelegateUndoCommand(() => {
          setValueAction(newValue);
        },
          () => {
            setValueAction(oldValue);
        }).WithDescription(description);
        undoRedoStack.ExecuteCommand(command);
      };
    }
    public static void ExecuteUndoAction<T>(this UndoRedoStack undoRedoStack, T newValue, T initialValue, Action<T> setValueAction, string description = "") {
      // Builds a one-shot closure, so the undo always restores the initialValue passed here.
      undoRedoStack.CreateUndoableAction(initialValue, setValueAction, description)(newValue);
    }
  }
}
