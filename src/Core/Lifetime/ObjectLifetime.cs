/*
 * Tracks one object's lifetime as three values: a just-created flag that the first Step clears, an
 * age summing each step's dt, and a one-way deletion mark.
 */
using System.Runtime.InteropServices;
namespace SeldaVik.Core.Lifetime {
  //---------------------------------------------------------------------------
  [ComVisible(false)]
  public class ObjectLifetime : IObjectLifetime {
    //-------------------------------------------------------------------------
    #region Construction
    public ObjectLifetime() {
      // Created stays true until the first Step, which lets a container tell an object that has
      // never been stepped from one that has.
      this.justCreated = true;
      this.shouldDelete = false;
      this.age = 0.0f;
    }
    #endregion Construction
    //---------------------------------------------------------------------------
    #region Private Attributes
    private bool justCreated, shouldDelete;
    private float age;
    #endregion Private Attributes
    //---------------------------------------------------------------------------
    #region Public C# Properties
    //---------------------------------------------------------------------------
    public bool MarkedForDeletion {
      get { return shouldDelete; }
    }
    //---------------------------------------------------------------------------
    public bool Created {
      get { return justCreated; }
    }
    //---------------------------------------------------------------------------
    public float Age {
      get { return this.age; }
    }
    #endregion Public C# Properties
    //---------------------------------------------------------------------------
    #region Public Methods
    //---------------------------------------------------------------------------
    public void MarkForDeletion() {
      // Once set, the mark cannot be cleared.
      this.shouldDelete = true;
    }
    //---------------------------------------------------------------------------
    public void Step(float dt) {
      // dt is added without checks, so a negative value lowers Age.
      this.age += dt;
      this.justCreated = false;
    }
    #endregion Public Methods
    //---------------------------------------------------------------------------
  }
}
