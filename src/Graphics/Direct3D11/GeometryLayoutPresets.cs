/*
 * Builds a table of Direct3D 11 input-element arrays once, in the constructor, for each pairing of
 * a VertexLayoutPreset with a VertexLayoutPacking, then serves it by enum pair or by flat index.
 * The table is one flat array sized from the two enum lengths. GetPresetIndex is the only mapping
 * from a pair to a slot, so filling and lookup stay consistent. Apart from Null, the filled
 * presets are drawn from one shared list of seven candidate elements.
 */
using System.Runtime.InteropServices;
using SharpDX.Direct3D11;
using SeldaVik.Core.Graphics.Geometry;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11
{
	[ComVisible(false)]
	public class GeometryLayoutPresets
	{
		#region Constants
		public const string PositionSemantic = "POSITION";
		public const string NormalSemantic = "NORMAL";
		public const string TexCoordSemantic = "TEXCOORD";
		public const string TangentSemantic = "TANGENT";
		public const string BinormalSemantic = "BINORMAL";
		public const string ColorSemantic = "COLOR";
		public const string ObjectIdSemantic = "OBJECTID";
		#endregion
		
		#region Fields
		/// <summary>
		/// Flat table addressed through GetPresetIndex. A slot the constructor doesn't assign stays
		/// null, and GetPreset returns that null.
		/// </summary>
		private SharpDX.Direct3D11.InputElement[][] presets;
		private int layoutPresetCount;
		private int layoutPackingCount;
		#endregion
		
		#region Properties
		/// <summary>
		/// Product of the two enum lengths; for example, 8 presets times 2 packings give 16 slots.
		/// </summary>
		public int PresetCount { get { return layoutPresetCount * layoutPackingCount; } }
		#endregion
		
		#region Initialization
		public GeometryLayoutPresets()
		{
			// The lengths are read from the enums at run time, so the table follows their member
			// counts. This must run before PresetCount is used below to size the array.
			this.layoutPresetCount = System.Enum.GetValues(typeof(VertexLayoutPreset)).Length;
			this.layoutPackingCount = System.Enum.GetValues(typeof(VertexLayoutPacking)).Length;
			
			// Create a map which contains all available elements
			// which serves as the source for the presets.
			var allElements = new InputElement[]
			{ 
				new InputElement(PositionSemantic, 0, Format.R32G32B32_Float, InputElement.AppendAligned, 0),
				new InputElement(NormalSemantic, 0, Format.R32G32B32_Float, InputElement.AppendAligned, 0),
				new InputElement(TexCoordSemantic, 0, Format.R32G32_Float, InputElement.AppendAligned, 0),
				new InputElement(TangentSemantic, 0, Format.R32G32B32_Float, InputElement.AppendAligned, 0),
				new InputElement(BinormalSemantic, 0, Format.R32G32B32_Float, InputElement.AppendAligned, 0),
				new InputElement(ColorSemantic, 0, Format.R32G32B32A32_Float, InputElement.AppendAligned, 0),
				new InputElement(ObjectIdSemantic, 0, Format.R32_UInt, InputElement.AppendAligned, 0)
			};
			
			// Setup the available vertex layout presets
			this.presets = new InputElement[this.PresetCount][];
			
			
			// Each preset pairs a Packed entry built by Pick with an Array entry derived from it
			// through ArraySlot.
			var pos3_norm3_uv2_elts = allElements.Pick(0, 1, 2);
			presets[this.GetPresetIndex(VertexLayoutPreset.Position3_Normal3_UV2, VertexLayoutPacking.Packed)] = pos3_norm3_uv2_elts;
			var pos3_norm3_uv2_arr_elts = pos3_norm3_uv2_elts.ArraySlot();
			presets[this.GetPresetIndex(VertexLayoutPreset.Position3_Normal3_UV2, VertexLayoutPacking.Array)] = pos3_norm3_uv2_arr_elts;
			
			// Position3 puts one array into both packing slots, with no ArraySlot variant, so both
			// slots share the same instance.
			var pos3_elt = allElements.Pick(0);
			presets[this.GetPresetIndex(VertexLayoutPreset.Position3, VertexLayoutPacking.Array)] = pos3_elt;
			presets[this.GetPresetIndex(VertexLayoutPreset.Position3, VertexLayoutPacking.Packed)] = pos3_elt;
			
			var pos3_obj_elts = allElements.Pick(0, 6);
			presets[this.GetPresetIndex(VertexLayoutPreset.Position3_ObjectID, VertexLayoutPacking.Packed)] = pos3_obj_elts;
			var pos3_obj_arr_elts = pos3_obj_elts.ArraySlot();
			presets[this.GetPresetIndex(VertexLayoutPreset.Position3_ObjectID, VertexLayoutPacking.Array)] = pos3_obj_arr_elts;
			
			var pos3_norm3_elts = allElements.Pick(0,1);
			presets[this.GetPresetIndex(VertexLayoutPreset.Position3_Normal3, VertexLayoutPacking.Packed)] = pos3_norm3_elts;
			var pos3_norm3_arr_elts = pos3_norm3_elts.ArraySlot();
			presets[this.GetPresetIndex(VertexLayoutPreset.Position3_Normal3, VertexLayoutPacking.Array)] = pos3_norm3_arr_elts;
			
			var pos3_norm3_uv2_tbn3_elts = allElements.Pick(0,1,2,3,4);
			presets[this.GetPresetIndex(VertexLayoutPreset.Position3_Normal3_UV2_TBN3_Array, VertexLayoutPacking.Packed)] = pos3_norm3_uv2_tbn3_elts;
			var pos3_norm3_uv2_tbn3_arr_elts = pos3_norm3_uv2_tbn3_elts.ArraySlot();
			presets[this.GetPresetIndex(VertexLayoutPreset.Position3_Normal3_UV2_TBN3_Array, VertexLayoutPacking.Array)] = pos3_norm3_uv2_tbn3_arr_elts;
			
			var pos3_color_uv2_arr_elts = allElements.Pick(0,5,2);
			presets[this.GetPresetIndex(VertexLayoutPreset.Position3_Color4f_UV2_Array, VertexLayoutPacking.Packed)] = pos3_color_uv2_arr_elts;
			var pos3_color_uv2_pack_elts = pos3_color_uv2_arr_elts.ArraySlot();
			presets[this.GetPresetIndex(VertexLayoutPreset.Position3_Color4f_UV2_Array, VertexLayoutPacking.Array)] = pos3_color_uv2_pack_elts;
			
			var pos3_norm3_objid_elts = allElements.Pick(0, 1, 6);
			presets[this.GetPresetIndex(VertexLayoutPreset.Position3_Normal3_ObjectID, VertexLayoutPacking.Packed)] = pos3_norm3_objid_elts;
			var pos3_norm3_objid_arr_elts = pos3_norm3_objid_elts.ArraySlot();
			presets[this.GetPresetIndex(VertexLayoutPreset.Position3_Normal3_ObjectID, VertexLayoutPacking.Array)] = pos3_norm3_objid_arr_elts;
			
			// Null maps to an empty element array rather than to null, and both packings share it.
			var nullElts = new InputElement[0];
			presets[this.GetPresetIndex(VertexLayoutPreset.Null, VertexLayoutPacking.Packed)] = nullElts;
			presets[this.GetPresetIndex(VertexLayoutPreset.Null, VertexLayoutPacking.Array)] = nullElts;
		}
		#endregion
		
		#region Methods
		/// <summary>
		/// Row-major: the preset selects the row and the packing the column. With two packing
		/// values, preset 3 and packing 1 give 3 * 2 + 1 = 7. The result is in range only when both
		/// enums number their members from 0 without gaps.
		/// </summary>
		public int GetPresetIndex(VertexLayoutPreset preset, VertexLayoutPacking packing)
		{
			return ((int)preset * this.layoutPackingCount) + (int)packing;
		}
		
		public SharpDX.Direct3D11.InputElement[] GetPreset(VertexLayoutPreset preset, VertexLayoutPacking packing)
		{
			return this.presets[this.GetPresetIndex(preset, packing)];
		}
		
		/// <summary>
		/// Lookup for callers that already hold a GetPresetIndex result. An index outside 0 to
		/// PresetCount - 1 throws IndexOutOfRangeException.
		/// </summary>
		public SharpDX.Direct3D11.InputElement[] GetPreset(int index)
		{
			return this.presets[index];
		}
		#endregion
	}
}
