/*
 * Forwards lifetime notifications to a changeable list of observers in the order they were
 * attached. One lock is shared with Attach and Detach, so another thread cannot change the list
 * during a notification.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
namespace SeldaVik.Core.Lifetime {
  [ComVisible(false)]
  public class CompositeMutableObjectLifetimeObserver<T> : IObjectLifetimeObserver<T> {
    private List<IObjectLifetimeObserver<T>> observers = new List<IObjectLifetimeObserver<T>>();
    private object syncRoot = new object();
    public void Attach(IObjectLifetimeObserver<T> observer) {
      if(observer == null) {
        throw new ArgumentNullException(nameof(observer));
      }
      lock(syncRoot) {
        // Duplicates are allowed and are then notified twice. Detach removes only the first match
        // and ignores an observer that is not in the list.
        this.observers.Add(observer);
      }
    }
    public void Detach(IObjectLifetimeObserver<T> observer) {
      if(observer == null) {
        throw new ArgumentNullException(nameof(observer));
      }
      lock(syncRoot) {
        this.observers.Remove(observer);
      }
    }
    public void OnCreated(T obj) {
      lock(syncRoot) {
        // An observer that throws stops the notification of the observers after it.
        for(int i = 0; i < this.observers.Count; i++) {
          this.observers[i].OnCreated(obj);
        }
      }
    }
    public void OnDeleted(T obj) {
      lock(syncRoot) {
        for(int i = 0; i < this.observers.Count; i++) {
          this.observers[i].OnDeleted(obj);
        }
      }
    }
  }
}
