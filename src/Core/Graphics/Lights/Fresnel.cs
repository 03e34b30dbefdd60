/*
 * Selects the Fresnel term: none, the Schlick form or the Cook-Torrance form.
 */
namespace SeldaVik.Core.Graphics.Lights
{
    public enum Fresnel
    {
        None, Schlick, CookTorrance
    }
}
