/*
 * Turns an object into a string and back without a compile-time type.
 */
namespace SeldaVik.Runtime.Serialization
{
    public interface IUntypeSerializer
    {
        string Serialize(object source);
        object DeSerialize(string data);
    }
}
