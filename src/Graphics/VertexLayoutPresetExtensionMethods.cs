/*
 * Extension methods answer which vertex attributes a VertexLayoutPreset includes, each by listing
 * the presets that carry the attribute; any preset not listed, including one added later, reports
 * false.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class VertexLayoutPresetExtensionMethods
    {
        public static bool HasPosition(this VertexLayoutPreset preset)
        {
            // Every preset except Null is treated as having a position.
            return preset != VertexLayoutPreset.Null;
        }

        public static bool HasNormals(this VertexLayoutPreset preset)
        {
            // Four presets include normals; the TBN array preset counts as well.
            switch (preset)
            {
                case VertexLayoutPreset.Position3_Normal3:
                case VertexLayoutPreset.Position3_Normal3_UV2:
                case VertexLayoutPreset.Position3_Normal3_ObjectID:
                case VertexLayoutPreset.Position3_Normal3_UV2_TBN3_Array:
                    return true;
                default:
                    return false;
            }
        }

        public static bool HasTexcoords(this VertexLayoutPreset preset)
        {
            // Only these three presets report texture coordinates.
            switch (preset)
            {
                case VertexLayoutPreset.Position3_Color4f_UV2_Array:
                case VertexLayoutPreset.Position3_Normal3_UV2:
                case VertexLayoutPreset.Position3_Normal3_UV2_TBN3_Array:
                    return true;
                default:
                    return false;
            }
        }

        public static bool HasColor(this VertexLayoutPreset preset)
        {
            // Color, like the tangent basis below, belongs to a single preset.
            return preset == VertexLayoutPreset.Position3_Color4f_UV2_Array;
        }

        public static bool HasObjectId(this VertexLayoutPreset preset)
        {
            // Both ObjectID presets, with or without normals, report an object id.
            return preset == VertexLayoutPreset.Position3_Normal3_ObjectID || preset == VertexLayoutPreset.Position3_ObjectID;
        }

        public static bool HasTangentBasis(this VertexLayoutPreset preset)
        {
            return preset == VertexLayoutPreset.Position3_Normal3_UV2_TBN3_Array;
        }
    }
}
