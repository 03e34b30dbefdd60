/*
 * Two contracts live here. One is script content with an Extension, editable Code and
 * SetTemplateCode; the other is a service that attaches binary or text serializers to a source
 * Guid.
 */
using System;
using System.Resources;

namespace SeldaVik.Core.Serialization {
	public interface IScriptContent {
		string Extension { get; }

		string Code { get; set; }

		void SetTemplateCode( );
	}

	public interface ISerializationService {
		void AttachBinarySerializer( Guid source, IBinarySerializable obj );
		void AttachTextSerializer( Guid source, ITextSerializableContent obj );
	}
}
