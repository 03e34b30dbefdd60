/*
 * Kind of vertex attribute, from position and normal through weight and object ID.
 */
namespace SeldaVik.Core.Graphics
{
    public enum VertexAttributeKind
    {
        Position, Normal, TextureCoordinate, Tangent, Bitangent, Color, Weight, ObjectID
    }
}
