using System;
#if HAVE_ADO_NET
using System.Data.SqlTypes;
#endif
#if HAVE_BIG_INTEGER
using System.Numerics;
#endif
#if HAVE_XML_DOCUMENT
#endif
using Newtonsoft.Json.Utilities;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Linq;
#if NET20
using Newtonsoft.Json.Utilities.LinqBridge;
#else
#endif

namespace Newtonsoft.Json.Converters
{
    internal interface IXmlElement : IXmlNode
    {
        void SetAttributeNode(IXmlNode attribute);
        string GetPrefixOfNamespace(string namespaceUri);
    }
}

namespace Newtonsoft.Json.Converters
{
	internal interface IXmlDeclaration : IXmlNode
	{
		string Version { get; }

		string Encoding { get; set; }

		string Standalone { get; set; }
	}
}

namespace Newtonsoft.Json.Converters
{
    internal interface IEntityKeyMember
    {
        string Key { get; set; }
        object Value { get; set; }

    }
}
