using SharpDX;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// The content that a node instance names with its Content attribute.
    /// </summary>
    [ComVisible(false)]
    public class NodeContent : IContent
    {
        readonly object instance;
        readonly PropertyInfo property;

        public NodeContent(object instance, ContentAttribute attribute)
        {
            this.instance = instance;
            property = instance.GetType().GetProperty(attribute.PropertyName);
            ContentType = attribute.ContentType == ContentAttributeType.Texture ? ContentType.Info : ContentType.User;
        }

        public ContentType ContentType { get; private set; }

        /// <summary>
        /// Read from the named member each time, since a node may make its content only once it has its data.
        /// </summary>
        public object ContentElement => property.GetValue(instance);

        public RectangleF Bounds { get; private set; }
        public event EventHandler BoundsChanged;
    }
}
