using SharpDX;
using System;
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
        public NodeContent(object instance, ContentAttribute attribute)
        {
            ContentType = attribute.ContentType == ContentAttributeType.Texture ? ContentType.Info : ContentType.User;
            ContentElement = instance.GetType().GetProperty(attribute.PropertyName).GetValue(instance);
        }

        public ContentType ContentType { get; private set; }
        public object ContentElement { get; private set; }
        public RectangleF Bounds { get; private set; }
        public event EventHandler BoundsChanged;
    }
}
