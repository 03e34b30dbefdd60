using System.Collections.Generic;
using System.Runtime.InteropServices;
namespace SeldaVik.Core.Lifetime {
  //-----------------------------------------------------------------------------
  /// <summary>
  /// Provides a container to which disposable objects can be added and get
  /// disposed at the same time.
  /// </summary>
  [ComVisible(false)]
  public sealed class DisposableGroup : System.IDisposable {
    //---------------------------------------------------------------------------
    /// <summary>
    /// Initializes a new instance of the <see cref="DisposableGroup"/> class.
    /// </summary>
    public DisposableGroup(){
    }
    //---------------------------------------------------------------------------
    /// <summary>
    /// Adds an object to this group.
    /// </summary>
    /// <param name="element">The element.</param>
    public void Add(System.IDisposable element) {
      // Null elements are ignored rather than rejected, so callers can add optional resources
      // without checking.
      if(element != null) {
        this.elements.Add(element);
      }
    }
    //---------------------------------------------------------------------------
    #region IDisposable
    /// <summary>
    /// <see cref="System.IDisposable"/>
    /// </summary>
    public void Dispose() {
      // Every element added so far is disposed in one call to Utilities.SafeDisposeAll.
      Utilities.SafeDisposeAll(this.elements);
    }
    #endregion IDisposable
    //-------------------------------------------------------------------------
    #region Data Members
    private List<System.IDisposable> elements = new List<System.IDisposable>();
    #endregion Data Members
    //-------------------------------------------------------------------------
  }
}
