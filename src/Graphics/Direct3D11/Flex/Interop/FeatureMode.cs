/*
 * Three feature modes, with Default as 0 and so the value of an unset field.
 */
namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    public enum FeatureMode
    {
        Default,
        SimpleSolids,
        SimpleFluids
    }
}
