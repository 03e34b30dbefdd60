/*
 * Builds a view and an off-center perspective projection for a camera at cameraPosition oriented
 * like objectTransform. The frustum frames the object-local square with x and y in [-0.5, 0.5] at
 * local depth near.
 */
namespace SeldaVik.Core.Maths
{
    using SharpDX;
    
    [global::System.Runtime.InteropServices.ComVisible(false)]
    public static class TransformationUtils
    {
        public static void PerspectiveLookAtRectangle(Vector3 cameraPosition, float near, float far, Matrix objectTransform, bool scale, out Matrix view, out Matrix projection)
        {
            Matrix inverseObject = Matrix.Invert(objectTransform);

            view = objectTransform;
            view.TranslationVector = cameraPosition;
            view.Invert(); // d3d style

            Vector3 source = Vector3.TransformCoordinate(cameraPosition, inverseObject);

            float z = near - source.Z;

            projection = Matrix.PerspectiveOffCenterLH(-0.5f - source.X, 0.5f - source.X, -0.5f - source.Y, 0.5f - source.Y, z, far - source.Z);

            float scaleValue = z;

            // Since right − left is 1, PerspectiveOffCenterLH puts 2z in M11 and M22, and scale
            // multiplies each by z again. For example, near 1 and local camera Z −2 give z = 3, so
            // M11 is 6, then 18.
            if (scale)
            {
                projection.M11 *= scaleValue;
                projection.M22 *= scaleValue;
            }
        }
    }
}
