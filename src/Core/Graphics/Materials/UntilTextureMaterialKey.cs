/*
 * Wraps UntilTextureMaterialData and publishes a fixed content type Guid, parsed once from the
 * string constant.
 */
using System;

namespace SeldaVik.Core.Graphics.Materials
{
    // key for the "Until Texture" material
    public sealed class UntilTextureMaterialKey
    {
        public UntilTextureMaterialData Data;

        public const string ContentType_Str = "F344805B-D3A6-4AD2-93E7-E4C4B2AD8862";
        public static readonly Guid ContentTypeId = new Guid(ContentType_Str);
    }
}
