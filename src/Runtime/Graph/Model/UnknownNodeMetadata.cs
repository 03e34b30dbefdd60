/*
 * Stands in as node metadata for a node whose system name is missing, as its help text states. It
 * keeps only the system name and patch type it was given and answers every other member with a
 * fixed value. It is hidden from lists, has no builder, and reports an error header.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SeldaVik.API;

namespace SeldaVik.Runtime.Graph.Model
{
	[ComVisible(false)]
	public class UnknownNodeMetadata : INodeMetadata
	{
		readonly string systemName;
		readonly Type patchType;

		public UnknownNodeMetadata(string systemName, Type patchType)
		{
			this.systemName = systemName;
			this.patchType = patchType;
		}

		public string Name
		{
			get { return "Unknown"; }
		}

		public string Category
		{
			get { return "Unknown"; }
		}

		public string SubCategory
		{
			get { return "Unknown"; }
		}

		public string SystemName
		{
			get { return systemName; }
		}

		public string Author
		{
			get { return "Unknown"; }
		}

		public string[] Tags
		{
			// Tags and AdditionalAttributes return a new empty array on every access, never null.
			get { return new string[] { }; }
		}

		public string Help
		{
			get { return "This node system name is missing"; }
		}

		public Type PatchType
		{
			get { return patchType; }
		}

		public INodeBuilder NodeBuilder
		{
			get { return null; }
		}

		public bool ShowInList
		{
			get { return false; }
		}

		public string HeaderKey
		{
			get { return "Error"; }
		}

		public bool AlwaysRun
		{
			get { return false; }
		}

		public IReadOnlyList<Attribute> AdditionalAttributes
		{
			get { return new Attribute[] { }; }
		}
	}
}
