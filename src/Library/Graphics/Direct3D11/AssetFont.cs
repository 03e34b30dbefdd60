/*
 * Provides a patch node that loads an asset as a DirectWrite FontCollection, with its loading
 * logic inherited from AssetItemLoader. Its attributes register it as a root patch node and as a
 * content drop handler. Only the content type id is specific to this class.
 */
using System;
using SharpDX.DirectWrite;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Library;
using SeldaVik.Core.Logging;
using SeldaVik.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics;
using SeldaVik.Library.Graphics.Direct3D11;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ContentDropHandler("Asset Id", "Font", "4A181C28-CC38-4397-88F6-A26F1AE938BF")]
    [RootPatchNode(SystemName = "flt.library.assets.font", Name = "Text", Category = "Direct3D11", SubCategory = "Assets", Author = "jdoe", Help = "")]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class AssetFont : AssetItemLoader<FontCollection>
    {      
        /// <summary>
        /// Forwards the content loader and notification sink to the base class without adding
        /// state.
        /// </summary>
        public AssetFont(ContentLoader contentLoader, ISystemNotification systemNotification) : base(contentLoader, systemNotification)
        {
        }

        /// <summary>
        /// Returns a fixed id taken from FontAssetTypeId, the same for every instance of this node.
        /// </summary>
        protected override Guid ContentTypeId
        {
            get { return FontAssetTypeId.ContentTypeId; }
        }
    }
}
