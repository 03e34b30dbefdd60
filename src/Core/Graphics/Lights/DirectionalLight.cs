/*
 * Plain light record holding a Direction vector, an AO factor float and a Color vector.
 */
using SharpDX;

namespace SeldaVik.Core.Graphics.Lights
{
    public struct DirectionalLight
    {
        public Vector3 Direction;
        public float AOFactor;
        public Vector3 Color;
    }
}
