/*
 * Exposes triangle-mesh assets as Direct3D 11 geometry nodes; the AssetItemLoader base does the
 * loading, and this class supplies only the constructor dependencies and the content type.
 */
using System;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Library;
using SeldaVik.Core.Logging;
using SeldaVik.Graph.Interface;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    /// <summary>
    /// Loads a triangle mesh asset as a geometry.
    /// </summary>
    [RootPatchNode(Name = "Geometry", Category = "Direct3D11", SubCategory = "Assets",
       SystemName = "flt.library.assets.geometry", Author = "contributor", Help = "")]
    [ContentDropHandler("Asset Id", "Geometry Asset", TriangleMeshContentType.ContentTypeId_Str)]
    [ComVisible(false)]
    public class AssetGeometry : AssetItemLoader<SeldaVik.Graphics.Direct3D11.Geometry>
    {
        public AssetGeometry(ContentLoader contentLoader,
                ISystemNotification systemNotification)
            : base(contentLoader, systemNotification)
        {
        }

        protected override Guid ContentTypeId
        {
            get
            {
                // The Guid form of the same triangle-mesh type whose string form the drop handler
                // attribute names.
                return TriangleMeshContentType.ContentTypeId_Guid;
            }
        }
    }
}
