using SharpDX;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    /// <summary>
    /// Texture transforms act around the texture centre, so a scale tiles outwards from the middle
    /// instead of from the top-left corner.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class TextureTiling
    {
        public static void ApplyToMatrix(ref Matrix transform)
        {
            transform = Matrix.Translation(-0.5f, -0.5f, 0.0f) * transform * Matrix.Translation(0.5f, 0.5f, 0.0f);
        }
    }
}
