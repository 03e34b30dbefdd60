/*
 * Exposes 3D texture assets as a graph node by specializing the generic asset loader for
 * Texture3dReadView; the constructor only forwards its services to the base class, and the single
 * override supplies the 3D texture content type identifier.
 */
using System;

using SeldaVik.Core.Library;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;

using SeldaVik.Core.Logging;
using SeldaVik.Runtime;
using SeldaVik.Graph.Interface;

using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [RootPatchNode(Name = "Texture3d", Category = "Direct3D11", SubCategory = "Assets",
        SystemName = "flt.library.assets.texture3d", Author = "contributor", Help = "")]
    [ContentDropHandler("Asset Id", "Texture Asset", "2052C5A0-AE8E-4AB2-85FA-F7C942C28BE6")]
    [ComVisible(false)]
    public class AssetTexture3d : AssetItemLoader<Texture3dReadView>
    {
        /// <summary>
        /// Constructor for the Asset Texture node.
        /// </summary>
        public AssetTexture3d(ContentLoader contentLoader, 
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
                // Taken from Texture3dContentType rather than written out here, so the node and
                // the content type cannot drift to different GUIDs.
                return Texture3dContentType.ContentTypeId_Guid;
            }
        }
    }
}
