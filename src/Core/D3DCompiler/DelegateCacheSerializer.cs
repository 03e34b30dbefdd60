/*
 * Adapts a pair of caller-supplied delegates to IShaderCacheSerializer, so whoever constructs it
 * decides how a list of ShaderCacheDTO entries becomes a string and back. Serialize and
 * Deserialize forward to the stored delegate and return its result unchanged.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;


namespace SeldaVik.Core.D3DCompiler
{
    /// <summary>
    /// Custom cache serializer.
    /// </summary>
    /// <seealso cref="IShaderCacheSerializer" />
    [ComVisible(false)]  
    public sealed class DelegateCacheSerializer : IShaderCacheSerializer
    {
        private readonly Func<List<VFSCachedShaderBuilder.ShaderCacheDTO>, string> serializeAction;
        private readonly Func<string, List<VFSCachedShaderBuilder.ShaderCacheDTO>> deserializeAction;

        public DelegateCacheSerializer(Func<List<VFSCachedShaderBuilder.ShaderCacheDTO>, string> serializeAction, Func<string, List<VFSCachedShaderBuilder.ShaderCacheDTO>> deserializeAction)
        {
            // Both delegates are checked once here, so Serialize and Deserialize can call them
            // later without their own null checks.
            if (serializeAction == null) throw new ArgumentNullException(nameof(serializeAction));
            if (deserializeAction == null) throw new ArgumentNullException(nameof(deserializeAction));
            this.serializeAction = serializeAction;
            this.deserializeAction = deserializeAction;
        }

        /// <inheritdoc />
        public List<VFSCachedShaderBuilder.ShaderCacheDTO> Deserialize(string data)
        {
           return deserializeAction(data);
        }

        /// <inheritdoc />
        public string Serialize(List<VFSCachedShaderBuilder.ShaderCacheDTO> cache)
        {
            return serializeAction(cache);
        }
    }
}
