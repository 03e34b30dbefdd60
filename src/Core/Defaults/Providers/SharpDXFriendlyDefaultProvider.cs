/*
 * Supplies starting values for six SharpDX math types: identity matrices and quaternion, black
 * colour, a cube from -1 to 1, and a sphere of radius 0.5 at the origin.
 */
using System.Runtime.InteropServices;
namespace SeldaVik.Core.Defaults.Providers {
  [ComVisible(false)]
  public class SharpDXFriendlyDefaultProvider : IFriendlyDefaultProvider {
    public bool TryGetProvider(global::System.Type type, out global::System.Func<object> provideFriendlyFunc) {
      if(type == typeof(SharpDX.Matrix)) {
        // Each factory builds a fresh value on every call.
        provideFriendlyFunc = () => SharpDX.Matrix.Identity;
        return true;
      } else if(type == typeof(SharpDX.Quaternion)) {
        provideFriendlyFunc = () => SharpDX.Quaternion.Identity;
        return true;
      } else if(type == typeof(SharpDX.Matrix3x2)) {
        provideFriendlyFunc = () => SharpDX.Matrix3x2.Identity;
        return true;
      } else if(type == typeof(SharpDX.Color4)) {
        provideFriendlyFunc = () => SharpDX.Color4.Black;
        return true;
      } else if(type == typeof(SharpDX.BoundingBox)) {
        provideFriendlyFunc = () => new SharpDX.BoundingBox(new SharpDX.Vector3(-1.0f), new SharpDX.Vector3(1.0f));
        return true;
      } else if(type == typeof(SharpDX.BoundingSphere)) {
        provideFriendlyFunc = () => new SharpDX.BoundingSphere(SharpDX.Vector3.Zero, 0.5f);
        return true;
      } else {
        // An unsupported type still gets a non-null factory, and that factory throws if it is
        // invoked after the false result.
        provideFriendlyFunc = () => { throw new System.InvalidOperationException("type not supported"); };
        return false;
      }
    }
  }
}
