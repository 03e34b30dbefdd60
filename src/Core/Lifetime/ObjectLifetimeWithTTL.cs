/*
 * Adds an optional countdown to an ObjectLifetime and forwards the flags, age and deletion mark to
 * the wrapped instance. On each Step it lowers the remaining time and marks the object for
 * deletion once that time reaches zero.
 */
using System;
using System.Runtime.InteropServices;
namespace SeldaVik.Core.Lifetime {
  //---------------------------------------------------------------------------
  [ComVisible(false)]
  public class ObjectLifetimeWithTTL : IObjectLifetime {
    //---------------------------------------------------------------------------
    #region Construction
    public ObjectLifetimeWithTTL(ObjectLifetime lifeTime) {
      if(lifeTime == null) {
        throw new ArgumentNullException("lifeTime");
      }
      // The wrapped lifetime is shared, not copied, so a mark set through either object is seen by
      // both.
      this.lifeTime = lifeTime;
    }
    #endregion Construction
    //---------------------------------------------------------------------------
    #region Private Attributes
    private readonly ObjectLifetime lifeTime;
    /// <summary>
    /// Stays false until SetTimeToLive is called, so until then the object lives until it is marked
    /// by hand.
    /// </summary>
    private bool hasTimeToLive;
    private float timeToLive;
    #endregion Private Attributes
    //---------------------------------------------------------------------------
    #region Public C# Properties
    //-------------------------------------------------------------------------
    public bool MarkedForDeletion {
      get { return this.lifeTime.MarkedForDeletion; }
    }
    //---------------------------------------------------------------------------
    public bool Created {
      get { return this.lifeTime.Created; }
    }
    //---------------------------------------------------------------------------
    public float Age {
      get { return this.lifeTime.Age; }
    }
    #endregion Public C# Properties
    //---------------------------------------------------------------------------
    #region Public Methods
    //---------------------------------------------------------------------------
    public void SetTimeToLive(float ttl) {
      // A later call replaces the remaining time instead of adding to it. A value of 0 or less
      // marks the object at the next Step.
      this.hasTimeToLive = true;
      this.timeToLive = ttl;
    }
    //---------------------------------------------------------------------------
    public void MarkForDeletion() {
      this.lifeTime.MarkForDeletion();
    }
    //---------------------------------------------------------------------------
    public void Step(float dt) {
      if(this.hasTimeToLive) {
        this.timeToLive -= dt;
        // With a ttl of 1.0 and steps of 0.4, the remaining time goes 0.6, 0.2, -0.2, so the mark
        // comes on the third Step. The mark is set in the same Step that runs out the time, so a
        // container checking after the Step deletes the object in that pass.
        if(this.timeToLive <= 0.0f) {
          this.lifeTime.MarkForDeletion();
        }
      }
      this.lifeTime.Step(dt);
    }
    #endregion Public Methods
    //---------------------------------------------------------------------------
  }
}
