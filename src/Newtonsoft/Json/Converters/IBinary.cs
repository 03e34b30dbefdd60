#if NET20
using Newtonsoft.Json.Utilities.LinqBridge;
#else
#endif
using Newtonsoft.Json.Utilities;
using Newtonsoft.Json.Linq;

namespace Newtonsoft.Json.Converters
{
    internal interface IBinary
    {
        byte[] ToArray();
    }
}
