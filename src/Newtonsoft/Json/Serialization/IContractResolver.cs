/*
 * Maps a CLR Type to the JsonContract that describes how that type is serialized.
 */
using System;
using System.Collections.Concurrent;
using Newtonsoft.Json.Utilities;

namespace Newtonsoft.Json.Serialization
{
    public interface IContractResolver
    {
        JsonContract ResolveContract(Type type);
    }
}
