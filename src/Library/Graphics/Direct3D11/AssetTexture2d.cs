/*
 * Exposes 2D texture assets as a graph node by specializing the generic asset loader for
 * Texture2dReadView; the constructor only forwards its services to the base class, and the single
 * override supplies the 2D texture content type identifier.
 */
using System;

using SeldaVik.Core.Library;
using SeldaVik.Core.Logging;
using SeldaVik.Runtime;
using SeldaVik.Graph.Interface;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    /// <summary>
    /// The drop handler GUID differs from the Texture3d node's, so each texture kind keeps its own
    /// handler.
    /// </summary>
    [RootPatchNode(Name = "Texture2d", Category = "Direct3D11", SubCategory = "Assets",
       SystemName = "flt.library.assets.texture2d", Author = "contributor", Help = "")]
    [ContentDropHandler("Asset Id", "Texture Asset", "891EC558-084F-4CAA-A4E9-8D0716EF5D67")]
    [ComVisible(false)]
    public class AssetTexture2d : AssetItemLoader<Texture2dReadView>
    {
        /// <summary>
        /// Constructor for the Asset Texture node.
        /// </summary>
        public AssetTexture2d(ContentLoader contentLoader, 
                ISystemNotification systemNotification)
            : base(contentLoader, systemNotification){
        }

        /// <summary>
        /// Content Type Identifier
        /// </summary>
        protected override Guid ContentTypeId
        {
            get
            {
                return Texture2dContentType.ContentTypeId_Guid;
            }
        }
    }
}
