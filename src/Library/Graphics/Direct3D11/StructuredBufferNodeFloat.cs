/*
 * Exposes the generic structured buffer node, instantiated for float elements, as a separately
 * registered graph node. Structured buffer assets can be dropped onto its AssetId parameter.
 */
using System;

using System.Runtime.InteropServices;
using SeldaVik.Graph.Interface;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Logging;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Nodes;
using SeldaVik.Core.Library;
using SeldaVik.Graph;
using SeldaVik.Graphics.Direct3D11;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[RootPatchNode(SystemName = "flt.library.assets.structuredbufferfloat", Name = "StructuredBuffer", Category = "Direct3D11", SubCategory = "Assets.Float", Author = "daldetro", Help = "")]
	[ContentDropHandler(AssetId, "Structured Buffer Asset", "D00F4E6E-F7E9-43D7-A5F8-F47219C0B11C")]
	[ComVisible(false)]
	[OpenGeneric]
	public class StructuredBufferNodeFloat : StructuredBufferNode<float>
	{
		/// <summary>
		/// Adds no behavior of its own; every dependency passes straight to the generic base
		/// constructor.
		/// </summary>
		public StructuredBufferNodeFloat(
			Direct3D11GraphicsDevice graphicsDevice,
			ContentLoader contentLoader, ISystemNotification systemNotification)
			: base(graphicsDevice, contentLoader, systemNotification)
		{ }
	}

}
