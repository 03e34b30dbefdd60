/*
 * Declares an empty class whose parameterless constructor does nothing and which holds no state.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class SelectionDispatchBuilder
    {
        public SelectionDispatchBuilder()
        {
        }
    }
}
