/*
 * Loader plug-in in which CanLoad checks a content item and Load builds an object from its byte
 * region, given the ContentLoader.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Library
{
    [ComVisible(false)]
    public interface IContentItemLoader
    {
        bool CanLoad(ContentItem contentItem);
        object Load(ContentLoader contentLoader, ContentItem contentItem, ref ByteArrayRegion data);
    }
}
