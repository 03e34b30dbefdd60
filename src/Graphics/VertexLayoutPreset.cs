/*
 * Fixed vertex layout presets plus Null, valued 0 to 7 in declaration order.
 */
namespace SeldaVik.Graphics {
	public enum VertexLayoutPreset {
		Position3_Normal3_UV2,
		Position3_Normal3,
		Position3,
		Position3_Normal3_UV2_TBN3_Array,
		Position3_Color4f_UV2_Array,
		Position3_ObjectID,
		Position3_Normal3_ObjectID,
		Null,
	}
}
