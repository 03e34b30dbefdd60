/*
 * Owns a list of objects and steps their lifetimes once per Step call, destroying the ones marked
 * for deletion. The constructor takes three callbacks: one sets up a lifetime when an object is
 * added, one fetches an object's lifetime, and one tears an object down. Step first collects the
 * objects to delete and only then destroys and removes them, so the list never changes while it is
 * being scanned.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
namespace SeldaVik.Core.Lifetime {
  //---------------------------------------------------------------------------
  [ComVisible(false)]
  public class ObjectLifetimeContainer<T, TLifeTime> where TLifeTime : IObjectLifetime {
    private List<T> objects;
    //---------------------------------------------------------------------------
    private readonly Action<T> createLifeTimeFunc;
    private readonly Func<T, TLifeTime> getLifeTimeFunc;
    private readonly Action<T, TLifeTime> destroyObjectFunc;
    private List<T> deleteList;
    //---------------------------------------------------------------------------
    #region Public C# Properties
    public List<T> Objects {
      get { return this.objects; }
    }
    #endregion Public C# Properties
    //---------------------------------------------------------------------------
    public ObjectLifetimeContainer(int initialCapacity,
                                   Action<T> createLifeTimeFunc,
                                   Func<T, TLifeTime> getLifeTimeFunc,
                                   Action<T, TLifeTime> destroyObjectFunc) {
      // Zero capacity is accepted; only negative values are rejected.
      if(initialCapacity < 0) {
        throw new ArgumentOutOfRangeException(nameof(initialCapacity), "should be greater than zero");
      } else if(createLifeTimeFunc == null) {
        throw new ArgumentNullException(nameof(createLifeTimeFunc));
      } else if(getLifeTimeFunc == null) {
        throw new ArgumentNullException(nameof(getLifeTimeFunc));
      } else if(destroyObjectFunc == null) {
        throw new ArgumentNullException(nameof(destroyObjectFunc));
      }
      this.createLifeTimeFunc = createLifeTimeFunc;
      this.getLifeTimeFunc = getLifeTimeFunc;
      this.destroyObjectFunc = destroyObjectFunc;
      this.objects = new List<T>(initialCapacity);
      this.deleteList = new List<T>(initialCapacity);
    }
    //---------------------------------------------------------------------------
    public void CreateObjectLifeTime(T obj) {
      // The object is already in Objects when createLifeTimeFunc runs, so the callback can find it
      // there.
      this.objects.Add(obj);
      this.createLifeTimeFunc(obj);
    }
    public void CreateObjectLifeTime(Func<T> objectFactory) {
      this.CreateObjectLifeTime(objectFactory());
    }
    //---------------------------------------------------------------------------
    public void Step(float dt) {
      this.deleteList.Clear();
      for(int i = 0; i < this.objects.Count; ++i) {
        var obj = this.objects[i];
        TLifeTime lifeTime = this.getLifeTimeFunc(obj);
        // An object that has been stepped before and is already marked is deleted without another
        // Step. A never-stepped object is stepped once even if already marked, so its first Step
        // always runs before deletion.
        if(!lifeTime.Created && lifeTime.MarkedForDeletion) {
          this.deleteList.Add(obj);
        } else {
          lifeTime.Step(dt);
          if(lifeTime.MarkedForDeletion) {
            this.deleteList.Add(obj);
          }
        }
      }
      for(int i = 0; i < this.deleteList.Count; ++i) {
        T obj = this.deleteList[i];
        TLifeTime lifeTime = this.getLifeTimeFunc(obj);
        // destroyObjectFunc runs before removal, so the object is still in Objects during the
        // callback. Remove then scans the list and drops the first equal entry.
        this.destroyObjectFunc(obj, lifeTime);
        this.objects.Remove(obj);
      }
    }
  }
}
