/*
 * Choice between the specular and metallic material workflows for lighting.
 */
namespace SeldaVik.Core.Graphics.Lights
{
    public enum LightWorkflow
    {
        Specular, Metallic
    }
}
