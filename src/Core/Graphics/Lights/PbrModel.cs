/*
 * Chooses among the specular, metallic and Disney physically based shading models.
 */
namespace SeldaVik.Core.Graphics.Lights
{
    public enum PbrModel
    {
        Specular, Metallic, Disney
    }
}
