/*
 * Keeps registries of binary and text serializers keyed by source Guid. Attaching again under a
 * Guid already in use replaces the earlier entry instead of throwing.
 */
using SeldaVik.Core.Serialization;
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.Application
{
	public class SerializationService : ISerializationService
	{
		public Dictionary<Guid, IBinarySerializable> binarySerializers = new Dictionary<Guid, IBinarySerializable>();
		public Dictionary<Guid, ITextSerializableContent> textSerializers = new Dictionary<Guid, ITextSerializableContent>();

		public void AttachBinarySerializer(Guid source, IBinarySerializable obj)
		{
			this.binarySerializers[source] = obj;
		}

		public void AttachTextSerializer(Guid source, ITextSerializableContent obj)
		{
			this.textSerializers[source] = obj;
		}
	}
}
