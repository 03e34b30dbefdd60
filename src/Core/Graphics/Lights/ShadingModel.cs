/*
 * Shading model choice, ranging from unlit and simple up to specular or metallic PBR.
 */
using SeldaVik.Core.Attributes;

namespace SeldaVik.Core.Graphics.Lights
{
    public enum ShadingModel
    {
        Unlit,

        Simple,

        PbrSpecular,

        PbrMetallic
    }
}
