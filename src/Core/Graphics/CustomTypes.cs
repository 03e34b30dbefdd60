/*
 * Groups graphics content helpers. Fixed content-type identifiers are kept both as a string and as
 * a parsed Guid. A subdivision surface looks up its vertex attributes by kind and index. A size
 * table gives bytes per vertex attribute kind, and a list wrapper holds vertex attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpDX;

namespace SeldaVik.Core.Graphics
{
    public static class TriangleMeshContentType
    {
        public const string ContentTypeId_Str = "9B91FE01-7E62-46D7-8AAD-B53FA479D157";
        /// <summary>
        /// Parsed once from the string constant, so the two forms always agree.
        /// </summary>
        public readonly static Guid ContentTypeId_Guid = new Guid(ContentTypeId_Str);
    }

    public class SubdivisionSurface
    {
        public readonly SubDivisionSurfaceTopology Topology;
        public readonly int ControlPointCount;

        readonly VertexAttributeProperty[] vertexAttributes;
        readonly IndexAttributeProperty indexAttribute;

        public SubdivisionSurface(
            SubDivisionSurfaceTopology topology,
            int controlPointCount,
            IndexAttributeProperty indexAttribute,
            params VertexAttributeProperty[] vertexAttributes)
        {
            Topology = topology;
            ControlPointCount = controlPointCount;
            // ToArray copies the params array, so later changes to the caller's array do not reach
            // this surface; a null array throws here.
            this.vertexAttributes = vertexAttributes.ToArray();
            this.indexAttribute = indexAttribute;
        }

        /// <summary>
        /// A linear scan returns the position of the first attribute whose kind and index both
        /// match, or -1 when none does; HasAttribute and TryGetAttribute both build on it.
        /// </summary>
        public int GetAttributeIndex(VertexAttributeKind attribute, int index)
        {
            for(int i = 0; i < vertexAttributes.Length; i++)
            {
                if(vertexAttributes[i].Attribute.Kind == attribute && vertexAttributes[i].Attribute.Index == index)
                {
                    return i;
                }
            }
            return -1;
        }

        public bool HasAttribute(VertexAttributeKind attribute, int index)
        {
            return GetAttributeIndex(attribute, index) > -1;
        }

        public bool TryGetAttribute(VertexAttributeKind attribute, int index, out VertexAttributeProperty property)
        {
            var i = GetAttributeIndex(attribute, index);
            if(i > -1)
            {
                property = vertexAttributes[i];
                return true;
            }
            // On a miss, the out value is the type's default value, never an entry from the array.
            property = default(VertexAttributeProperty);
            return false;
        }
    }

    public static class VertexAttributeKindExtentions
    {
        /// <summary>
        /// Bytes one vertex needs for the attribute: 12 for the three-float kinds, 8 for texture
        /// coordinates, 16 for color, and 4 for weight and object ID; any other value throws.
        /// </summary>
        public static int GetVertexSize(this VertexAttributeKind attribute)
        {
            switch(attribute)
            {
                case VertexAttributeKind.Position: return Vector3.SizeInBytes;
                case VertexAttributeKind.Normal: return Vector3.SizeInBytes;
                case VertexAttributeKind.Tangent: return Vector3.SizeInBytes;
                case VertexAttributeKind.Bitangent: return Vector3.SizeInBytes;
                case VertexAttributeKind.TextureCoordinate: return Vector2.SizeInBytes;
                case VertexAttributeKind.Color: return Vector4.SizeInBytes;
                case VertexAttributeKind.Weight: return sizeof(int);
                case VertexAttributeKind.ObjectID: return sizeof(int);
            }
            throw new InvalidOperationException("Unknown attribute");
        }
    }

    public class VertexAttributeProperties
    {
        /// <summary>
        /// A read-only view of the internal list; callers cannot add items through it.
        /// </summary>
        public IReadOnlyList<VertexAttributeProperty> Attributes { get { return attributes; } }
        List<VertexAttributeProperty> attributes = new List<VertexAttributeProperty>();

        public VertexAttributeProperties(params VertexAttributeProperty[] initialAttributes)
        {
            // Copies each initial attribute in order; duplicates are kept.
            for (int i = 0; i < initialAttributes.Length; i++)
                attributes.Add(initialAttributes[i]);
        }
    }

    public static class Texture2dContentType
    {
        public const string ContentTypeId_Str = "891EC558-084F-4CAA-A4E9-8D0716EF5D67";
        public readonly static Guid ContentTypeId_Guid = new Guid(ContentTypeId_Str);
    }

    public static class Texture3dContentType
    {
        public const string ContentTypeId_Str = "2052C5A0-AE8E-4AB2-85FA-F7C942C28BE6";
        public readonly static Guid ContentTypeId_Guid = new Guid(ContentTypeId_Str);
    }
}
