/*
 * Collects actions from any thread under one lock and runs them in the order pushed when Flush is
 * called, so the work happens on the thread that flushes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
namespace SeldaVik.Core.Collections {
  [ComVisible(false)]
  public sealed class ActionQueue {
    private Queue<Action> actionQueue = new Queue<Action>();
    private object rootSync = new object();
    public int Count { get { return actionQueue.Count; } }
    public void Push(Action action) {
      if(action == null) {
        throw new ArgumentNullException("action");
      }
      lock(rootSync) {
        actionQueue.Enqueue(action);
      }
    }
    /// <summary>
    /// The lock stays held while the actions run, so Push from other threads waits. If an action
    /// throws, the actions after it stay queued.
    /// </summary>
    public void Flush() {
      lock(rootSync) {
        while(actionQueue.Count > 0) {
          var action = actionQueue.Dequeue();
          action();
        }
      }
    }
  }
}
