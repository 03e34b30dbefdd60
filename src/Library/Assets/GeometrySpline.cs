/*
 * Provides a patch node whose loading logic comes entirely from AssetItemLoader, typed to produce
 * a StructuredBufferReadView. Its attributes register it both as a root patch node and as a
 * content drop handler. The subclass only forwards its dependencies and names one content type id.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics.Geometry.Builders.Splines;
using SeldaVik.Core.Library;
using SeldaVik.Core.Logging;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Library.Graphics.Direct3D11;

namespace SeldaVik.Library.Assets
{
    [ContentDropHandler("Asset Id", "Geometry", "D479994B-0F4A-44EF-BFA0-6222E3E8D971")]
    [RootPatchNode(SystemName = "flt.library.assets.geometryspline", Name = "GeometrySpline", Category = "Geometry", SubCategory = "Assets", Author = "jdoe", Help = "")]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class GeometrySpline : AssetItemLoader<StructuredBufferReadView>
    {      
        /// <summary>
        /// Passes both dependencies unchanged to the base loader, since this subclass keeps no
        /// state of its own.
        /// </summary>
        public GeometrySpline(ContentLoader contentLoader, ISystemNotification systemNotification)
            : base(contentLoader, systemNotification)
        {
        }

        /// <summary>
        /// Returns the same GUID constant on every call, so each instance of this node reports one
        /// content type.
        /// </summary>
        protected override Guid ContentTypeId
        {
            get { return GeometrySplineContentType.ContentTypeId_Guid; }
        }
    }
}
