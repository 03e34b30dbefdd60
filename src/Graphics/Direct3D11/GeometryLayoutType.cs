/*
 * Describes the vertex layout for a new geometry as a tagged struct, where Type tells whether the
 * Preset pair or the Custom element array applies. AsPreset and AsCustom each set Type together
 * with its one matching member and leave the other member at its default.
 */
using System.Runtime.InteropServices;
using SeldaVik.Core.Graphics.Geometry;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11
{
	#region GeometryLayoutType
	[ComVisible(false)]
	public enum GeometryLayoutType
	{
		/// <summary>
		/// For use with VertexLayout
		/// </summary>
		Preset = 0x01,
		
		/// <summary>
		/// For use with CustomVertexLayout
		/// </summary>
		Custom = 0x02
	}
	#endregion
	
	#region GeometryLayout
	/// <summary>
	/// The layout composition for creating a new geometry.
	/// </summary>
	[ComVisible(false)]
	public struct GeometryLayout
	{
		public struct CustomLayout
		{
			public InputElement[] InputElements;
		}
		
		public struct PresetLayout
		{
			public VertexLayoutPreset Layout;
			public VertexLayoutPacking Packing;
		}
		
		/// <summary>
		/// A default-constructed GeometryLayout has Type 0, which matches neither Preset nor
		/// Custom.
		/// </summary>
		public GeometryLayoutType Type;
		public PresetLayout Preset;
		public CustomLayout Custom;
		
		public static GeometryLayout AsPreset(VertexLayoutPreset vertexLayout, VertexLayoutPacking packing)
		{
			return new GeometryLayout
			{
				Type = GeometryLayoutType.Preset,
				Preset = new PresetLayout { Layout = vertexLayout, Packing = packing }
			};
		}
		
		public static GeometryLayout AsCustom(InputElement[] inputElements)
		{
			return new GeometryLayout
			{
				Type = GeometryLayoutType.Custom,
				Custom = new CustomLayout { InputElements = inputElements }
			};
		}
	}
	#endregion
}
