/*
 * A piece of shader code with the name it is included under.
 */
namespace SeldaVik.Core.Graphics
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IShaderPart
    {
        string IncludeName { get; }
        string Code { get; }
    }
}
