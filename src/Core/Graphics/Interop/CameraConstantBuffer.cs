using System.Runtime.InteropServices;
using SharpDX;

namespace SeldaVik.Core.Graphics.Interop
{
    /// <summary>
    /// Camera data as the shaders' camera constant buffer holds it; every field keeps to the
    /// 16-byte packing rule, and the size is a multiple of 16.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [ComVisible(false)]
    public struct CameraConstantBuffer
    {
        public Matrix View;
        public Matrix Projection;
        public Matrix ViewProjection;
        public Matrix InverseView;
        public Matrix InverseProjection;
        public Matrix InverseViewProjection;
        public Vector3 CameraPosition;
        public float NearPlane;
        public Vector4 COCFactors;
        public float FarPlane;
        private Vector3 padding;
    }
}
