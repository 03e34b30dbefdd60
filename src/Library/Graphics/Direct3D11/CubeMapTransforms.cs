using SharpDX;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    /// <summary>
    /// View and projection for the six cube map faces, in Direct3D face order: +X, -X, +Y, -Y, +Z, -Z.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class CubeMapTransforms
    {
        private static readonly Vector3[] directions =
        {
            Vector3.UnitX, -Vector3.UnitX, Vector3.UnitY, -Vector3.UnitY, Vector3.UnitZ, -Vector3.UnitZ
        };

        private static readonly Vector3[] ups =
        {
            Vector3.UnitY, Vector3.UnitY, -Vector3.UnitZ, Vector3.UnitZ, Vector3.UnitY, Vector3.UnitY
        };

        public static Matrix LookatLH(Vector3 position, int face)
        {
            return Matrix.LookAtLH(position, position + directions[face], ups[face]);
        }

        public static Matrix ProjectionLH(float nearPlane, float farPlane)
        {
            return Matrix.PerspectiveFovLH(MathUtil.PiOverTwo, 1.0f, nearPlane, farPlane);
        }
    }
}
