using SeldaVik.Core.Attributes;
using SeldaVik.Core.IO;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime
{
    /// <summary>
    /// Created only through the File, Binary and Object factories. Each one sets the single payload
    /// that matches Kind and leaves the other two null.
    /// </summary>
    [ComVisible(false)]
    public sealed class NodeListerSource
    {
        #region immutable properties

        public readonly NodeListerSourceKind Kind;
        public readonly string Path;
        /// <summary>
        /// Stored as given, without a copy, so later writes to the caller's array show through
        /// here.
        /// </summary>
        public readonly byte[] BinaryData;
        public readonly object ObjectData;

        #endregion

        #region mutable properties

        /// <summary>
        /// Base key applied to every NodeListInfo generated from this source
        /// </summary>
        public string BaseKey = string.Empty;

        /// <summary>
        /// Default category applied to every NodeListInfo generated from this source if the category is not explicitly set.
        /// </summary>
        public string DefaultCategory = string.Empty;

        /// <summary>
        /// Default sub category applied to every NodeListInfo generated from this source if the sub category is not explicitly set.
        /// </summary>
        public string DefaultSubCategory = string.Empty;

        #endregion

        private NodeListerSource(NodeListerSourceKind kind, string path = null, byte[] binaryData = null, object objectData = null)
        {
            this.Kind = kind;
            this.Path = path;
            this.BinaryData = binaryData;
            this.ObjectData = objectData;
        }

        public static NodeListerSource File(string path)
        {
            return new NodeListerSource(NodeListerSourceKind.File, path: path);
        }

        public static NodeListerSource Binary(byte[] binaryData)
        {
            return new NodeListerSource(NodeListerSourceKind.Memory, binaryData: binaryData);
        }

        public static NodeListerSource Object(object data)
        {
            return new NodeListerSource(NodeListerSourceKind.Object, objectData: data);
        }
    }
}
