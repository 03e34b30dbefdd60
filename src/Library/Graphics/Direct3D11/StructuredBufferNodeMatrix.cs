/*
 * Makes a structured buffer node for SharpDX.Matrix elements by closing the generic
 * StructuredBufferNode over that type; the constructor passes the graphics device, content loader
 * and system notification straight to the base class.
 */
using System;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Library;
using SeldaVik.Core.Logging;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    /// <summary>
    /// Shares its drop handler GUID and Name with the Vector2, Vector3 and Vector4 nodes; only
    /// SystemName and SubCategory tell them apart.
    /// </summary>
    [RootPatchNode(
        SystemName = "flt.library.assets.structuredbuffermatrix",
        Name = "StructuredBuffer",
        Category = "Direct3D11",
        SubCategory = "Assets.Matrix",
        Author = "contributor",
        Help = "")]
    [ContentDropHandler("Asset Id", "Structured Buffer Asset", "D00F4E6E-F7E9-43D7-A5F8-F47219C0B11C")]
    [OpenGeneric]
    [ComVisible(false)]
    public class StructuredBufferNodeMatrix : StructuredBufferNode<SharpDX.Matrix>
    {
        public StructuredBufferNodeMatrix(Direct3D11GraphicsDevice graphicsDevice,
            ContentLoader contentLoader, ISystemNotification systemNotification)
            : base(graphicsDevice, contentLoader, systemNotification)
        {
        }
    }
}
