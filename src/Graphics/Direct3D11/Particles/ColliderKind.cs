/*
 * Two collider kinds: Plane is 0, and Sphere is 1.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public enum ColliderKind
    {
        Plane = 0,
        Sphere = 1
    }
}
