/*
 * Holds a content type id both as a constant string and as a Guid parsed from that string once,
 * when the type initializes.
 */
using System;

namespace SeldaVik.Core.Graphics.Geometry.Builders.Splines
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class GeometrySplineContentType
    {
        public const string ContentTypeId_Str = "D479994B-0F4A-44EF-BFA0-6222E3E8D971";
        public readonly static Guid ContentTypeId_Guid = new Guid(ContentTypeId_Str);
    }
}
