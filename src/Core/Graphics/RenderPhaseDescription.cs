/*
 * Groups a phase type, a camera, an optional clip plane and a frustum-culling flag in mutable
 * fields.
 */
using SharpDX;

namespace SeldaVik.Core.Graphics
{
    public sealed class RenderPhaseDescription
    {
        public RenderPhaseType PhaseType;
        public Camera Camera;
        public Plane? ClipPlane;
        public bool EnableFrustumCull;
    }
}
