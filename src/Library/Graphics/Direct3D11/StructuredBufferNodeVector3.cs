/*
 * Makes a structured buffer node for Vector3 elements by closing the generic StructuredBufferNode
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
    /// Name and the drop handler GUID repeat those of the sibling nodes; SystemName and SubCategory
    /// carry the Vector3 distinction.
    /// </summary>
    [RootPatchNode(
        SystemName = "flt.library.assets.structuredbuffervector3",
        Name = "StructuredBuffer",
        Category = "Direct3D11",
        SubCategory = "Assets.Vector3",
        Author = "contributor",
        Help = "")]
    [ContentDropHandler("Asset Id", "Structured Buffer Asset", "D00F4E6E-F7E9-43D7-A5F8-F47219C0B11C")]
    [OpenGeneric]
    [ComVisible(false)]
    public class StructuredBufferNodeVector3 : StructuredBufferNode<Vector3>
    {
        public StructuredBufferNodeVector3(Direct3D11GraphicsDevice graphicsDevice, 
            ContentLoader contentLoader,  ISystemNotification systemNotification)
            : base(graphicsDevice, contentLoader, systemNotification)
        {
        }
    }
}
