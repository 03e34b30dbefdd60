/*
 * Holds one content type identifier, both as a string constant and as the Guid parsed from it.
 */
using System;

namespace SeldaVik.Core.Multimedia
{
    public static class AudioContentType
    {
        public const string ContentTypeId_Str = "E5375FB0-7EEB-43CD-862B-167DA22300E8";
        public readonly static Guid ContentTypeId_Guid = new Guid(ContentTypeId_Str);
    }
}
