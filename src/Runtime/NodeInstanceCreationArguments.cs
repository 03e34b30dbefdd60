/*
 * Immutable bundle of node metadata, generic type arguments and string creation arguments used to
 * make a node instance. The shorter constructors fill in empty arrays for the missing arguments.
 * The three-argument constructor stores the arrays as given, null included, without copying them,
 * and only metadata is checked for null.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime
{
    [ComVisible(false)]
	public class NodeInstanceCreationArguments
	{
        // Required to instantiate new nodes.
		private readonly INodeMetadata metadata;
		private readonly Type[] genericTypeArgs;
		private readonly string[] creationArgs;

		public INodeMetadata Metadata { get { return metadata; } }
		public Type[] TypeArguments { get { return genericTypeArgs; } }
		public string[] CreationArguments { get { return creationArgs; } }
	
		public NodeInstanceCreationArguments(INodeMetadata metadata)
			: this(metadata, new Type[]{}, new string[]{})
		{ }

		/// <summary>
		/// Because of params, passing no types yields an empty TypeArguments array.
		/// </summary>
		public NodeInstanceCreationArguments(INodeMetadata metadata, params Type[] genericTypeArgs)
			: this(metadata, genericTypeArgs, new string[]{})
		{ }

		public NodeInstanceCreationArguments(INodeMetadata metadata, Type[] genericTypeArgs, string[] creationArgs)
		{
			if (metadata == null)
			{
				throw new ArgumentNullException("metadata");
			}
			this.metadata = metadata;
			this.genericTypeArgs = genericTypeArgs;
			this.creationArgs = creationArgs;
		}
	}
}
