namespace SeldaVik.Core.Maths
{
    /// <summary>
    /// A pair of bounds; whether MaximumValue is inside the range is up to the user.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public struct Range<T>
    {
        public T MinimumValue;
        public T MaximumValue;
    }
}
