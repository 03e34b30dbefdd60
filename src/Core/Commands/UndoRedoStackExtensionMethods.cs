using System;
using System.Runtime.InteropServices;
namespace SeldaVik.Core.Commands {
  [ComVisible(false)]
  public static class UndoRedoStackExtensionMethods {
    /// <summary>
    /// initialValue is captured when the action is created, so every call undoes back to that
    /// value, not to the previous call's value.
    /// </summary>
    public static Action<T> CreateUndoableAction<T>(this UndoRedoStack undoRedoStack, T initialValue, Action<T> setValueAction, string description = "") {
      return (newValue) => {
        T oldValue = initialValue;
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
      // Builds the action and invokes it once with newValue.
      undoRedoStack.CreateUndoableAction(initialValue, setValueAction, description)(newValue);
    }
  }
}
