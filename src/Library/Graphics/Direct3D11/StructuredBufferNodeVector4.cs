/*
 * Makes a structured buffer node for Vector4 elements by closing the generic StructuredBufferNode
 * over that type; the constructor passes the graphics device, content loader and system
 * notification unchanged to the base class.
 */
using System;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Library;
using SeldaVik.Core.Logging;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11;

using SharpDX;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    /// <summary>
    /// Only SystemName and SubCategory, ending in Vector4, differ from the attributes on the other
    /// three structured buffer nodes.
    /// </summary>
    [RootPatchNode(
        SystemName = "flt.library.assets.structuredbuffervector4",
        Name = "StructuredBuffer",
        Category = "Direct3D11",
        SubCategory = "Assets.Vector4",
        Author = "contributor",
        Help = "")]
    [ContentDropHandler("Asset Id", "Structured Buffer Asset", "D00F4E6E-F7E9-43D7-A5F8-F47219C0B11C")]
    [OpenGeneric]
    [ComVisible(false)]
    public class StructuredBufferNodeVector4 : StructuredBufferNode<Vector4>
    {
        public StructuredBufferNodeVector4(Direct3D11GraphicsDevice graphicsDevice,
            ContentLoader contentLoader, ISystemNotification systemNotification)
            : base(graphicsDevice, contentLoader, systemNotification)
        {
        }
    }
}
