namespace SeldaVik.Core.Graphics.Rigging
{
    /// <summary>
    /// This class describes a skeleton.
    /// </summary>
    public sealed class Skeleton
    {
    }
}
